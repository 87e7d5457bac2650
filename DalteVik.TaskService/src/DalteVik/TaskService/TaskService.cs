using System;
using System.IO;
using System.Net;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using DalteVik.Worker;
using DalteVik.SharedCSOA;

namespace DalteVik.TaskService
{
	/// <summary>
	/// Service for managing and launching eConnect tasks.  This is the main service for eConnect.
	/// </summary>
	public class TaskService : WorkerServiceBase
	{
		private WorkerLoopSocket _workerLoopSocket = null;
		private WorkerLoopTaskList _workerLoopTaskList = null;
		private BackgroundWorker _bwStartup = null;
		private BackgroundWorker _bwTray = null;
		

		private bool _debuggerAttached;
		private System.Threading.Timer memoryLoggingTimer = null;
		static int minutesElapsed = -59;
		
		public TaskService(bool DebuggerAttached)
		{
			_debuggerAttached = DebuggerAttached;

			AutoLog = false;
			ServiceName = "DalteVik.TaskService";

            try
            {
                ServiceId = "task-" + PathHelper.GetComputerGuid();
            }
            catch (ComputerIdException)
            {
                EagleLog.Write("Bad Computer ID, All tasks bypassed! Please open console.", EagleLog.LogEntryType.Warning);
            }
			CanStop = true;
		}

		public override void RestartInDebugger()
		{
			InternalStop();
			InternalStart();
		}

		protected override void OnStart(string[] args)
		{
			_bwStartup = new BackgroundWorker();
			_bwStartup.DoWork += new DoWorkEventHandler(_bwStartup_DoWork);
			_bwStartup.RunWorkerAsync();
		}

		void _bwStartup_DoWork(object sender, DoWorkEventArgs e)
		{
			Thread.CurrentThread.Name = "TaskService.Startup";
			InternalStart();
		}
		
		private void CleanupEConnect3Directories()
		{
			String eConnectBasePath = PathHelper.GetProductBasePath();

			String eConnect3_Directory = Path.Combine(eConnectBasePath,  "manager");
			Directory.Delete(eConnect3_Directory, true);

			eConnect3_Directory = Path.Combine(eConnectBasePath, "client", "manager");
			Directory.Delete(eConnect3_Directory, true);

		}

		private void InternalStart()
		{
			try
			{
				//Delete, recreate the temp directory
				try
				{
					if (Directory.Exists(PathHelper.GetProductTempPath()))
						Directory.Delete(PathHelper.GetProductTempPath(),true);
					Directory.CreateDirectory(PathHelper.GetProductTempPath());

					UpgradeEconnect3TaskList();

					//clean up some eConnect3 directories no longer needed
					 CleanupEConnect3Directories();

				}
				catch {}

				// The account gets a new random password at every start, so no two machines share one.
				byte[] password = new byte[24];
				using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
					random.GetBytes(password);
				UserAccountHelper.AddLocalUser("BeakService", Convert.ToBase64String(password), "Beak account for accessing shared network resources from a service.");
				
				UserAccountHelper.RemoveLocalUserFromAdministratorsGroup("BeakService"); 
				UserAccountHelper.LockDownLocalUser("BeakService");

				#region recognize CSOA license

				EagleConfiguration config = new EagleConfiguration();
				// impersonation cannot propagate to other account, so we read license under system account and save it in local machine
				String license = config.Get3appsValue("CSOA", "LicenseKey", string.Empty);
				CSOALicenseDecrypter.P_CSOALicenseDecryptor(license);

				#endregion


				IPEndPoint endpoint = new IPEndPoint(IPAddress.Loopback, config.GetBeakPort());

				_workerLoopSocket = new WorkerLoopSocket(endpoint);
				RunBackgroundWorker(_workerLoopSocket);

				//startup this worker after the user tasks have completed since we don't want to start any service scheduled tasks first
				_workerLoopTaskList = new WorkerLoopTaskList(5000);
				RunBackgroundWorker(_workerLoopTaskList);

				//do not need to wait for the service to be started if it does indeed respond
				//the user should beware that there may be error messages during the startup process
				_bwTray = new BackgroundWorker();
				_bwTray.DoWork += new DoWorkEventHandler(_bwTray_DoWork);
				_bwTray.RunWorkerAsync();

				SignalHelper.ListenForTrayStart();
				SignalHelper.TrayStarted += new EventHandler(SignalHelper_TrayStarted);

				memoryLoggingTimer = new System.Threading.Timer(new TimerCallback(LogMemory), null, 1000, 3600000); // 3600000 ms = 1 hour
			}
			catch (Exception ex)
			{
				EagleLog.Write(ex.ToString());
			}
		}
		
		void SignalHelper_TrayStarted(object sender, EventArgs e)
		{
			try
			{
				ProcessKiller pKiller = new ProcessKiller();
				List<ProcessKillResult> pkRes = pKiller.CloseEagleApps(true);
				if(pkRes.Count == 0)
					EagleLog.Write("%%% No Eagle tasks to terminate %%%", EagleLog.LogEntryType.Information);
				foreach (ProcessKillResult pk in pkRes)
				{
					EagleLog.Write("%%% Terminate Eagle " + pk.type + " " +pk.name+ " - " + (pk.isKilled? "Successed":"Failed") + " %%%", EagleLog.LogEntryType.Information);
				}
				pKiller = null;
			}
			catch {}
		}

        static void LogMemory(object state)// timer callback
        {
            minutesElapsed += 60; // it's impossible to skip a log since timer doesn't send more than one callback at the same time

            if (new EagleConfiguration().Get3appsValue("eConnect", "MemoryLogging", bool.FalseString) == bool.TrueString)
            {
                Process process = Process.GetCurrentProcess();
                Int64 workingSetInKB = process.WorkingSet64 / 1024;
                Int64 privateMemorySizeInKB = process.PrivateMemorySize64 / 1024;
                Int64 virtualMemorySizeInKB = process.VirtualMemorySize64 / 1024;
                EagleLog.Write(string.Format("Memory log for Brironix eConnect Task Service: Working={0}KB, Private={1}KB, Virtual={2}KB, Run Time = {3} minutes", workingSetInKB.ToString(), privateMemorySizeInKB.ToString(),
                    virtualMemorySizeInKB.ToString(), minutesElapsed.ToString()), EagleLog.LogEntryType.Information);
            }
        }

		void _bwTray_DoWork(object sender, DoWorkEventArgs e)
		{
			Thread.CurrentThread.Name = "TaskService.Tray";

			String exe = Path.Combine(PathHelper.GetExecutablePath(),"eConnectTray.exe");
			if(!File.Exists(exe))
			{
				EagleLog.Write("File not found: " + exe);
				return;
			}

			UserProcessLauncher.Launch(exe);
		}

		
		

		///
		///we change the names of tasks, so the upgrade file needs handling
		///needed to avoid errors in upgrading
		private void UpgradeEconnect3TaskList()
		{
			try
			{
				//get the client list
				boTaskList oTL = new boTaskList();
				String ID = PathHelper.GetClientId();
				
				oTL.Load("client", ID);
				foreach (boTaskListEntry t in oTL.GetAll())
				{
					if (t.TaskType == boTaskListEntry.TaskTypeEnum.Disabled)
					{
						if (t.TaskName == "Reboot This Station")
						{
							t.TaskName = "Reboot";
						}
						if (t.TaskName == "Get Offline Data - Incremental Update")
						{
							t.TaskName = "Offline Incremental";
						}
						if (t.TaskName == "Get Offline Data - Full Refresh")
						{
							t.TaskName = "Offline Full Refresh";
						}
					}
				}
				 oTL.Save("client", ID);
			}
			catch
			{
			}
		}

		/// <summary>
		/// This method is called when the OS needs to stop the service
		/// </summary>
		protected override void OnStop()
		{
			InternalStop();
		}

		internal void InternalStop()
		{
			try
			{
				//first give clients the chance to gracefully shutdown
				SignalHelper.SignalShutdown();
				ServiceStatus.StopAll();

				//next stop the scheduler
				this._workerLoopTaskList.CancelAsync();

				//wait for the scheduler to complete the cancel request... just in case it is running a task that takes awhile to complete
				//this will block for a maximum of ~10 seconds cumulative
				Stopwatch sw = new Stopwatch();
				sw.Start();
				if (System.Diagnostics.Debugger.IsAttached == false)
					this.RequestAdditionalTime(10000);
				while (this._workerLoopTaskList.IsBusy)
				{
					//10 seconds - 500 ms as our max wait to leave extra time for other services to complete
					if (sw.ElapsedMilliseconds > 9500)
						break;

					//there are background tasks still running, give them half a second each to stop
					Thread.Sleep(500);
				}

				RemoveBackgroundWorker(_workerLoopTaskList);
		
				if (memoryLoggingTimer != null)
				{
					memoryLoggingTimer.Dispose();
					memoryLoggingTimer = null;
				}
			}
			catch(Exception ex)
			{
				EagleLog.Write(ex.ToString());
			}
		}
	}
}
