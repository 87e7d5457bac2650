using System;
using System.IO;

namespace DalteVik.Helper
{
    /// <summary>
    /// The service's current action, kept in one file (PathHelper.GetCurrentActionFileName) that
    /// the tray and the status report read: one value a line, in the order of
    /// getCurrentActionValues, then the queue entry's sequence, the number scheduled and its action.
    /// </summary>
    public static class CurrentActionHelper
    {
        static readonly object Locker = new object();

        public static bool IsExisting()
        {
            return File.Exists(PathHelper.GetCurrentActionFileName());
        }

        public static DateTime getLastWriteTime()
        {
            return File.GetLastWriteTime(PathHelper.GetCurrentActionFileName());
        }

        static string[] Read()
        {
            string[] values = new string[10];
            lock (Locker)
            {
                try
                {
                    string[] lines = File.ReadAllLines(PathHelper.GetCurrentActionFileName());
                    Array.Copy(lines, values, Math.Min(lines.Length, values.Length));
                }
                catch (IOException) { }
            }
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i] ?? string.Empty;
            return values;
        }

        static void Write(params string[] values)
        {
            lock (Locker)
            {
                File.WriteAllLines(PathHelper.GetCurrentActionFileName(), values);
            }
        }

        public static string getCurrentAction()
        {
            return Read()[0];
        }

        public static void getCurrentActionValues(out string name, out string targetVersion, out string downloadedBytes,
            out string downloadedKBytesSec, out string packageBytes, out string packagePath, out string productId)
        {
            string[] values = Read();
            name = values[0];
            targetVersion = values[1];
            downloadedBytes = values[2];
            downloadedKBytesSec = values[3];
            packageBytes = values[4];
            packagePath = values[5];
            productId = values[6];
        }

        public static void WriteCurrentAction(string action, int queueSequence, int productId, string productVersion, string numberScheduled, string queueAction)
        {
            Write(action, productVersion, "", "", "", "", productId.ToString(), queueSequence.ToString(), numberScheduled, queueAction);
        }

        /// <summary>
        /// An error from the server stands as the current action, so that the tray shows it.
        /// </summary>
        public static void WriteCurrentError(string error)
        {
            Write(error);
        }
    }
}
