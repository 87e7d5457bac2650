// Stand-in for Org.Mentalis.Utilities.WindowsController, which restarts or shuts down Windows:
// it logs the request in the product log and does not reboot this machine.
using DalteVik.Helper;

namespace Org.Mentalis.Utilities
{
    public enum RestartOptions
    {
        Reboot = 2
    }

    public static class WindowsController
    {
        public static void ExitWindows(RestartOptions how, bool force)
        {
            EagleLog.Write("ExitWindows requested: " + how + (force ? " (forced)" : "") + "; the stand-in does not restart this machine", EagleLog.LogEntryType.Information);
        }
    }
}
