/*
 * Runs resolved tasks on BackgroundWorkers registered by each entry's InstanceId. Start registers
 * a worker, queues a "started" message and runs the task's DoWork on a worker thread, which queues
 * any message the task returns and removes its registration when done. Stop cancels the worker and
 * calls the task's own Cancel; IsRunning checks for a busy worker first, then asks the task. Every
 * access to the worker dictionary happens under its lock.
 */
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using DalteVik.BusinessObject;
using DalteVik.Helper;

namespace DalteVik.Task
{
	public static class TaskListThread
	{
		private static Dictionary<string, BackgroundWorker> _backgroundWorkers = new Dictionary<string, BackgroundWorker>();

		public static void Start(TaskListEntry tle)
		{
			ITaskThread task = TaskList.ResolveTask(tle.GetBO());
			if (task == null)
			{
				// Nothing is registered or queued for an entry that resolves to no task.
				return;
			}

			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.WorkerReportsProgress = true;
			backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
			backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);

			string InstanceId = tle.GetBO().BusinessObjectDetail.InstanceId;

			lock (_backgroundWorkers)
			{
				if (_backgroundWorkers.ContainsKey(InstanceId))
				{
					// A second start for the same InstanceId replaces the registered worker
					// without cancelling the one already running.
					_backgroundWorkers[InstanceId] = backgroundWorker;
				}
				else
				{
					_backgroundWorkers.Add(InstanceId, backgroundWorker);
				}
			}

			// "started" goes first: a quick task's own message (a delete) must come after it.
			TaskListMessage tlm = new TaskListMessage(tle.GetBO(), "started");
			TaskListQueue.Enqueue(tlm);
			backgroundWorker.RunWorkerAsync(task);
		}

		public static void Stop(TaskListEntry tle)
		{
			string InstanceId = tle.GetBO().BusinessObjectDetail.InstanceId;

			lock (_backgroundWorkers)
			{
				if (_backgroundWorkers.ContainsKey(InstanceId))
				{
					// CancelAsync only sets CancellationPending, so the work is actually halted
					// through task.Cancel below.
					if (!_backgroundWorkers[InstanceId].CancellationPending) _backgroundWorkers[InstanceId].CancelAsync();
					_backgroundWorkers.Remove(InstanceId);
				}
			}

			ITaskThread task = TaskList.ResolveTask(tle.GetBO());
			if (task != null) task.Cancel();
		}

		public static bool IsRunning(boTaskListEntry tle)
		{
			string InstanceId = tle.BusinessObjectDetail.InstanceId;

			lock (_backgroundWorkers)
			{
				if (_backgroundWorkers.ContainsKey(InstanceId))
				{
					// A registered worker that is no longer busy falls through to the task's own
					// IsRunning.
					if (_backgroundWorkers[InstanceId].IsBusy)
					{
						return true;
					}
				}
			}

			ITaskThread task = TaskList.ResolveTask(tle);
			if (task == null) return false;
			return task.IsRunning();
		}


		private static void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			ITaskThread task = (e.Argument as ITaskThread);
			boTaskListEntry bo = task.boTaskListEntry;
			string InstanceId = bo.BusinessObjectDetail.InstanceId;

			try
			{
				// A thread's name can be set only once, so a thread that already has a name throws
				// and keeps its old name.
				try { System.Threading.Thread.CurrentThread.Name = "TaskListThread." + bo.TaskName + "(" + bo.TaskType + ")"; }
				catch (System.InvalidOperationException) { }
				TaskListMessage taskListMessage = task.DoWork();
				if (taskListMessage != null) TaskListQueue.Enqueue(taskListMessage);
			}
			finally
			{
				// The registration is removed even when DoWork throws, so IsRunning stops
				// reporting a busy worker.
				lock (_backgroundWorkers)
				{
					if (_backgroundWorkers.ContainsKey(InstanceId))
					{
						_backgroundWorkers.Remove(InstanceId);
					}
				}
			}
		}

		private static void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}

		private static void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}
	}
}
