using System;
using System.Net;
using System.IO;
using System.Collections.Generic;

namespace DalteVik.Helper
{
    /// <summary>
    /// This class is used to transfer files over ftp protocol.
    /// </summary>
    public class FileTransferFtp : IFileTransfer
    {
        private string _host;
        private NetworkCredential _login;
        private EagleConfiguration _ec;
        private string _LastFtpError = string.Empty;
        private bool _trace = false;
        private string _successIndicator = "Connection";
        private bool _keepAlive = true;
        private bool _microsoftFTPServer = false;

        public FileTransferFtp(FileTransferFactory.ConnectTo connectTo)
        {
            try
            {
                _ec = new EagleConfiguration();
                _host = _ec.GetFTPHost(connectTo);
                _login = new NetworkCredential(_ec.GetFtpUserName(connectTo), _ec.GetFtpPassword(connectTo));
                bool.TryParse(_ec.Get3appsValue("eConnect", "TraceFtp", bool.FalseString), out _trace);
            }
            catch (Exception e)
            {
                LastFtpError = "FtpTransferFtp Constructor Exception, Message = " + e.Message;
                EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Exception);
            }
        }

        public FileTransferFtp(string host, NetworkCredential login)
        {
            try
            {
                _successIndicator = "Cloud";
                _ec = new EagleConfiguration();
                _host = host;
                _login = login;
                bool.TryParse(_ec.Get3appsValue("eConnect", "TraceFtp", bool.FalseString), out _trace);
            }
            catch (Exception e)
            {
                LastFtpError = "FtpTransferFtp Constructor Exception, Message = " + e.Message;
                EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// Determine if connection is secure.
        /// </summary>
        /// <returns>Always false for plain ftp.</returns>
        public bool IsSecure()
        {
            return false;
        }

        /// <summary>
        /// Check if connection is valid.
        /// </summary>
        /// <returns>True if the host answered, False if it has not.</returns>
        public bool Connect()
        {
            try
            {
                _keepAlive = true;
                if (_trace) { EagleLog.Write("Ftp Connect", EagleLog.LogEntryType.Debug); }
                bool success = FtpWebRequestor("", "PWD");
                UpdateLastConnection(success);
                return success;
            }
            catch (Exception exc)
            {
                LastFtpError = "FtpTransferFtp Connect Exception, Message = " + exc.Message;
                EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                UpdateLastConnection(false);
                return false;
            }
        }

        /// <summary>
        /// Disconnect, sends a last request without keep alive so the connection is closed.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                _keepAlive = false;
                if (_trace) { EagleLog.Write("Ftp Disconnect", EagleLog.LogEntryType.Debug); }
                FtpWebRequestor("", "PWD");
            }
            catch (Exception exc)
            {
                LastFtpError = "FtpTransferFtp Disconnect Exception, Message = " + exc.Message;
                EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
            }
            return true;
        }

        /// <summary>
        /// Used to make a new directory at the specified host path.
        /// </summary>
        /// <param name="HostPath">The host directory to be created.</param>
        /// <returns>True if the directory was created succesfully, False if it has not.</returns>
        public bool MakeDirectory(string HostPath)
        {
            if (_trace) { EagleLog.Write("Ftp MakeDirectory: " + HostPath, EagleLog.LogEntryType.Debug); }
            return FtpWebRequestor(HostPath, "MKD");
        }

        /// <summary>
        /// Retrieve a list of directory names located within the specified filepath on the host
        /// </summary>
        /// <param name="HostPath">The host path to list.</param>
        /// <param name="DirectoryNames">The directory names found in the host path.</param>
        /// <returns>True if the directory list was retrieved succesfully, False if it has not.</returns>
        public bool ListDirectories(string HostPath, out List<string> DirectoryNames)
        {
            return ListDirectories(HostPath, out DirectoryNames, null);
        }

        /// <summary>
        /// Retrieve a list of directory names located within the specified filepath on the host
        /// </summary>
        /// <param name="HostPath">The host path to list.</param>
        /// <param name="DirectoryNames">The directory names found in the host path.</param>
        /// <param name="DirectoryNamePrefix">Only names starting with this prefix are returned.</param>
        /// <returns>True if the directory list was retrieved succesfully, False if it has not.</returns>
        public bool ListDirectories(string HostPath, out List<string> DirectoryNames, string DirectoryNamePrefix)
        {
            if (_trace) { EagleLog.Write("Ftp ListDirectories: " + HostPath + (string.IsNullOrEmpty(DirectoryNamePrefix) ? string.Empty : DirectoryNamePrefix), EagleLog.LogEntryType.Debug); }
            bool success = FtpWebRequestor(HostPath + (_microsoftFTPServer ? "/" : "/*"), "NLST", out DirectoryNames, DirectoryNamePrefix);
            if (success)
            {
                for (int i = 0; i < DirectoryNames.Count; i++)
                {
                    if (DirectoryNames[i].EndsWith("/")) { DirectoryNames[i] = DirectoryNames[i].Substring(0, DirectoryNames[i].Length - 1); }
                }
            }
            return success;
        }

        /// <summary>
        /// Remove a directory on the host.
        /// </summary>
        /// <param name="HostPath">The current directory to be removed from the host.</param>
        /// <returns>True if the directory was removed succesfully, False if it has not.</returns>
        public bool RemoveDirectory(string HostPath)
        {
            return RemoveDirectory(HostPath, false);
        }

        /// <summary>
        /// Remove a directory and its contents on the host.
        /// Should only be call with Recursive as true when its sure of what you are about to do.
        /// </summary>
        /// <param name="HostPath">The current directory to be removed from the host.</param>
        /// <param name="Recursive">True if any subdirectories should be deleted</param>
        /// <returns>True if the directory was removed succesfully, False if it has not.</returns>
        public bool RemoveDirectory(string HostPath, bool Recursive)
        {
            try
            {
                if (_trace) { EagleLog.Write("Ftp RemoveDirectory: " + HostPath, EagleLog.LogEntryType.Debug); }
                if (Recursive)
                {
                    return RemoveDirectoryRecurse(HostPath);
                }
                return FtpWebRequestor(HostPath, "RMD");
            }
            catch (Exception exc)
            {
                LastFtpError = exc.Message;
                EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                return false;
            }
        }

        /// <summary>
        /// Delete a file located on the vendor host.
        /// </summary>
        /// <param name="HostPath">The location of the file on the vendor host.</param>
        /// <returns>True if the file was removed succesfully, False if it has not.</returns>
        public bool DeleteFile(string HostPath)
        {
            bool pathFound = false;
            if (_trace) { EagleLog.Write("Ftp DeleteFile: " + HostPath, EagleLog.LogEntryType.Debug); }
            string[] hostPath = HostPath.Split('/');
            string tmpPath = "";
            string hostFile = "";

            if (hostPath.Length > 1)
            {
                for (int i = 0; i < hostPath.Length - 1; i++)
                {
                    tmpPath += hostPath[i];
                    tmpPath += "/";
                }
            }
            hostFile = hostPath[hostPath.Length - 1];

            List<string> Dirs;
            ListDirectories(tmpPath, out Dirs);

            // When the folder does not list, the delete is tried and tells.
            if (Dirs == null || Dirs.Contains(hostFile))
            {
                pathFound = FtpWebRequestor(HostPath, "DELE");
            }
            else
            {
                pathFound = true;
            }

            return pathFound;
        }

        /// <summary>
        /// Rename a file located on the vendor host.
        /// </summary>
        /// <param name="HostPath">The location of the file on the vendor host.</param>
        /// <param name="OldHostFile">The original file name, you are changing.</param>
        /// <param name="NewHostFile">The new file name, the original will be renamed to this.</param>
        /// <returns>True if the file was renamed succesfully, False if it has not.</returns>
        public bool RenameFile(string HostPath, string OldHostFile, string NewHostFile)
        {
            if (_trace) { EagleLog.Write("Ftp RenameFile: from " + HostPath + OldHostFile + " to " + NewHostFile, EagleLog.LogEntryType.Debug); }
            return FtpWebRequestor(HostPath + OldHostFile, "RENAME", NewHostFile);
        }

        /// <summary>
        /// Upload a file from disk to the host.
        /// </summary>
        /// <param name="HostPath">The location of the file on the vendor host.</param>
        /// <param name="FilePath">The local path of the file name, you are updating.</param>
        /// <returns>True if the file was uploaded succesfully, False if it has not.</returns>
        public bool UploadFile(string HostPath, string FilePath)
        {
            if (_trace) { EagleLog.Write("Ftp UploadFile: " + HostPath, EagleLog.LogEntryType.Debug); }
            return FtpWebRequestor(HostPath, "STOR", FilePath);
        }

        /// <summary>
        /// Download a file from the host to the local disk.
        /// </summary>
        /// <param name="HostPath">The location of the file on the vendor host.</param>
        /// <param name="FilePath">The local path to place the file, if it already exists on disk it will be overwritten.</param>
        /// <returns>True if the file was downloaded succesfully, False if it has not.</returns>
        public bool DownloadFile(string HostPath, string FilePath)
        {
            if (_trace) { EagleLog.Write("Ftp DownloadFile: " + HostPath, EagleLog.LogEntryType.Debug); }
            return FtpWebRequestor(HostPath, "RETR", FilePath);
        }

        /// <summary>
        /// Contains the last ftp error recieved, check this when FTP returns a FALSE or NULL value.
        /// </summary>
        public string LastFtpError { get { return _LastFtpError; } set { _LastFtpError = value; } }

        /// <summary>
        /// Delete and directory and all contents on FTP server.
        /// </summary>
        /// <param name="path">Directory path to remove.</param>
        private bool RemoveDirectoryRecurse(string path)
        {
            List<string> files;
            if (ListDirectories(path, out files))
            {
                foreach (string file in files)
                {
                    if (string.IsNullOrEmpty(file)) { continue; }
                    List<string> subFiles;
                    if (ListDirectories(path + "/" + file, out subFiles))
                    {
                        foreach (string subFile in subFiles)
                        {
                            if (string.IsNullOrEmpty(subFile)) { continue; }
                            DeleteFile(path + "/" + file + "/" + subFile);
                        }
                    }
                    else
                    {
                        // Not a folder that lists: a file.
                        DeleteFile(path + "/" + file);
                        continue;
                    }
                    RemoveDirectoryRecurse(path + "/" + file);
                }
            }
            return RemoveDirectory(path);
        }

         #region Webrequest Private functions

        /// <summary>
        /// Generic Web Request, this will handle basic functions with the FTP server.
        /// </summary>
        /// <param name="HostPath">File path on the host server.</param>
        /// <param name="Method">FTP method name.</param>
        /// <returns>Bool value indicating success or failure.</returns>
        private bool FtpWebRequestor(string HostPath, string Method)
        {
            return FtpWebRequestor(HostPath, Method, null);
        }

        /// <summary>
        /// Generic Web Request, this will handle basic functions with the FTP server.
        /// This is the upload/download method signatures.
        /// </summary>
        /// <param name="HostPath">File path on the host server.</param>
        /// <param name="Method">FTP method name.</param>
        /// <param name="FilePath">Local file path to upload/download from.</param>
        /// <returns>Bool value indicating success or failure.</returns>
        private bool FtpWebRequestor(string HostPath, string Method, string FilePath)
        {
            List<string> dunused = null;
            return FtpWebRequestor(HostPath, Method, FilePath, out dunused);
        }

        /// <summary>
        /// Generic Web Request, this will handle basic functions with the FTP server.
        /// </summary>
        /// <param name="HostPath">File path on the host server.</param>
        /// <param name="Method">FTP method name.</param>
        /// <param name="DirectoryNames">A List of values returned from the web request.</param>
        /// <returns>Bool value indicating success or failure.</returns>
        private bool FtpWebRequestor(string HostPath, string Method, out List<string> DirectoryNames)
        {
            return FtpWebRequestor(HostPath, Method, null, out DirectoryNames);
        }

        /// <summary>
        /// Generic Web Request, this will handle basic functions with the FTP server.
        /// </summary>
        /// <param name="HostPath">File path on the host server.</param>
        /// <param name="Method">FTP method name.</param>
        /// <param name="DirectoryNames">A List of values returned from the web request.</param>
        /// <param name="DirectoryNamePrefix">Only names starting with this prefix are returned.</param>
        /// <returns>Bool value indicating success or failure.</returns>
        private bool FtpWebRequestor(string HostPath, string Method, out List<string> DirectoryNames, string DirectoryNamePrefix)
        {
            return FtpWebRequestor(HostPath, Method, null, out DirectoryNames, DirectoryNamePrefix);
        }

        /// <summary>
        /// Generic Web Request, this will handle basic functions with the FTP server.
        /// This is the upload/download method signatures.
        /// </summary>
        /// <param name="HostPath">File path on the host server.</param>
        /// <param name="Method">FTP method name.</param>
        /// <param name="FilePath">Local file path to upload/download from.</param>
        /// <param name="DirectoryNames">A List of values returned from the web request.</param>
        /// <returns>Bool value indicating success or failure.</returns>
        private bool FtpWebRequestor(string HostPath, string Method, string FilePath, out List<string> DirectoryNames)
        {
            return FtpWebRequestor(HostPath, Method, FilePath, out DirectoryNames, null);
        }

        /// <summary>
        /// Generic Web Request, this will handle basic functions with the FTP server.
        /// This is the upload/download method signatures.
        /// </summary>
        /// <param name="HostPath">File path on the host server.</param>
        /// <param name="Method">FTP method name.</param>
        /// <param name="FilePath">Local file path to upload/download from.</param>
        /// <param name="DirectoryNames">A List of values returned from the web request.</param>
        /// <param name="DirectoryNamePrefix">Only names starting with this prefix are returned.</param>
        /// <returns>Bool value indicating success or failure.</returns>
        private bool FtpWebRequestor(string HostPath, string Method, string FilePath, out List<string> DirectoryNames, string DirectoryNamePrefix)
        {
            LastFtpError = string.Empty;
            DirectoryNames = null;
            EagleLog.FtpAttempts++;
            EagleConfiguration ec = new EagleConfiguration();
            int BeakFtpTimeout = ec.GetBeakFtpTimeout();
            for (int i = 0; i < 3; i++)
            {
                DirectoryNames = new List<string>();
                try
                {
                    // turn off the proxy
                    WebRequest.DefaultWebProxy = null;

                    Uri uri = new Uri("ftp://" + _host + "/" + HostPath);
                    FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(uri);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.Credentials = _login;
                    ftpRequest.Timeout = (BeakFtpTimeout * 1000);
                    ftpRequest.KeepAlive = _keepAlive;
                    ftpRequest.Method = Method;

                    // these methods require some sort of input in the web request
                    if (Method == "STOR")
                    {
                        StreamHelper.FileToStream(FilePath, ftpRequest.GetRequestStream());
                    }
                    else if (Method == "RENAME")
                    {
                        ftpRequest.RenameTo = FilePath;
                    }

                    FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    if (ftpResponse.BannerMessage != null && ftpResponse.BannerMessage.Contains("Microsoft")) { _microsoftFTPServer = true; }
                    if (ftpResponse != null)
                    {
                        // these methods return a result that i am interested in
                        if (Method == "RETR")
                        {
                            StreamHelper.StreamToFile(ftpResponse.GetResponseStream(), FilePath);
                        }
                        else if (Method == "NLST")
                        {
                            DirectoryNames = StringToList(StreamHelper.StreamToString(ftpResponse.GetResponseStream()), DirectoryNamePrefix);
                        }
                        ftpResponse.Close();
                        ftpResponse = null;
                        ftpRequest = null;
                        LastFtpError = string.Empty;
                        FileTransferFactory.ErrorCount = 0;
                        EagleLog.LastFTPFailure = "";
                        return true;
                    }
                    else
                    {
                        LastFtpError = "Null Response";
                        EagleLog.FtpFailures++;
                        EagleLog.LastFTPFailure = LastFtpError;
                        System.Diagnostics.Debug.WriteLine(LastFtpError);
                    }
                }
                catch (Exception e)
                {
                    LastFtpError = "Exception, Message = " + e.Message;
                    EagleLog.LastFTPFailure = LastFtpError;
                    EagleLog.FtpFailures++;
                    DirectoryNames = null;
                }
                // attempt up to three times, but don't retry on downloads
                if (Method == "RETR") { break; }
            }
            FileTransferFactory.ErrorCount++;
            if (FileTransferFactory.ErrorCount == 1) { EagleLog.Write("FileTransferFtp FtpWebRequestor, Host Path = " + HostPath + ", Method = " + Method + ", " + LastFtpError, EagleLog.LogEntryType.Debug); }
            return false;
        }

        /// <summary>
        /// Update 3apps with last connection attempt and success.
        /// </summary>
        /// <param name="success">True if the connection attempt succeeded.</param>
        private void UpdateLastConnection(bool success)
        {
            if (success)
            {
                _ec.Write3appsValue("eConnect", "Last" + _successIndicator + "SuccessDateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            _ec.Write3appsValue("eConnect", "Last" + _successIndicator + "DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            _ec.Write3appsValue("eConnect", "Last" + _successIndicator + "Success", success.ToString());
        }

        /// <summary>
        /// Split string into a list of strings
        /// </summary>
        /// <param name="String">String to seperate and store into list.</param>
        /// <param name="NamePrefix">Only entries starting with this prefix are kept.</param>
        /// <returns>List of strings.</returns>
        private static List<string> StringToList(string String, string NamePrefix)
        {
            String = String.Replace("\r\n", "\n");
            String = String.Replace("\r", "\n");
            string[] split = String.Split('\n');
            List<string> dlist = new List<string>();
            if (!string.IsNullOrEmpty(String))
            {
                foreach (string s in split)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (string.IsNullOrEmpty(NamePrefix) || s.ToLower().StartsWith(NamePrefix.ToLower()))
                        {
                            dlist.Add(s);
                        }
                    }
                }
            }
            return dlist;
        }

        #endregion
    }
}
