/*
 * Posts one task message, built from the given entry with the text "Start", to the shared
 * TaskListQueue once and reports it at 100 percent. A failure is reported with progress code 99
 * rather than rethrown, so the worker still completes normally.
 */
using System;
using System.ComponentModel;
using DalteVik.Task;

namespace DalteVik.Worker
{
    public class WorkerOnceTask : BackgroundWorker
    {
        private TaskListMessage _tlm;

        public WorkerOnceTask(TaskListEntry TaskListEntry)
        {
            WorkerReportsProgress = true;
            _tlm = new TaskListMessage(TaskListEntry.GetBO(), "Start");
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                TaskListQueue.Enqueue(_tlm);
                ReportProgress(100, _tlm.ToString());
            }
            catch (Exception ex)
            {
                // No Result is set here, so a completion handler sees neither an error nor a
                // cancellation.
                UpdateStatusException(ex);
            }
        }

        private void UpdateStatus(string Status)
        {
            ReportProgress(0, string.Format("{0:yyyy-MM-dd HH:mm:ss.ff}\t{1}\t{2}", DateTime.Now, GetType().Name, Status));
        }

        private void UpdateStatusException(Exception ex)
        {
            ReportProgress(99, string.Format("{0:yyyy-MM-dd HH:mm:ss.ff}\t{1}\tException: {2}\r\n{3}", DateTime.Now, GetType().Name, ex.Message, ex.StackTrace));
        }
    }
}
