using System.IO;
using System.IO.Compression;

namespace DalteVik.Task
{
    public static class CompressionHelper
    {
        /// <summary>
        /// Unpacks a zip archive into a folder, which is made when missing; files already there are replaced.
        /// </summary>
        public static void UnzipFile(string zipFile, string folder)
        {
            Directory.CreateDirectory(folder);
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
