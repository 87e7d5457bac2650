/*
 * A hidden, borderless form that exists only to host a notification-area icon and its context
 * menu. A 15-second timer and every menu popup call UpdateIconStatus, which reads the current
 * action through CurrentActionHelper and updates the status item, the icon and a balloon tip. An
 * hourly timer logs when the task service is stopped. A left click or the console menu item starts
 * the console executable. Closing is refused unless it comes from the exit item or from a non-user
 * reason, and it then stops both timers and turns later refreshes into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.ServiceProcess;
using DalteVik.Helper;

namespace DalteVik.Tray
{
	public partial class FormClientTray : Form
	{
		delegate void RefreshServiceStatus();
		/// <summary>
		/// The placeholder gets the product version, both at construction and after each status
		/// update that runs to the end.
		/// </summary>
		const string eConnectVersionFormat = "Launch eConsole {0}";

		private ContextMenu cm;
		private MenuItem miConsole;
		private MenuItem miExit;
		private MenuItem miStatus;
		private NotifyIcon notifyIcon1;
		private string _myName;
		private bool _userClose = false;
		/// <summary>
		/// Set once a close is accepted, so that a timer tick queued after that point does nothing.
		/// </summary>
		private bool _closing = false;
		private Timer timer;
		private Timer ServiceCheckTimer;
		/// <summary>
		/// Starting at MinValue means the first write time seen for an existing action file always
		/// counts as new.
		/// </summary>
		private DateTime lastActionTime = DateTime.MinValue;
		private RefreshServiceStatus refreshServiceStatusDelegate;

		public FormClientTray()
		{
			InitializeComponent();
			this.Visible = false;

			//GetComputerGuid
			_myName = $"tray-{PathHelper.GetComputerGuid()}";

			cm = new ContextMenu();
			miStatus = new MenuItem("Current Action : Initializing");
			cm.MenuItems.Add(miStatus);
			cm.MenuItems.Add("-");

			string menuString = string.Format(eConnectVersionFormat, PathHelper.GetEConnectProductVersion());
			miConsole = new MenuItem(menuString);
			miConsole.Click += new EventHandler(miConsole_Click);
			miConsole.DefaultItem = true; // default item will be executed on left-click
			miConsole.Visible = true;
			cm.MenuItems.Add(miConsole);
			cm.MenuItems.Add("-");

			miExit = new MenuItem("Close Tray Icon");
			miExit.Click += new EventHandler(miExit_Click);
			cm.MenuItems.Add(miExit);

			cm.Popup += new EventHandler(cm_Popup);
			this.notifyIcon1.MouseClick += new MouseEventHandler(ni_MouseClick); // for in-process launch
			this.notifyIcon1.ContextMenu = cm;
			refreshServiceStatusDelegate = new RefreshServiceStatus(RefreshServiceStatusMethod);

			timer = new Timer();
			// 15000 ms, so the status is polled every 15 seconds.
			timer.Interval = 15000;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();

			// something for the ServiceCheckTimer
			ServiceCheckTimer = new Timer();
			// 3600000 ms, which is one hour between service checks.
			ServiceCheckTimer.Interval = 3600000;
			ServiceCheckTimer.Tick += new EventHandler(ServiceCheckTimer_Tick);
			ServiceCheckTimer.Start();

			this.FormClosing += FormClientTray_FormClosing;
		}

		private void FormClientTray_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only a close of the window itself is refused: Windows shutting down or the
			// application exiting ends the tray.
			if (_userClose || e.CloseReason != CloseReason.UserClosing)
			{
				timer.Stop();
				ServiceCheckTimer.Stop();
				_closing = true;
			}
			else
				e.Cancel = true;
		}

		#region Context Menu handlers
		protected override void SetVisibleCore(bool value)
		{
			base.SetVisibleCore(value);

			// Always hide, form is stuck on 1st show.
			if (value)
			{
				this.Hide();
			}
		}
		private void cm_Popup(object sender, System.EventArgs e)
		{
			// First refresh status for menu display
			UpdateIconStatus();
		}
		private void miExit_Click(object sender, System.EventArgs e)
		{
			_userClose = true;
			this.Close();
		}
		private void miConsole_Click(object sender, System.EventArgs e)
		{
			LaunchConsole();
		}
		#endregion

		#region notify icon handlers
		private void ni_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				LaunchConsole();
			}
		}
		#endregion

		#region timer_Tick
		private void timer_Tick(object sender, EventArgs e)
		{
			RefreshServiceStatusMethod();
		}

		private void RefreshServiceStatusMethod()
		{
			if (_closing)
				return;

			// Timer ticks and menu popups already run on the UI thread, so the direct branch is
			// the usual path; Invoke covers any other caller.
			if (this.InvokeRequired)
			{
				this.Invoke(refreshServiceStatusDelegate, null);
			}
			else
			{
				UpdateIconStatus();
			}
		}

		private void UpdateIconStatus()
		{
			if (CurrentActionHelper.IsExisting())
			{
				DateTime actionChanged = CurrentActionHelper.getLastWriteTime();
				// Only a write time later than the last one seen counts as a new action. For
				// example, a file last written at 10:00:05, seen before at 10:00:00, is read, and
				// 10:00:05 becomes the new mark.
				if (actionChanged > lastActionTime)
				{
					//We have a new action, hooray!
					lastActionTime = actionChanged;

					//Get new action from file
					string currentAction = CurrentActionHelper.getCurrentAction();

					if (string.IsNullOrEmpty(currentAction))
						return;

					// These five routine actions leave the menu, the icon and the balloon
					// untouched; any other text is shown as the current action.
					List<string> normal = new List<string>();
					normal.Add("polling");
					normal.Add("shutdown");
					normal.Add("startup");
					normal.Add("waiting");
					normal.Add("working");

					//Update the menu
					if (!normal.Contains(currentAction))
					{
						miStatus.Text = "Current Action : " + CurrentActionHelper.getCurrentAction();

						//Update the icon
						System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormClientTray));
						notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("econnect-busy.Icon")));

						notifyIcon1.BalloonTipTitle = "Action Changed";
						notifyIcon1.BalloonTipText = "Current Action : " + CurrentActionHelper.getCurrentAction();
						notifyIcon1.ShowBalloonTip(30000);
					}
				}
			}
			else
			{
				// With no action file, this check stops the idle balloon from being shown again on
				// every 15-second tick.
				if (miStatus.Text == "Current Action : Idle ")
				{
					return;
				}

				//Update the icon
				System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormClientTray));
				notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));

				miStatus.Text = "Current Action : Idle ";

				//Change the menu to show idle
				notifyIcon1.BalloonTipTitle = "Action Changed";
				notifyIcon1.BalloonTipText = "Current Action : Idle";
				notifyIcon1.ShowBalloonTip(30000);
			}

			//Update the eConsole menu item based on the latest.  This is useful to see upgrades in action.
			string latestMenuString = string.Format(eConnectVersionFormat, PathHelper.GetEConnectProductVersion());
			miConsole.Text = latestMenuString;
		}
		#endregion

		private void LaunchConsole()
		{
			try
			{
				string execPath = Path.Combine(PathHelper.GetExecutablePath(), "eConnectConsole.exe");
				Process.Start(execPath);
			}
			catch
			{
				// Problem would be no file, or launch error.
			}
		}

		private void ServiceCheckTimer_Tick(object sender, EventArgs e)
		{
			// Every installed service is listed and matched by its exact name; a stopped service
			// is only logged, not started.
			ServiceController[] services = ServiceController.GetServices();
			foreach (ServiceController sc in services)
			{
				if (sc.ServiceName == "DalteVik.TaskService")
				{
					if (sc.Status == ServiceControllerStatus.Stopped)
					{
						EagleLog.Write("%%% eConnect Task Service is not running %%%", EagleLog.LogEntryType.Information);
					}
				}
			}
		}
	}
}
