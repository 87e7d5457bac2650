/*
 * Runs pin pad capture as a threaded task. DoWork reads the task parameters, calls Scan, requests
 * synchronization and logs success, then returns null. Scan retries PinPadConfig up to five times,
 * and OKToScan allows an attempt only when no POS.EXE process is found and at least two minutes
 * have passed since the last reboot. Cancel aborts the thread that DoWork recorded.
 */
using System;
using System.Diagnostics;
using Org.Mentalis.Utilities;
using System.Threading;
using System.IO.Compression;
using DalteVik.Helper;

namespace DalteVik.Task
{
    public class TaskCapturePinPadInfo : BaseTaskThread
    {
        public const string TaskName = "CapturePinPadInfo";

        /// <summary>
        /// Holds the thread running DoWork so that Cancel, called from another thread, can abort
        /// it; volatile so that thread sees the latest value.
        /// </summary>
        private volatile Thread workerThread = null;

        private bool _IsRunning = false;

        public TaskCapturePinPadInfo(DalteVik.BusinessObject.boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            return "Client";
        }

        public override bool IsRunning()
        {
            return (_IsRunning);
        }

        public override void Cancel()
        {
            if (workerThread != null)
            {
                workerThread.Abort();
            }
        }

        public override TaskListMessage DoWork()
        {
            workerThread = Thread.CurrentThread;

            _IsRunning = true;

            string taskId = string.Empty;
            try
            {
                bool bSuccess = false;
                DalteVik.BusinessObject.boParamCapturePinPadInfo param = new BusinessObject.boParamCapturePinPadInfo();
                param.FromString(boTaskListEntry.ParameterObjectString);
                taskId = param.TaskId;
                string action = boTaskListEntry.CustomAction;

                // perform the task here...
                bSuccess = Scan(param);
                
                // Synchronization is requested whether or not the scan succeeded.
                TaskServiceController.SynchronizeNow();

                if (bSuccess) DalteVik.Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, PinPad information captured", TaskName, param.TaskId, boTaskListEntry.CustomAction), EagleLog.LogEntryType.Debug);
            }
            catch (Exception e)
            {
                DalteVik.Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", TaskName, taskId, boTaskListEntry.CustomAction, e.ToString()));
            }

            _IsRunning = false;
            workerThread = null;

            return null;
        }

        private bool OKToScan()
        {
            bool bOK = false;

            if (!IsPOSRunning())
            {
                bOK = true;
            }

            // Even with POS closed, no scan starts within two minutes of the last reboot.
            if ((DateTime.Now - DalteVik.Helper.OperatingSystemHelper.LastRebootDateTime).TotalMinutes < 2)
                bOK = false;

            return (bOK);
        }

        private bool IsPOSRunning()
        {
            bool bPosRunning = false;

            Process[] processes = Process.GetProcesses();
            foreach (Process proc in processes)
            {
                try
                {
                    // MainModule can throw for processes this one cannot inspect; the empty catch
                    // skips those, so only readable processes are checked, and the name comparison
                    // ignores case.
                    if (string.Compare(proc.MainModule.ModuleName.ToUpper(), "POS.EXE", true) == 0)
                    {
                        DalteVik.Helper.EagleLog.Write(string.Format("Task: {0} : POS Running, cannot scan.", TaskName));
                        bPosRunning = true;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            return bPosRunning;
        }

        private bool Scan(DalteVik.BusinessObject.boParamCapturePinPadInfo param)
        {
            bool scanSuccess = false;
            // An attempt is counted whether or not OKToScan allowed a scan. Every failed attempt,
            // the fifth included, is followed by a two-minute sleep, so five failures hold the
            // thread for about ten minutes plus the scan time.
            int maxtries = 5;

            while (!scanSuccess & maxtries > 0)
            {
                if (OKToScan())
                {
                    PinPadConfig pinpadconfig = new PinPadConfig(TaskName, param.TaskId, boTaskListEntry.CustomAction);
                    scanSuccess = pinpadconfig.GetPinPadConfig();
                }

                maxtries = maxtries - 1;

                if (!scanSuccess)
                {
                    // wait 2 minutes
                    System.Threading.Thread.Sleep(2 * 60 * 1000);
                }
            }

            return (scanSuccess);
        }
    }
}
