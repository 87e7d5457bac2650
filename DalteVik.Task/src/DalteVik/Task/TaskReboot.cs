/*
 * Reboots the station on schedule. DoWork logs a message built from the schedule, tries to send
 * the same text to the server's audit log, then calls for a forced Windows reboot and returns
 * null. IsRunning reports false at all times, and Cancel has no effect.
 */
using System;
using Org.Mentalis.Utilities;
using DalteVik.Helper;

namespace DalteVik.Task
{
    public class TaskReboot : BaseTaskThread
    {
        public const string TaskName = "Reboot";

        public TaskReboot(DalteVik.BusinessObject.boTaskListEntry bo)
            : base(bo)
        {
		}

        public override string GetDescription()
        {
            return "";
        }

        public override bool IsRunning()
        {
            return (false);
        }

        public override void Cancel()
        {
        }

        public override TaskListMessage DoWork()
        {
            try
            {
                BusinessObject.boTaskListSchedule msg = boTaskListEntry.GetScheduleObject();
                // The start time is formatted as 12-hour "hh:mmtt" and lowercased, and the delay
                // shows 0 when random delay is off. Example: 19:05 with a 15-minute delay gives
                // "at 07:05pm (+ up to 15 minutes)".
                string s = "%%% Rebooting Station per schedule at " + msg.StartTime.ToString("hh:mmtt").ToLower() + " (+ up to " + (msg.RandomDelayEnabled ? msg.RandomDelayValue : 0) + " minutes) %%%";
                DalteVik.Helper.EagleLog.Write(s, EagleLog.LogEntryType.Information);

                // A server that cannot be reached misses the audit line; the reboot still happens.
                try
                {
                    Catapult.EagleTcp eagleTcp = null;
                    eagleTcp = VelmeDex.ZZConnection.Connect();
                    Catapult.IZZService svc = Catapult.ServiceFactory.GetService(eagleTcp);
                    VelmeDex.IZZLog zzLog = new VelmeDex.ZZLog(svc);
                    zzLog.AuditLog(s);
                }
                catch (Exception ex)
                {
                    EagleLog.Write(ex);
                }

                // Gives up the rest of the current time slice before the reboot call.
                System.Threading.Thread.Sleep(0);
                // The true argument requests a forced reboot; any exception it raises is logged by
                // the outer catch.
                WindowsController.ExitWindows(RestartOptions.Reboot, true);
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            return null;
        }
    }
}
