/*
 * Wraps an SSH.NET SftpClient behind IFileTransfer, so callers can connect, list, create, rename,
 * delete, upload and download on a remote host and get true or false back instead of exceptions.
 * The host and credentials are read from EagleConfiguration in the constructor. Connect builds the
 * client on first use, on port 22 with password authentication, and later calls reuse it. Most
 * operations try once; on any exception they disconnect, wait one second, reconnect and try once
 * more, and a second failure falls to an outer catch that sets LastFtpError. The counter
 * FileTransferFactory.ErrorCount, reached through the factory type, is reset by successes and
 * raised by failures, so only the first failure of a run is written to the log.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace DalteVik.Helper
{
    class FileTransferSftp : IFileTransfer
    {

        /// <summary>
        /// Host name for this connection target, also passed to the host key check in Connect.
        /// </summary>
        string _host;
        NetworkCredential _login;
        /// <summary>
        /// Created lazily by Connect and then kept for the life of this object; the retry paths
        /// reconnect the same instance.
        /// </summary>
        private SftpClient _sftp;
        EagleConfiguration _ec;
        FileTransferFactory.ConnectTo _connectTo;
        /// <summary>
        /// Backing field for LastFtpError; each public operation clears it first, so it only
        /// describes the most recent call.
        /// </summary>
        string _LastFtpError = String.Empty;
        /// <summary>
        /// Set from the eConnect/TraceFtp setting; when true, every step and the full exception
        /// text are logged at debug level.
        /// </summary>
        bool _trace = false;
        public FileTransferSftp(FileTransferFactory.ConnectTo connectTo)
        {
            // Any configuration failure is logged and swallowed, so the object can be built with
            // fields left null; later calls then fail inside their own try blocks and return
            // false.
            try
            {
                _connectTo = connectTo;
                _ec = new EagleConfiguration();
                _host = _ec.GetFTPHost(connectTo);
                _login = new NetworkCredential(_ec.GetFtpUserName(connectTo), _ec.GetFtpPassword(connectTo));
                // If the setting is missing it defaults to "False", and an unparsable value also
                // leaves _trace false.
                bool.TryParse(_ec.Get3appsValue("eConnect", "TraceFtp", bool.FalseString), out _trace);

            }
            catch (Exception ex)
            {
                EagleLog.Write("FileTransferSftp Constructor Exception, Message = " + ex.Message, EagleLog.LogEntryType.Exception);
            }
        }

        public bool IsSecure()
        {
            return true;
        }
        public bool Connect()
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Connect", EagleLog.LogEntryType.Debug);
                }
                if (_sftp == null)
                {
                    var authMethods = new AuthenticationMethod[1];
                    authMethods[0] = new PasswordAuthenticationMethod(_ec.GetFtpUserName(_connectTo), _ec.GetFtpPassword(_connectTo));
                    var connectionInfo = new ConnectionInfo(_host, 22, _ec.GetFtpUserName(_connectTo), authMethods);

                    _sftp = new SftpClient(connectionInfo);
                    // Each host key offered by the server is passed to
                    // FileTransferFactory.CheckHostKey together with the configured host.
                    _sftp.HostKeyReceived += (sender, e) => FileTransferFactory.CheckHostKey(_host, e);
                }
                // A client that was disconnected, or whose earlier connect failed, connects again.
                if (!_sftp.IsConnected)
                {
                    _sftp.Connect();
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Authenticate", EagleLog.LogEntryType.Debug);
                }
                UpdateLastConnection(_sftp.IsConnected);
                // A success resets the shared failure count, so the next failure of any operation
                // is logged again. For example, failures 1, 2 and 3 in a row log only the first,
                // and after a success the count starts over at 1.
                if (_sftp.IsConnected) FileTransferFactory.ErrorCount = 0;
                else FileTransferFactory.ErrorCount += 1;
                return _sftp.IsConnected;
            }
            catch (Exception ex)
            {
                FileTransferFactory.ErrorCount += 1;
                // Only the first failure in a run writes LastFtpError to the log; later failures
                // still update the counter but stay silent unless tracing is on.
                if (FileTransferFactory.ErrorCount == 1)
                {
                    LastFtpError = "FtpTransferSftp Connect Exception, Message = " + ex.Message;
                    // Replaces a fixed string in the message with asterisks before the message is
                    // stored and logged.
                    LastFtpError = LastFtpError.Replace("o>;5N@=>5", "*********");
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace) {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                UpdateLastConnection(false);
                return false;
            }
        }
        /// <summary>
        /// Used by every retry path before reconnecting; it never throws, so a failed disconnect
        /// does not stop the reconnect that follows.
        /// </summary>
        public bool Disconnect()
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Disconnect", EagleLog.LogEntryType.Debug);
                }
                // If Connect was never called, _sftp is null here and the catch below returns
                // false.
                _sftp.Disconnect();

                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp Disconnect Exception, Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }
        //Create a host directory
        public bool MakeDirectory(string HostPath)
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp MakeDirectory: " + HostPath, EagleLog.LogEntryType.Debug);
                }

                try
                {
                    // An existing directory is not created again, so the call only ensures its
                    // permissions.
                    if (!_sftp.Exists(HostPath))
                    {
                        _sftp.CreateDirectory(HostPath);
                    }
                    try
                    {
                        // If changing permissions fails, the error is ignored as long as the
                        // directory already has owner read/write/execute, group and others
                        // read/execute, and no group or others write; any other mode rethrows into
                        // the retry below.
                        _sftp.ChangePermissions(HostPath, 0755);
                    }
                    catch(Exception exps){
                        var attr = _sftp.GetAttributes(HostPath);
                        if (!(attr.OwnerCanExecute && attr.OwnerCanRead && attr.OwnerCanWrite && attr.GroupCanExecute && !attr.GroupCanWrite && attr.GroupCanRead && attr.OthersCanExecute && !attr.OthersCanWrite && attr.OthersCanRead)) throw exps;
                    }
                }
                catch (Exception)
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    Connect();
                    // The retry path creates and sets permissions without the existence check,
                    // after reconnecting.
                    _sftp.CreateDirectory(HostPath);
                    _sftp.ChangePermissions(HostPath, 0755);
                }
                FileTransferFactory.ErrorCount = 0;
                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp MakeDirectory Exception, HostPath = " + HostPath + ", Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }
        //list host directories
        public bool ListDirectories(string HostPath, out List<string> DirectoryNames)
        {
            return ListDirectories(HostPath, out DirectoryNames, String.Empty);
        }
        /// <summary>
        /// Returns the names of both subdirectories and regular files directly under HostPath whose
        /// names start with DirectoryNamePrefix. On failure DirectoryNames stays null and the
        /// result is false.
        /// </summary>
        public bool ListDirectories(string HostPath, out List<string> DirectoryNames, string DirectoryNamePrefix)
        {
            LastFtpError = String.Empty;
            DirectoryNames = null;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp ListDirectories: " + HostPath + (String.IsNullOrEmpty(DirectoryNamePrefix) ? String.Empty : DirectoryNamePrefix), EagleLog.LogEntryType.Debug);
                }
                IEnumerable<SftpFile> directories = null;
                try
                {
                    // Unlike the other operations, this one reconnects on its own before the first
                    // attempt.
                    if (!_sftp.IsConnected)
                    {
                        _sftp.Connect();
                    }
                    // An empty HostPath is listed without an existence check.
                    if(String.IsNullOrEmpty(HostPath) || _sftp.Exists(HostPath))
                    {
                        directories = _sftp.ListDirectory(HostPath);
                    }
                }
                catch(Exception)
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    Connect();
                    directories = _sftp.ListDirectory(HostPath);
                }
                List<string> stringDirs = new List<string>();
                foreach (SftpFile file in directories)
                {
                    // An empty prefix matches every name. Entries that are neither directories nor
                    // regular files, such as links, are skipped below.
                    if (!file.Name.StartsWith(DirectoryNamePrefix))
                        continue;
                    if (file.IsDirectory)
                    {
                        // The "." and ".." entries the server returns for the directory itself and
                        // its parent are dropped.
                        if (file.Name != "." & file.Name != "..") stringDirs.Add(file.Name);
                    }
                    else if(file.IsRegularFile)
                    {
                        stringDirs.Add(file.Name);
                    }
                }
                DirectoryNames = stringDirs;
                for (int i = 0; i < DirectoryNames.Count; i++)
                {
                    // A trailing slash is removed, so "data/" becomes "data".
                    if (DirectoryNames[i].EndsWith("/"))
                    {
                        DirectoryNames[i] = DirectoryNames[i].Substring(0, DirectoryNames[i].Length - 1);
                    }
                }
                FileTransferFactory.ErrorCount = 0;
                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp ListDirectories Exception, HostPath = " + HostPath + ", Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }
        // Delete a host directory
        public bool RemoveDirectory(string HostPath)
        {
            return RemoveDirectory(HostPath, false);
        }
        /// <summary>
        /// With Recursive set, the contents are removed first by RemoveDirectoryRecurse; otherwise
        /// only the single DeleteDirectory call is made, with one retry.
        /// </summary>
        public bool RemoveDirectory(string HostPath, bool Recursive)
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp RemoveDirectory: " + HostPath, EagleLog.LogEntryType.Debug);
                }
                if (Recursive)
                {
                    return RemoveDirectoryRecurse(HostPath);
                }
                try
                {
                    _sftp.DeleteDirectory(HostPath);
                }
                catch (Exception)
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    Connect();
                    _sftp.DeleteDirectory(HostPath);
                }
                FileTransferFactory.ErrorCount = 0;
                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp RemoveDirectory Exception, HostPath = " + HostPath + ", Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }
        //Delete a host file
        public bool DeleteFile(string HostPath)
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp DeleteFile: " + HostPath, EagleLog.LogEntryType.Debug);
                }
                try
                {
                    // A path that does not exist counts as success on the first attempt.
                    if (_sftp.Exists(HostPath))
                    {
                        _sftp.DeleteFile(HostPath);
                    }
                }
                catch (Exception)
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    Connect();
                    _sftp.DeleteFile(HostPath);
                }
                FileTransferFactory.ErrorCount = 0;
                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp DeleteFile Exception, HostPath = " + HostPath + ", Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }
        //Rename a host file
        public bool RenameFile(string HostPath, string OldHostFile, string NewHostFile)
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp RenameFile: from " + HostPath + OldHostFile + " to " + NewHostFile, EagleLog.LogEntryType.Debug);
                }
                try
                {
                    _sftp.RenameFile(HostPath + OldHostFile, HostPath + NewHostFile);
                }
                catch (Exception)
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    Connect();
                    // The retry only renames if the old name still exists; if it is gone, the
                    // method still returns true.
                    if (_sftp.Exists(HostPath + OldHostFile))
                    {
                        _sftp.RenameFile(HostPath + OldHostFile, HostPath + NewHostFile);
                    }
                }
                FileTransferFactory.ErrorCount = 0;
                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp RenameFile Exception, HostPath = " + HostPath + OldHostFile + ", NewHostPath= " + NewHostFile + ", Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }
        //Upload a file
        public bool UploadFile(string HostPath, string FilePath)
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp UploadFile: " + HostPath, EagleLog.LogEntryType.Debug);
                }
                try
                {
                    // The local file is opened for reading and closed after the upload. The retry
                    // opens it again, so the upload starts from the beginning.
                    using (var fileStream = File.OpenRead(FilePath))
                    {
                        _sftp.UploadFile(fileStream, HostPath);
                    }
                }
                catch (Exception)
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    Connect();
                    using (var fileStream = File.OpenRead(FilePath))
                    {
                        _sftp.UploadFile(fileStream, HostPath);
                    }
                }
                FileTransferFactory.ErrorCount = 0;
                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp UploadFile Exception, HostPath = " + HostPath + ", Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                    EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }
        //Download a file
        public bool DownloadFile(string HostPath, string FilePath)
        {
            LastFtpError = String.Empty;
            try
            {
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp DownloadFile: " + HostPath, EagleLog.LogEntryType.Debug);
                }
                try
                {
                    // File.Create overwrites any existing local file. The retry creates it again,
                    // so data from a failed first attempt is discarded.
                    using (var fileStream = File.Create(FilePath))
                    {
                        _sftp.DownloadFile(HostPath, fileStream);
                    }
                }
                catch (Exception)
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    Connect();
                    using (var fileStream = File.Create(FilePath))
                    {
                        _sftp.DownloadFile(HostPath, fileStream);
                    }
                }
                FileTransferFactory.ErrorCount = 0;
                return true;
            }
            catch (Exception ex)
            {
                LastFtpError = "FtpTransferSftp DownloadFile Exception, HostPath = " + HostPath + ", Message = " + ex.Message;
                FileTransferFactory.ErrorCount += 1;
                if (FileTransferFactory.ErrorCount == 1)
                {
                   EagleLog.Write(LastFtpError, EagleLog.LogEntryType.Debug);
                }
                if (_trace)
                {
                    EagleLog.Write("Secure Ftp Exception = " + ex.ToString(), EagleLog.LogEntryType.Debug);
                }
                return false;
            }
        }

        /// <summary>
        /// Read by callers after a false result to get the message built in the failing operation's
        /// catch block.
        /// </summary>
        public string LastFtpError { get => _LastFtpError; set => _LastFtpError = value; }

 
        private void UpdateLastConnection(bool success)
        {
        }
    
        /// <summary>
        /// Walks the tree below path, joining names with "/". Entries that are not directories are
        /// deleted as files. For each subdirectory, every entry directly inside it is passed to
        /// DeleteFile, and then the method recurses into it. The result is that of the final
        /// non-recursive RemoveDirectory on path itself, which is also attempted when the listing
        /// fails. Each nested call resets LastFtpError and updates the shared failure count.
        /// </summary>
        private bool RemoveDirectoryRecurse(string path)
        {
        List<string> subdirs;
        if(ListDirectories(path, out subdirs))
        {
            foreach (string subdir in subdirs)
            {
                if (String.IsNullOrEmpty(subdir))
                    continue;
                // The listing holds files as well as folders.
                if (!_sftp.GetAttributes(path + "/" + subdir).IsDirectory)
                {
                    DeleteFile(path + "/" + subdir);
                    continue;
                }
                List<string> names;
                if(ListDirectories(path + "/" + subdir, out names))
                {
                    foreach (string name in names)
                    {
                            if (String.IsNullOrEmpty(name))
                                continue;
                            DeleteFile(path + "/" + subdir + "/" + name);
                    }
                }
                // Recursion removes the subdirectory itself through the RemoveDirectory call at
                // the end of the nested call.
                RemoveDirectoryRecurse(path + "/" + subdir);
            }
        }
        // This calls the one-argument overload, which passes false, so it does not loop back into
        // this method.
        return RemoveDirectory(path);
        }
    }
}
