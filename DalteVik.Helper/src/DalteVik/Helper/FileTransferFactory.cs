/*
 * Creates and connects an FTP or SFTP transfer object for one of two destinations. The protocol is
 * the one last stored in configuration for that destination, and it is stored again after a
 * successful connect. For the Eagle destination, a failed connect may retry once with the other
 * protocol. A long run of errors triggers a single task service restart. One lock serializes
 * factory calls, and a second lock guards the SFTP known-hosts file that CheckHostKey reads and
 * appends to.
 */
using System;
using System.IO;
using Renci.SshNet.Common;
namespace DalteVik.Helper
{
    public static class FileTransferFactory
    {
        /// <summary>
        /// This class only reads the counter, to decide on the protocol fallback and the restart.
        /// Nothing here changes it.
        /// </summary>
        internal static int ErrorCount = 0;
        /// <summary>
        /// Set once a restart has been requested, so later failures don't request another. Nothing
        /// here clears it.
        /// </summary>
        internal static bool RestartInitiated = false;
        public enum ConnectTo
        {
            Eagle,
            Mothership
        }


        static object Locker = new object();
        static object KnownHostsLocker = new object();
        public static bool UseSecureFtp = false;
        public static IFileTransfer GetFileTransferObject()
        {
            return GetFileTransferObject(ConnectTo.Eagle);
        }

        public static IFileTransfer GetFileTransferObject(ConnectTo connectTo)
        {

            // Reading the stored protocol, connecting and writing the preference back happen as
            // one step per caller. Concurrent callers therefore can't interleave their preference
            // updates.
            lock (Locker)
            {
                IFileTransfer fileTransfer = null;
                EagleConfiguration config = new EagleConfiguration();
                string whichProtocol = "";

                switch (connectTo)
                {
                    case ConnectTo.Eagle:
                        whichProtocol = config.Get3appsValue("eConnect", "LastProtocol", "FTP").Trim().ToUpper();
                       break;
                    case ConnectTo.Mothership:
                        whichProtocol = config.Get3appsValue("eConnect", "LastMothershipProtocol", "FTP").Trim().ToUpper();
                        break;
                }
               
               
               

                // Any stored value other than FTP selects the secure transport. For example, "
                // sftp " trims and uppercases to SFTP, and an unknown word also counts as secure.
                var useFTPS = whichProtocol != "FTP";

              
                fileTransfer = CreateFileTransferObject(useFTPS, connectTo);

                if (fileTransfer.Connect())
                {

                    //Connect Worked now save preference
                    switch (connectTo)
                    {
                        case ConnectTo.Eagle:
                            // Only SFTP or FTP is written back, so the next call reads the
                            // protocol that just worked.
                            config.Write3appsValue("eConnect", "LastProtocol", useFTPS ? "SFTP" : "FTP");
                            break;
                        case ConnectTo.Mothership:
                            config.Write3appsValue("eConnect", "LastMothershipProtocol", useFTPS ? "SFTP" : "FTP");
                            break;
                    }
                    return fileTransfer;

                }
                else
                {

                    //connect Failed

                    fileTransfer.Disconnect();
                    fileTransfer = null;
                    if (connectTo == ConnectTo.Eagle)
                    {
                        DateTime lastGoodDT;
                        // The fallback is tried only when ErrorCount exceeds 10 or no parsable
                        // last-success time is stored. Otherwise the stored protocol is kept
                        // despite this failure.
                        if (ErrorCount > 10 || !DateTime.TryParse(config.Get3appsValue("eConnect", "LastConnectionSuccessDateTime", ""), out lastGoodDT))
                        {
                            // The one-argument overload always targets Eagle, which matches this
                            // branch.
                            fileTransfer = CreateFileTransferObject(!useFTPS);

                            if (fileTransfer.Connect())
                            {

                                //Connect Worked now save preference
                                config.Write3appsValue("eConnect", "LastProtocol", !useFTPS ? "SFTP" : "FTP");
                                return fileTransfer;

                            }
                            else
                            {
                                //connect Failed

                                fileTransfer.Disconnect();
                                fileTransfer = null;

                            }
                        }

                        // Reached only when the fallback was skipped or also failed. The restart
                        // is requested at most once, once ErrorCount passes 50.
                        if (ErrorCount > 50 && !RestartInitiated)
                        {
                            RestartInitiated = true;
                            EagleLog.Write("Restarting Task Service after 50 consecutive connection errors.", EagleLog.LogEntryType.Warning);
                            ServiceStatus.RestartTaskService();
                        }
                    }


                    // Callers must handle null, which means no transport connected.
                    return null;
                }

            }
        }

        /// <summary>
        /// Trusts an SFTP server's host key only if it is the key that host showed first: the first
        /// key of each host is kept in sftp_known_hosts in the product data folder.
        /// </summary>
        public static void CheckHostKey(string host, HostKeyEventArgs e)
        {
            lock (KnownHostsLocker)
            {
                string file = Path.Combine(PathHelper.GetProductDataPath(), "sftp_known_hosts");
                string entry = host + " " + e.HostKeyName + " " + Convert.ToBase64String(e.HostKey);
                // Only the first stored line beginning with the host and a space is used. It must
                // equal the whole new entry, so both the key name and the Base64 key have to
                // match.
                string known = File.Exists(file) ? Array.Find(File.ReadAllLines(file), line => line.StartsWith(host + " ")) : null;
                if (known == null)
                    File.AppendAllText(file, entry + Environment.NewLine);
                e.CanTrust = known == null || known == entry;
                if (!e.CanTrust)
                    EagleLog.Write("SFTP host " + host + " shows a key other than the one kept in " + file + "; it is refused", EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// Used by the Eagle fallback path, so it always targets Eagle.
        /// </summary>
        private static IFileTransfer CreateFileTransferObject(bool secure)
        {
            return CreateFileTransferObject(secure, ConnectTo.Eagle);
        }


        private static IFileTransfer CreateFileTransferObject(bool secure, ConnectTo connectTo)
        {
            if (secure)
            {
                return new FileTransferSftp(connectTo);

            }
            else
            {
                return new FileTransferFtp(connectTo);
            }
        }

    }
}
