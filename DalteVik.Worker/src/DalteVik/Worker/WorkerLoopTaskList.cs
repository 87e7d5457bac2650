/*
 * Runs the main task-processing loop on a background thread. After a one-time file sync and
 * take-over run, each pass enforces the service-enabled state, starts or stops the CSOA socket
 * worker according to configuration, drains TaskListQueue into a fresh TaskList and processes it,
 * and then sleeps for the interval. Messages enqueued by WorkerLoopTask and WorkerOnceTask are
 * consumed here. On cancellation the CSOA worker is shut down; any other exception ends the work
 * with the exception as Result, while a ComputerIdException ends it quietly with a throttled
 * warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using DalteVik.BusinessObject;
using DalteVik.Task;
using DalteVik.Helper;
using System.ServiceProcess;

using System.Net;
using System.Net.Sockets;

namespace DalteVik.Worker
{
    public class WorkerLoopTaskList : BackgroundWorker
    {
        /// <summary>
        /// This starts at MinValue, so the first ComputerIdException always counts as more than
        /// five minutes old and is logged.
        /// </summary>
        private DateTime lastComputerIdExceptionTime = DateTime.MinValue;

        private int _intervalMilliseconds;

        private string _listId;

        private EagleConfiguration ec;

        private string value;

        private string localIp;

        private IPEndPoint localEndPoint;

        private string csoaKey;
        
        public WorkerLoopTaskList(int IntervalMilliseconds)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            _intervalMilliseconds = IntervalMilliseconds;
            _listId = PathHelper.GetClientId();
            ec = new EagleConfiguration();
            value = string.Empty;
            localIp = string.Empty;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                UpdateStatus("Task List Loop - Started");
                WindowsSleepBehaviorHelper.Instance.Start();
                WindowsSleepBehaviorHelper.Instance.ECOpState = ECOpState.WaitingForWork;

                //Let's have an initial sync of all our files
                TaskServiceController.SynchronizeNow();

                TaskList tl = new TaskList(PathHelper.GetClientId());

                TaskList.RunTakeOverTasks();

                while (true)
                {
                    string clientId = PathHelper.GetClientId();
                    // On cancellation, the CSOA socket worker for the current endpoint is marked
                    // disconnected and cancelled before returning, so it does not keep running
                    // after this loop ends.
                    if (CancellationPending)
                    {
                        WindowsSleepBehaviorHelper.Instance.ECOpState = ECOpState.Stopping;
                        UpdateStatus("Task List Loop - Cancellation Detected");
                        e.Cancel = true;

                        // CSOA client cleanup.
                        WorkerEsoaSocket workerEsoaSocketInstance = WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint);
                        workerEsoaSocketInstance.connected = false;

                        // Close the EsoaClient thread.
                        EagleLog.Write("WorkerLoopTaskList: cancellation requested, calling cancelAsync on port "
                            + localEndPoint.Port, EagleLog.LogEntryType.Debug);
                        workerEsoaSocketInstance.CancelAsync();
                        return;
                    }

                    try
                    {
                        var mbo = new boMothership();
                        mbo.Load("client", "manager");
                        ServiceStatus.EnforceServiceEnabled();
                    }
                    catch (Exception ex)
                    {
                        // A failure in the mothership load or the service check is logged and the
                        // pass goes on; only when cancellation is already pending does it end the
                        // work as cancelled.
                        if (CancellationPending)
                        {
                            UpdateStatus("Task List Loop - Cancellation Detected");
                            e.Cancel = true;
                            return;
                        }
                        else
                        {
                            EagleLog.Write("ServiceStatus.EnforceServiceEnabled raised an exception: " + ex.Message);
                        }
                    }

                    // Finally, if we are enabled, run our CSOA client.
                    this.value = ec.Get3appsValue("CSOA", "ClientPort", string.Empty);
                    // Port and endpoint are read again on every pass, so configuration changes
                    // take effect without a restart. If the port text does not parse, TryParse
                    // stores 0 in the shared CSOA_CLIENT_PORT.
                    if (!string.IsNullOrEmpty(this.value))
                        int.TryParse(this.value, out EagleConfiguration.CSOA_CLIENT_PORT);
                    csoaKey = EagleConfiguration.CSOA_LICENSE;
                    localIp = ec.Get3appsValue("CSOA", "ClientIP", string.Empty);
                    // An empty ClientIP means loopback; a non-empty value that is not a valid
                    // address makes IPAddress.Parse throw, which ends the loop through the general
                    // catch.
                    localEndPoint = new IPEndPoint((string.IsNullOrEmpty(localIp) ? IPAddress.Loopback : IPAddress.Parse(localIp)), ec.GetCSOAHostPort());
                    // The socket worker runs only when both a client port and a license key are
                    // set. The connected flag keeps repeated passes from starting it again, and
                    // RunWorkerAsync is skipped while the worker is still busy.
                    if (!string.IsNullOrEmpty(this.value) && !string.IsNullOrEmpty(csoaKey))
                    {
                        if (!WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint).connected)
                        {
                            if (!WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint).IsBusy)
                            {
                                WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint).RunWorkerAsync();
                            }
                            WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint).connected = true;
                        }
                    }
                    else
                    {
                        // When configuration no longer allows CSOA, a worker marked connected is
                        // flagged off, its waiting thread is released through allDone, and it is
                        // cancelled; a worker already flagged off is left alone.
                        if (WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint).connected)
                        {
                            WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint).connected = false;
                            // Tell the main thread to stop waiting for something to happen
                            // with the connection and start connecting to the server.
                            WorkerEsoaSocket.allDone.Set();
                            // Close the EsoaClient thread.
                            WorkerEsoaSocket.GetWorkerESOASocket(localEndPoint).CancelAsync();
                            EagleLog.Write("WorkerLoopTaskList: Closing CSOA Connection, calling cancelAsync on port "
                                + localEndPoint.Port, EagleLog.LogEntryType.Debug);
                        }
                    }

                    TaskList tl2 = new TaskList(PathHelper.GetClientId());
                    TaskList.RunTakeOverTasks(true, true);

                    TaskListMessage tlm;
                    // A null from Dequeue ends the drain, so every message queued before this
                    // point is fed to this pass's list before ProcessList runs.
                    while ((tlm = TaskListQueue.Dequeue()) != null)
                    {
                        tl2.ProcessInput(tlm);
                    }
                    tl2.ProcessList();
                    tl2 = null;

                    Thread.Sleep(_intervalMilliseconds);
                }
            }
            catch (ComputerIdException)
            {
                // Worked example: the first exception finds the field at MinValue, so it logs the
                // warning and stores the time. A repeat two minutes later on this same worker
                // instance logs nothing, and one six minutes later logs again. The work ends with
                // no Result and no cancel, so it completes as a plain stop.
                if ((DateTime.Now - lastComputerIdExceptionTime).TotalMinutes > 5)
                {
                    // Want to put a complete full stop in cases where we cannot obtain the ComputerId. 
                    // ComputerId determines whether the current machine is in the proper mode to send back certain tasks.
                    EagleLog.Write("Bad Computer ID, All tasks bypassed! Please open console.",
                    EagleLog.LogEntryType.Warning);
                    lastComputerIdExceptionTime = DateTime.Now;
                }
                if (lastComputerIdExceptionTime == DateTime.MinValue)
                {
                    lastComputerIdExceptionTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex.ToString());
                UpdateStatusException(ex);
                // Have to stop this thread to allow it to be restarted.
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
