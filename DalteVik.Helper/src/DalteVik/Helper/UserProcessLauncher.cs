using System;
using System.Diagnostics;

namespace DalteVik.Helper
{
    /// <summary>
    /// Starts the programs that the service runs: the tray for the user, and task programs under
    /// the service's own account. The last process started is kept for the task's record.
    /// </summary>
    public static class UserProcessLauncher
    {
        public static int LastStartedProcessId { get; private set; }
        public static DateTime LastStartedProcessDateTime { get; private set; }

        public static bool Launch(string fileName)
        {
            return LaunchAsBeak(fileName, string.Empty);
        }

        public static bool LaunchAsBeak(string fileName, string arguments)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(fileName, arguments ?? string.Empty);
                info.UseShellExecute = false;
                using (Process process = Process.Start(info))
                {
                    LastStartedProcessId = process.Id;
                    LastStartedProcessDateTime = DateTime.Now;
                }
                return true;
            }
            catch (Exception ex)
            {
                EagleLog.Write("Failed to start " + fileName + " " + arguments + ": " + ex.Message, EagleLog.LogEntryType.Information);
                return false;
            }
        }
    }
}
