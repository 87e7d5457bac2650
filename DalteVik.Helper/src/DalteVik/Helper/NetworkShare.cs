/*
 * Connects to a UNC disk or printer share with given credentials for the lifetime of the object,
 * and cancels the connection on Dispose or finalization. The constructor reduces the path to its
 * \\host\share root, stores it, and connects at once; Disconnect later uses the same stored root.
 * Construction failures are logged and not thrown, so the constructor alone does not tell a caller
 * whether the share is connected.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace DalteVik.Helper
{
    public class NetworkShare : IDisposable
    {
        /// <summary>
        /// Field order and string marshaling follow the native NETRESOURCE, which
        /// WNetAddConnection2 reads by reference.
        /// </summary>
        internal struct NETRESOURCE
        {

            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLocalName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRemoteName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpComment;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpProvider;

        }
        private const int RESOURCETYPE_ANY = 0x00000000;
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int RESOURCETYPE_PRINTER = 0x00000002;

        private const int CONNECT_INTERACTIVE = 0x00000008;
        private const int CONNECT_PROMPT = 0x00000010;

        private const int ERROR_SUCCESS = 0;
        private const int ERROR_ALREADY_ASSIGNED = 85;
        private const int ERROR_NOT_CONNECTED = 2250;

        private readonly string RemoteShare;

        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2W", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnectionW", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection(string lpRemoteName, bool bForce);

        public NetworkShare(string remoteHost, string remoteUser, string remotePassword, bool isPrinter)
        {
            try
            {
                Uri uri;
                // Only absolute UNC URIs pass this check. For \\srv\data\sub, Segments is "/",
                // "data/" and "sub", so segments[1] trimmed gives "data" and RemoteShare becomes
                // \\srv\data.
                if (!(Uri.TryCreate(remoteHost, UriKind.Absolute, out uri) && uri.IsUnc))
                    throw new ApplicationException("Not a valid UNC path: " + remoteHost);
                string hostname = uri.Host;
                string[] segments = uri.Segments;
                string sharename = segments[1];

                RemoteShare = string.Format(@"\\{0}\{1}", hostname, sharename.Trim(new char[] { '\\', '/' }));
                Connect(remoteUser, remotePassword, isPrinter);

            }
            catch(Exception e)
            {
                // Any failure, including a bad path or a refused connection, is logged here and
                // swallowed.
                EagleLog.Write("NetworkShare, Path: " + remoteHost + ", Exception: " + e.Message, EagleLog.LogEntryType.Exception);
            }
            return;
        }
        /// <summary>
        /// Disconnect runs from both Dispose and the finalizer; SuppressFinalize keeps it from
        /// running twice.
        /// </summary>
        ~NetworkShare()
        {
            Disconnect();
        }
        public void Dispose()
        {
            Disconnect();
            GC.SuppressFinalize(this);
        }
        private void Connect(string remoteUser, string remotePassword, bool isPrinter)
        {
            NETRESOURCE nr = new NETRESOURCE();

            nr.dwScope = RESOURCETYPE_ANY;

            if (!isPrinter)
            {
                nr.dwType = RESOURCETYPE_DISK;
            }
            else
            {
                nr.dwType = RESOURCETYPE_PRINTER;
            }

            nr.dwDisplayType = RESOURCETYPE_ANY;
            nr.dwUsage = 0x00000000;
            nr.lpRemoteName = RemoteShare;
            nr.lpLocalName = null;
            nr.lpComment = null;
            nr.lpProvider = null;

            // A user name without a domain is qualified with the share's host, so "admin" on
            // \\srv\data becomes "srv\admin". Names that already contain a backslash are passed
            // unchanged.
            if (!string.IsNullOrEmpty(remoteUser))
            {
                if (remoteUser.IndexOf('\\') < 0)
                {
                    remoteUser = string.Format("{0}\\{1}", new Uri(RemoteShare).Host, remoteUser);
                }
            }
            // Flags of 0 set no interactive prompt. ERROR_ALREADY_ASSIGNED is accepted as well as
            // success.
            int ret = WNetAddConnection2(ref nr, remotePassword, remoteUser, 0x00000000);
            if (!(ERROR_SUCCESS == ret || ERROR_ALREADY_ASSIGNED == ret))
                throw new Win32Exception(ret);
        }

        private void Disconnect()
        {
            // With bForce true the connection is cancelled even if files are still open.
            // ERROR_NOT_CONNECTED is ignored, and other errors are logged rather than thrown.
            int ret = WNetCancelConnection(RemoteShare, true);
            if (!(ERROR_SUCCESS == ret || ERROR_NOT_CONNECTED == ret))
            {
                Win32Exception ex = new Win32Exception(ret);
                EagleLog.Write("Error on disconnect: " + ex.ToString(), EagleLog.LogEntryType.Information);
            }
        }
    }

}
