/*
 * Starts the task service in one of two ways. When a debugger is attached, it runs inside the
 * FormDebugService window and can be restarted through a SignalHelper signal. Otherwise it runs as
 * a Windows service through ServiceBase.Run. On the service path, both an exception escaping
 * ServiceBase.Run and an unhandled exception on any thread of the domain are logged and end in
 * ServiceStatus.RestartTaskService. The debug path has no such restart.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using DalteVik.Helper;
using DalteVik.Worker;

namespace DalteVik.TaskService
{
	static class Program
	{
		/// <summary>
		/// Assigned only on the debugger path; SignalHelper_DebugServiceRestart reads it to restart
		/// that same instance.
		/// </summary>
		static TaskService _debugService;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			Thread.CurrentThread.Name = "TaskServiceMain";

			EagleLog.Write("Startup system_id=" + PathHelper.GetComputerGuid(), EagleLog.LogEntryType.Information);
			
			if (System.Diagnostics.Debugger.IsAttached)
			{
				// Listening starts and the handler is subscribed before the service object exists,
				// so a restart signal is only meaningful once _debugService has been set.
				SignalHelper.ListenForDebugServiceRestart();
				SignalHelper.DebugServiceRestart +=new EventHandler(SignalHelper_DebugServiceRestart);

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				// CatchException sends exceptions from the form's thread to
				// Application_ThreadException, which only writes them to the console, so the debug
				// session keeps running.
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
				Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

				_debugService = new TaskService(true);
				FormDebugService formDebugService = new FormDebugService(_debugService);
				_debugService.RunInDebugger(formDebugService);
			}
			else
			{
				try
				{
					AppDomain.CurrentDomain.UnhandledException +=new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

					EagleLog.Write("Service Starting", EagleLog.LogEntryType.Information);
					TaskService srv = new TaskService(false);
					// ServiceBase.Run blocks until the service stops, so "Service Stopping" is
					// logged only after a normal stop.
					ServiceBase.Run(srv);
					EagleLog.Write("Service Stopping", EagleLog.LogEntryType.Information);
				}
				catch(Exception ex)
				{
					// The inner try keeps a failing log write from skipping the restart request
					// below.
					try
					{
						EagleLog.Write("Exception: " + ex.ToString(),EagleLog.LogEntryType.Exception);
					}
					catch {}
					EagleLog.Write("Service Restarting", EagleLog.LogEntryType.Information);
					ServiceStatus.RestartTaskService();
				}
				
			}
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			System.Console.WriteLine(e.Exception.ToString());
		}
		
		static void SignalHelper_DebugServiceRestart(object sender, EventArgs e)
		{
			_debugService.RestartInDebugger();
		}

		/// <summary>
		/// Registered only on the service path. It logs the exception and asks for a service
		/// restart; the log write is guarded so a logging failure cannot prevent the restart call.
		/// </summary>
		static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
		{
			try
			{
				EagleLog.Write("CurrentDomain_UnhandledException: " + e.ExceptionObject.ToString(),EagleLog.LogEntryType.Exception);
			}
			catch {}
			
			EagleLog.Write("Restarting service...", EagleLog.LogEntryType.Information);
			ServiceStatus.RestartTaskService();
		}
	}
}
