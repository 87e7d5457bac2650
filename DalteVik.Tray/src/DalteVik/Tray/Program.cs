using System;
using System.Threading;
using System.Windows.Forms;

using DalteVik.Helper;

namespace DalteVik.Tray
{
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{

			if (args.Length > 0)
			{
				if (args[0].Trim().ToLower() == "/x")
				{
					return;
				}
			}


			//
			// From here on out, app expects to run forever (until user exit).
			//

			// prep the singleton test
			bool createdNew = false;
			Mutex onlyInstanceMutex = null;
			try
			{
				onlyInstanceMutex = new Mutex(true, @"Local\Beak-Tray", out createdNew);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			// tray app instance can't already be running.
			if (createdNew)
			{
				// Name the main thread.
				Thread.CurrentThread.Name = "TrayMain";

				// At this point we want to log the startup.
				EagleLog.Write("Startup", EagleLog.LogEntryType.Information);

				// Configure the signal listening events
				SignalHelper.ListenForShutdown();
				SignalHelper.ListenForEagleInstallStart();
				SignalHelper.ListenForEagleInstallEnd();

				SignalHelper.SignalTrayStart();

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new FormClientTray());
			}

			// Release anything we grabbed
			if (onlyInstanceMutex != null)
			{
				onlyInstanceMutex.Close();
			}
		}
	}
}
