/*
 * Base for Windows services that host BackgroundWorker instances. It wires each worker's progress
 * and completion events, logs errors to EagleLog and the Windows event log, and decides after each
 * completion whether to stop the service or restart the worker. Progress code 99 is treated as an
 * error report. It can also run the service inside a debug form, where OnStart runs first and
 * status lines are shown in the form, and any unhandled exception in the app domain is written to
 * the event log together with its inner exceptions.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using DalteVik.Task;
using DalteVik.Helper;

namespace DalteVik.Worker
{
    public abstract class WorkerServiceBase : ServiceBase
    {
        private string _serviceId = null;

        private FormDebugService _formDebugService = null;

        public WorkerServiceBase()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        public string ServiceId
        {
            get { return _serviceId; }
            set { _serviceId = value; }
        }

        public abstract void RestartInDebugger();

        /// <summary>
        /// The form is set before OnStart so that status reports from workers started there reach
        /// it; Application.Run then blocks until the form closes.
        /// </summary>
        public void RunInDebugger(FormDebugService FormDebugService)
        {
            _formDebugService = FormDebugService;
            OnStart(null);
            Application.Run(FormDebugService);
        }

        public void RunBackgroundWorker(BackgroundWorker WorkerBackgroundWorkerBase)
        {
            WorkerBackgroundWorkerBase.ProgressChanged += new ProgressChangedEventHandler(WorkerBackgroundWorkerBase_ProgressChanged);

            WorkerBackgroundWorkerBase.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerBackgroundWorkerBase_RunWorkerCompleted);
            WorkerBackgroundWorkerBase.RunWorkerAsync();
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method; call this before handing a worker to RunBackgroundWorker again, or its handlers
        /// will fire twice.
        /// </summary>
        public void RemoveBackgroundWorker(BackgroundWorker WorkerBackgroundWorkerBase)
        {
            WorkerBackgroundWorkerBase.ProgressChanged -= new ProgressChangedEventHandler(WorkerBackgroundWorkerBase_ProgressChanged);

            WorkerBackgroundWorkerBase.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(WorkerBackgroundWorkerBase_RunWorkerCompleted);
        }

        private void WorkerBackgroundWorkerBase_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Code 99 matches UpdateStatusException in the worker classes; UserState is cast to
            // string, so workers must report their status as strings.
            if (e.ProgressPercentage == 99)
            {
                EagleLog.Write("Worker has reported an error: " + (string)e.UserState, EagleLog.LogEntryType.Exception);
                EventLog.WriteEntry(ServiceName, "Worker has reported an error: " + (string)e.UserState, EventLogEntryType.FailureAudit);
            }

            UpdateStatus((string)e.UserState);
        }

        private void UpdateStatus(string Status)
        {
            if (_formDebugService != null)
            {
                _formDebugService.UpdateStatusMethod(Status);
            }
        }

        private void WorkerBackgroundWorkerBase_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWorkerCompletion((BackgroundWorker)sender, e);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogException((Exception)e.ExceptionObject, string.Empty);
        }

        private void LogException(Exception ex, string WorkerName)
        {
            string strStatus = "Computer Id = " + _serviceId;

            if (!string.IsNullOrEmpty(WorkerName))
            {
                strStatus += "\r\nWorker = " + WorkerName;
            }

            EventLog.WriteEntry(ServiceName, strStatus + "\r\nException: " + ex.Message + "\r\n" + ex.StackTrace, EventLogEntryType.Error);
            // At most ten inner exceptions are written: on the eleventh, the counter reaches 11
            // and the method returns before writing it.
            int ex_levels = 0;
            while (ex.InnerException != null)
            {
                ex_levels++;
                if (ex_levels > 10) return;
                ex = ex.InnerException;
                EventLog.WriteEntry(ServiceName, strStatus + "\r\nInner Exception " + ex_levels + ": " + ex.Message + "\r\n" + ex.StackTrace, EventLogEntryType.Error);
            }
        }

        public void LogWorkerCompletion(BackgroundWorker Worker, RunWorkerCompletedEventArgs e)
        {
            string strStatus = "Computer Id = " + _serviceId;

            string strWorkerName = Worker.GetType().Name;

            // A faulted or cancelled worker stops the service unless a debugger is attached, so
            // the worker is not restarted here.
            if (e.Error != null)
            {
                //Do our base system level logging
                LogException(e.Error, strWorkerName);

                if (!Debugger.IsAttached) { Stop(); }
            }

            if (e.Cancelled)
            {
                strStatus += "\r\n" + strWorkerName + " was cancelled.";

                if (!Debugger.IsAttached) { Stop(); }
            }
            // A worker that failed has no result, and the service stops rather than restart it.
            else if (e.Error == null)
            {
                // A normal completion, including one whose Result holds a caught exception, is
                // logged as a warning, and the same worker is restarted after ten seconds. That
                // wait blocks the thread that raised RunWorkerCompleted.
                strStatus += "\r\n" + strWorkerName + " stopped working.";

                if (e.Result is Exception)
                {
                    strStatus += string.Format("\r\nException: {0}\r\nStack Trace: {1}", ((Exception)e.Result).Message, ((Exception)e.Result).StackTrace);
                }
                else if (e.Result != null)
                {
                    strStatus += string.Format("\r\nResult: {0}", e.Result.ToString());
                }

                //Always write completes
                EventLog.WriteEntry(ServiceName, strStatus, EventLogEntryType.Warning);

                if (Worker != null)
                {
                    System.Threading.Thread.Sleep(10000);

                    strStatus = "Computer Id = " + _serviceId;

                    strStatus += "\r\n" + strWorkerName + " is being restarted.";

                    Worker.RunWorkerAsync();
                }
            }
            UpdateStatus(strStatus);
        }
    }
}
