/*
 * Posts one fixed task message to the shared TaskListQueue over and over, at a set interval, on a
 * background thread until it is cancelled. The message is built once in the constructor from the
 * entry's business object with the text "Start", and the same instance is enqueued on every pass.
 * Each progress report carries a timestamped, tab-separated line, and code 99 marks an exception,
 * which WorkerServiceBase logs as an error.
 */
using System;
using System.ComponentModel;
using DalteVik.Task;
using System.Threading;

namespace DalteVik.Worker
{
    public class WorkerLoopTask : BackgroundWorker
    {
        private TaskListMessage _tlm;

        private int _intervalMilliseconds;

        public WorkerLoopTask(int IntervalMilliseconds, TaskListEntry TaskListEntry)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            _intervalMilliseconds = IntervalMilliseconds;
            _tlm = new TaskListMessage(TaskListEntry.GetBO(), "Start");
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                UpdateStatus("Loop Started");
                while (true)
                {
                    // Cancellation is checked only at the top of each pass, so a cancel request
                    // can wait up to one full interval of sleep before it is seen.
                    if (CancellationPending)
                    {
                        UpdateStatus("Cancellation Detected");
                        e.Cancel = true;
                        return;
                    }
                    TaskListQueue.Enqueue(_tlm);
                    UpdateStatus("Sent: " + _tlm.ToString());
                    Thread.Sleep(_intervalMilliseconds);
                }
            }
            catch (Exception ex)
            {
                UpdateStatusException(ex);
                e.Result = ex;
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
