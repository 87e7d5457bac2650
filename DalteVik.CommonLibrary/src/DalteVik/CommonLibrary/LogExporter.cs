using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using DalteVik.Helper;

namespace DalteVik.CommonLibrary
{
    /// <summary>
    /// Gathers the client's logs (the 3log file and the .log files of the product data folder)
    /// into one zip archive named logFiles-[client id]-[time stamp].zip.
    /// </summary>
    public class LogExporter
    {
        /// <summary>
        /// With a list file, only logs that changed since they were listed there are gathered, and
        /// the list is brought up to date; without one (null), every log is gathered.
        /// Returns the archive's path, in tempPath.
        /// </summary>
        public string GatherLogs(string clientId, string tempPath, string listFile)
        {
            Directory.CreateDirectory(tempPath);
            string logFolder = Path.Combine(tempPath, "logs");
            Directory.CreateDirectory(logFolder);

            List<string> logs = new List<string>(Directory.GetFiles(PathHelper.GetProductDataPath(), "*.log"));
            logs.Add(new EagleConfiguration().Get3logFile());

            HashSet<string> sent = new HashSet<string>();
            if (listFile != null && File.Exists(listFile))
                sent.UnionWith(File.ReadAllLines(listFile));

            List<string> listed = new List<string>();
            foreach (string log in logs)
            {
                if (!File.Exists(log))
                    continue;
                string entry = log + "|" + File.GetLastWriteTime(log).ToString("yyyyMMddHHmmss");
                listed.Add(entry);
                if (!sent.Contains(entry))
                    File.Copy(log, Path.Combine(logFolder, Path.GetFileName(log)), true);
            }
            if (listFile != null)
                File.WriteAllLines(listFile, listed);

            string archive = Path.Combine(tempPath, "logFiles-" + clientId + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            ZipFile.CreateFromDirectory(logFolder, archive);
            return archive;
        }
    }
}
