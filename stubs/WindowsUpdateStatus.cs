// Stand-in for the Windows Update agent that WindowsUpdateSearch asks (Windows Update is a host
// service that only Windows has). It reports what it can see on this machine: no update service
// and no updates, a reboot pending when the system says so (/var/run/reboot-required), and an
// installer running when an msiexec process is.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DalteVik.CommonLibrary
{
    public class WindowsUpdateStatus
    {
        public bool ServiceRunning;
        public bool AutomaticUpgradeConfigured;
        public bool isUpdated;
        public bool PendingReboot;
        public bool msiIsRunning;
        public bool UpdateException;
        public int totalUpdates;
        public int countRequiresReboot;
        public int countEulaAccepted;
        public int countDownloaded;
        public int countBeta;
        public int countInstalled;
        public List<string> mandatoryUpdates = new List<string>();
        public List<string> optionalUpdates = new List<string>();
        public List<string> hiddenUpdates = new List<string>();
        public List<string> downloadedUpdates = new List<string>();

        public static WindowsUpdateStatus CheckWindowsUpdate()
        {
            WindowsUpdateStatus status = new WindowsUpdateStatus();
            status.PendingReboot = File.Exists("/var/run/reboot-required");
            status.msiIsRunning = Process.GetProcessesByName("msiexec").Length > 0;
            return status;
        }
    }
}
