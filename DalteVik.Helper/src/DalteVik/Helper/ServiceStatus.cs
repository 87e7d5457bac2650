/*
 * Wraps one Windows service, chosen by a BeakService value, together with its display label, its
 * ServiceController and its on/off switch kept in the eConnect section of EagleConfiguration.
 * Instances are built only through GetServiceStatus, which sets the name and description before
 * the controller lookup so that the lookup can match on the name. The static EnforceServiceEnabled
 * and StopAll walk GetServiceStatusList and hand each found controller to ServiceStart or
 * ServiceStop. Those two skip services already in, or heading to, the wanted state and wait up to
 * five seconds. RestartTaskService either signals a debug restart or launches a helper executable.
 */
namespace DalteVik.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceProcess;

    public class ServiceStatus
    {
        private BeakService _service;
        private string _name;
        private string _description;
        /// <summary>
        /// Null when the lookup was skipped or no installed service has the name; every caller of
        /// the controller checks for null first.
        /// </summary>
        private ServiceController _serviceController;

        private ServiceStatus(BeakService Service)
        {
            init_ServiceStatus(Service, false);
        }

        private ServiceStatus(BeakService Service, bool SkipServiceController)
        {
            init_ServiceStatus(Service, SkipServiceController);
        }

        /// <summary>
        /// Order matters: GetServiceController compares against Name, so _name must be set before
        /// it runs. Passing true leaves the controller null, so GetState reports "Not Detected".
        /// </summary>
        private void init_ServiceStatus(BeakService Service, bool SkipServiceController)
        {
            this._service = Service;
            this._name = this.GetServiceName();
            this._description = this.GetServiceDescription();
            if (SkipServiceController)
            {
                this._serviceController = null;
            }
            else
            {
                this._serviceController = this.GetServiceController();
            }
        }

        /// <summary>
        /// A running listener, for example, gives "eListener Service (Running)". Each call goes
        /// through GetState, which refreshes the controller.
        /// </summary>
        public override string ToString()
        {
            return (this.Description + " Service (" + this.GetState() + ")");
        }

        public void Refresh()
        {
        }

        public BeakService Service
        {
            get
            {
                return this._service;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
        }

        public ServiceController ServiceController
        {
            get
            {
                return this._serviceController;
            }
        }

        /// <summary>
        /// Reads the key "ServiceEnabled." plus the description, e.g. "ServiceEnabled.eSocket",
        /// defaulting to "False". An unparsable value leaves result false, since TryParse sets it
        /// to false on failure.
        /// </summary>
        public bool GetEnabled()
        {
            EagleConfiguration configuration = new EagleConfiguration();
            string str = configuration.Get3appsValue("eConnect", "ServiceEnabled." + this.Description, bool.FalseString);
            bool result = false;
            bool.TryParse(str, out result);
            return result;
        }
        /// <summary>
        /// Unlike GetEnabled, this reads the fixed key "eListener" and accepts looser text.
        /// </summary>
        public bool GetListenerStatus()
        {
            EagleConfiguration configuration = new EagleConfiguration();
            bool enabled = false;
            string str = configuration.Get3appsValue("eConnect", "eListener", bool.FalseString);
            // Enabled when the value equals "True" or starts with "t", "y" (either case) or "1".
            // For example, "yes" or "1" enable the listener, while "False", "0" or "" do not.
            if (!(((str != bool.TrueString) && !str.ToLower().StartsWith("t")) && !str.StartsWith("1")) && !str.ToLower().StartsWith("y"))
            {
                enabled = true;
            }
            return enabled;
        }

        /// <summary>
        /// Writes "True" or "False", which GetEnabled's bool.TryParse reads back.
        /// </summary>
        public void SetEnabled(bool Enabled)
        {
            EagleConfiguration configuration = new EagleConfiguration();
            configuration.Write3appsValue("eConnect", "ServiceEnabled." + this.Description, Enabled.ToString());
        }

        public string GetState()
        {
            if (this.ServiceController == null)
            {
                return "Not Detected";
            }
            // Refresh is needed because ServiceController keeps the Status it last read until
            // refreshed.
            this.ServiceController.Refresh();
            switch (this.ServiceController.Status)
            {
                case ServiceControllerStatus.ContinuePending:
                    return "Continue Pending";

                case ServiceControllerStatus.PausePending:
                    return "Pause Pending";

                case ServiceControllerStatus.Paused:
                    return "Paused";

                case ServiceControllerStatus.Running:
                    return "Running";

                case ServiceControllerStatus.StartPending:
                    return "Start Pending";

                case ServiceControllerStatus.StopPending:
                    return "Stop Pending";

                case ServiceControllerStatus.Stopped:
                    return "Stopped";
            }
            // Reached for any status value not listed above.
            return "Unknown State";
        }

        public static void StopAll()
        {
            foreach (ServiceStatus status in GetServiceStatusList())
            {
                if (status.ServiceController != null)
                {
                    ServiceStop(status.ServiceController);
                }
            }
        }

        /// <summary>
        /// Listener entries follow GetListenerStatus; all others follow GetEnabled. Any exception
        /// ends the whole pass silently, so later services in the list are not handled.
        /// </summary>
        public static void EnforceServiceEnabled()
        {
            try
            {
                foreach (ServiceStatus status in GetServiceStatusList())
                {
                    if (status.ServiceController != null)
                    {
                        if (status.Service == BeakService.Listener)
                        {
                            if (status.GetListenerStatus())
                            {
                                ServiceStart(status.ServiceController);
                            }
                            else
                            {
                                ServiceStop(status.ServiceController);
                            }
                            continue;
                        }
                        if (status.GetEnabled())
                        {
                            ServiceStart(status.ServiceController);
                            continue;
                        }
                        ServiceStop(status.ServiceController);
                    }
                }
            }
            catch
            {
            }
        }

        private static void ServiceStart(ServiceController sc)
        {
            try
            {
                // The service is already running or on its way there, so Start is not called
                // again.
                if (((sc.Status == ServiceControllerStatus.Running) || (sc.Status == ServiceControllerStatus.StartPending)) || (sc.Status == ServiceControllerStatus.ContinuePending))
                {
                    return;
                }
                sc.Start();
                EagleLog.Write("Service Starting : " + sc.ServiceName, EagleLog.LogEntryType.Information);
                // WaitForStatus throws on timeout after five seconds. The catch swallows that, so
                // the method returns without knowing whether the service came up.
                sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
            }
            catch
            {
            }
        }
        private static void ServiceStop(ServiceController sc)
        {
            try
            {
                // Stops only services not already stopped or stopping, with the same five-second
                // wait and silent catch as ServiceStart.
                if ((sc.Status != ServiceControllerStatus.Stopped) && (sc.Status != ServiceControllerStatus.StopPending))
                {
                    sc.Stop();
                    EagleLog.Write("Service Stoping : " + sc.ServiceName, EagleLog.LogEntryType.Information);
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 5));
                }
            }
            catch
            {
            }
        }

        public static ServiceStatus GetServiceStatus(BeakService Service)
        {
            return GetServiceStatus(Service, false);
        }

        /// <summary>
        /// Only Socket and Listener produce an instance; any other value, including Invalid,
        /// returns null.
        /// </summary>
        public static ServiceStatus GetServiceStatus(BeakService Service, bool SkipServiceController)
        {
            switch (Service)
            {
                case BeakService.Socket:
                    return new ServiceStatus(Service, SkipServiceController);

                case BeakService.Listener:
                    return new ServiceStatus(Service, SkipServiceController);
            }
            return null;
        }

        /// <summary>
        /// Holds just the Listener entry, so StopAll and EnforceServiceEnabled act on that service
        /// only.
        /// </summary>
        public static List<ServiceStatus> GetServiceStatusList()
        {
            List<ServiceStatus> list = new List<ServiceStatus>();
            ListAddService(list, BeakService.Listener);
            return list;
        }

        /// <summary>
        /// Drops null results so the list holds only built instances.
        /// </summary>
        private static void ListAddService(List<ServiceStatus> list, BeakService service)
        {
            ServiceStatus item = GetServiceStatus(service);
            if (item != null)
            {
                list.Add(item);
            }
        }

        private string GetServiceName()
        {
            switch (this.Service)
            {
                case BeakService.Socket:
                    return "DalteVik.InterfaceService";

                case BeakService.Listener:
                    return "eConnect.ListenerService";
            }
            // An empty name matches no installed service, so the controller stays null.
            return "";
        }

        private string GetServiceDescription()
        {
            switch (this.Service)
            {
                case BeakService.Socket:
                    return "eSocket";

                case BeakService.Listener:
                    return "eListener";
            }
            return "";
        }
        private ServiceController GetServiceController()
        {
            if (this.Service == BeakService.Invalid)
            {
                return null;
            }
            // GetServices enumerates every installed service on each call, and the match on
            // ServiceName is exact and case-sensitive.
            foreach (ServiceController controller in ServiceController.GetServices())
            {
                if (controller.ServiceName == this.Name)
                {
                    return controller;
                }
            }
            return null;
        }

        public static void RestartTaskService()
        {
            // With a debugger attached, the restart goes through SignalHelper instead of the
            // helper process.
            if (Debugger.IsAttached)
            {
                SignalHelper.SignalDebugServiceRestart();
            }
            else
            {
                // The helper is expected in the directory from PathHelper.GetExecutablePath. It is
                // started with "/restartservice" and not waited for.
                string fileName = Path.Combine(PathHelper.GetExecutablePath(), "eConnectUpdateHelper.exe");
                Process.Start(fileName, "/restartservice");
            }
        }
    }
}
