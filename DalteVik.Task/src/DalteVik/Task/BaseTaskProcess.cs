/*
 * Runs a task list entry as an external program and follows that program through the entry's own
 * data. RunProcess launches the file named in the entry's parameter string and writes back whether
 * it started, its process id and start time. DidWork then copies those values into the entry's
 * state object, and IsRunning later uses them to find the live process again. Subclasses call
 * AvoidWork first, then RunProcess, then DidWork; DidWork only sees what RunProcess stored. Cancel
 * goes through StopProcess, which ends the process and picks the entry's next state.
 */
using System;
using System.Diagnostics;
using DalteVik.BusinessObject;
using DalteVik.Helper;

namespace DalteVik.Task
{
    public class BaseTaskProcess : BaseTaskThread
    {
        public BaseTaskProcess(boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            return base.boTaskListEntry.TaskName;
        }

        public override TaskListMessage DoWork()
        {
            return null;
        }

        public override bool IsRunning()
        {
            return IsRunning(boTaskListEntry);
        }

        public override void Cancel()
        {
            StopProcess(boTaskListEntry);
        }

        /// <summary>
        /// Returns a status message when the task must not start, or null when it may. An entry
        /// whose process is still alive stays InProcess. A disabled entry, or one whose TaskName
        /// differs from the caller's constant, becomes Stopped. The checks run in this order, so a
        /// disabled entry with a live process still reports InProcess.
        /// </summary>
        internal TaskListMessage AvoidWork(string TaskName)
        {
            if (IsRunning(boTaskListEntry))
            {
                boTaskListEntry.CurrentState = boTaskListEntry.CurrentStateEnum.InProcess;
                return new TaskListMessage(boTaskListEntry, "status");
            }

            if (!boTaskListEntry.Enabled)
            {
                boTaskListEntry.CurrentState = boTaskListEntry.CurrentStateEnum.Stopped;
                return new TaskListMessage(boTaskListEntry, "status");
            }

            if (boTaskListEntry.TaskName != TaskName)
            {
                boTaskListEntry.CurrentState = boTaskListEntry.CurrentStateEnum.Stopped;
                return new TaskListMessage(boTaskListEntry, "status");
            }

            return null;
        }

        /// <summary>
        /// Sets InProcess and stamps the run time even when the launch failed. Only a launch that
        /// RunProcess recorded with Started equal to bool.TrueString moves the process id and start
        /// time into the state object.
        /// </summary>
        internal TaskListMessage DidWork()
        {
            boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(boTaskListEntry.ParameterObjectString);
            if (po.Started == bool.TrueString)
            {
                boTaskListState state = boTaskListEntry.GetStateObject();
                // int.Parse and DateTime.Parse throw on malformed text, so Started may only read
                // "True" alongside the values RunProcess wrote.
                state.ProcessId = int.Parse(po.ProcessId);
                state.ProcessStartDateTime = DateTime.Parse(po.ProcessStartDateTime);
                boTaskListEntry.SetStateObject(state);
            }

            boTaskListEntry.CurrentState = boTaskListEntry.CurrentStateEnum.InProcess;
            boTaskListEntry.LastRunDateTime = DateTime.Now;

            return new TaskListMessage(boTaskListEntry, "status");
        }

        internal void RunProcess()
        {
            boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(boTaskListEntry.ParameterObjectString);

            // With no file name nothing is launched. The launch fields are cleared so that DidWork
            // cannot pick up an id left from an earlier run.
            if (string.IsNullOrEmpty(po.FileName))
            {
                po.Started = bool.FalseString;
                po.ProcessId = String.Empty;
                po.ProcessStartDateTime = String.Empty;

                boTaskListEntry.ParameterObjectString = po.ToString();
                return;
            }

            if (UserProcessLauncher.LaunchAsBeak(po.FileName, po.Arguments))
            {
                po.Started = bool.TrueString;
                po.ProcessId = UserProcessLauncher.LastStartedProcessId.ToString();
                po.ProcessStartDateTime = DateTimeHelper.SerializeDateTime(UserProcessLauncher.LastStartedProcessDateTime);
            }
            else
            {
                po.Started = bool.FalseString;
                po.ProcessId = String.Empty;
                po.ProcessStartDateTime = String.Empty;
            }

            boTaskListEntry.ParameterObjectString = po.ToString();
        }

        /// <summary>
        /// Asks the process to close its main window and waits up to 5000 ms. If it is still alive
        /// it is killed, followed by another wait of up to 5000 ms, so a stop can block for about
        /// ten seconds. When no matching process is found, all waiting is skipped and only the
        /// state is reset.
        /// </summary>
        internal void StopProcess(boTaskListEntry bo)
        {
            Process p;
            bool stillRunning = false;
            if (IsRunning(bo, out p))
            {
                p.CloseMainWindow();
                p.WaitForExit(5000);     // wait a little bit to allow the process to close.
                if (!p.HasExited)
                {
                    p.Kill();
                }
                p.WaitForExit(5000);
                if (!p.HasExited)
                {
                    bo.CurrentState = boTaskListEntry.CurrentStateEnum.InProcess;
                    stillRunning = true;
                }

                p.Close();
                p.Dispose();
            };
            // A process that would not end is still in process.
            if (stillRunning)
                return;

            if (!bo.Enabled)
            {
                bo.CurrentState = boTaskListEntry.CurrentStateEnum.Stopped;
            }
            else
            {
                if (IsScheduled(bo))
                    bo.CurrentState = boTaskListEntry.CurrentStateEnum.Scheduled;
                else
                    bo.CurrentState = boTaskListEntry.CurrentStateEnum.NonScheduled;
            }
        }

        /// <summary>
        /// Daily and Hourly always count as scheduled. Weekly and Monthly count only if the entry
        /// has never run or Retry is set; "never run" means LastRunDateTime prints the same as
        /// DateTime.MinValue. Any other type counts as not scheduled. For example, a Weekly entry
        /// that has run once with Retry false gives false.
        /// </summary>
        internal bool IsScheduled(boTaskListEntry bo)
        {
            boTaskListSchedule ts = bo.GetScheduleObject();
            switch (ts.ScheduleType)
            {
                case boTaskListSchedule.ScheduleTypeEnum.Daily:
                case boTaskListSchedule.ScheduleTypeEnum.Hourly:
                    return true;

                case boTaskListSchedule.ScheduleTypeEnum.Weekly:
                case boTaskListSchedule.ScheduleTypeEnum.Monthly:
                    if (bo.LastRunDateTime.ToString() == DateTime.MinValue.ToString())
                        return true;

                    if (bo.Retry)
                        return true;

                    return false;

                default:
                    return false;
            }
        }

        internal bool IsRunning(boTaskListEntry bo)
        {
            Process p;
            return IsRunning(bo, out p);
        }

        /// <summary>
        /// A process counts as this task's only if its id matches the stored id and its StartTime
        /// prints the same as the stored start time, because ids can be reused. A stored id of zero
        /// or less, a failed enumeration or no matching id all return false with a null Process.
        /// </summary>
        internal bool IsRunning(boTaskListEntry bo, out Process Process)
        {
            boTaskListState state = bo.GetStateObject();
            if (state.ProcessId <= 0)
            {
                Process = null;
                return false;
            }

            Process = null;
            try
            {
                Process[] all = System.Diagnostics.Process.GetProcesses();
                for (int i = 0; i < all.Length; i++)
                {
                    Process p = all[i];
                    if (p.Id == state.ProcessId)
                    {
                        Process = p;
                        break;
                    }
                }
            }
            catch
            {
                Process = null;
            }

            if (Process == null)
            {
                return false;
            }

            // If reading StartTime throws, the time check is skipped and the id match alone
            // reports the process as running.
            try
            {
                if (Process.StartTime.ToString() != state.ProcessStartDateTime.ToString())

                    return false;
            }
            catch
            {
            }

            return true;
        }
    }
}
