using System.Collections.Generic;

namespace DalteVik.Helper
{
    /// <summary>
    /// What FileTransferFtp and FileTransferSftp share, so that callers work with either protocol.
    /// </summary>
    public interface IFileTransfer
    {
        bool IsSecure();
        bool Connect();
        bool Disconnect();
        bool MakeDirectory(string HostPath);
        bool ListDirectories(string HostPath, out List<string> DirectoryNames);
        bool ListDirectories(string HostPath, out List<string> DirectoryNames, string DirectoryNamePrefix);
        bool RemoveDirectory(string HostPath);
        bool RemoveDirectory(string HostPath, bool Recursive);
        bool DeleteFile(string HostPath);
        bool RenameFile(string HostPath, string OldHostFile, string NewHostFile);
        bool UploadFile(string HostPath, string FilePath);
        bool DownloadFile(string HostPath, string FilePath);
        string LastFtpError { get; set; }
    }
}
