using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace DalteVik.TaskService
{
	/// <summary>
	/// Summary description for eConnectTaskService.
	/// </summary>
	[RunInstaller(true)]
	public class TaskServiceInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TaskServiceInstaller()
		{
			InitializeComponent();

            ServiceInstaller eConnectTaskServiceInstaller = new ServiceInstaller();
            ServiceProcessInstaller eConnectProcessInstaller = new ServiceProcessInstaller();

            eConnectTaskServiceInstaller.ServiceName = "DalteVik.TaskService";
            eConnectTaskServiceInstaller.DisplayName = "Brironix eConnect Task Service";
            eConnectTaskServiceInstaller.Description = "Manages the execution of eConnect tasks. If this service is disabled, this computer will not be able to run eConnect tasks.";
            eConnectTaskServiceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.Add(eConnectTaskServiceInstaller);

            eConnectProcessInstaller.Account = ServiceAccount.LocalSystem;
            eConnectProcessInstaller.Username = null;
            eConnectProcessInstaller.Password = null;
            Installers.Add(eConnectProcessInstaller);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) ) components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
