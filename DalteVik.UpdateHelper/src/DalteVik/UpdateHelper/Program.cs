/*
 * Command-line helper that installs an update package or starts or restarts the Windows service
 * named "DalteVik.TaskService". Main matches the first argument without regard to case or
 * surrounding spaces, passes the second argument as a file path to the install methods, and
 * swallows any exception so the process always exits quietly. Each install runs an external
 * process and blocks until it exits. The restart path stops the service and then reuses
 * DoStartService.
 */
using System.ServiceProcess;
using System.Diagnostics;
using System;
namespace DalteVik.UpdateHelper
{
    class Program
    {
        /// <summary>
        /// The install switches need two arguments. Service switches need only one, and extra
        /// arguments are ignored. An unknown switch or an empty argument list does nothing.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                if (args.Length > 0)
                {
                    if (args.Length > 1 && args[0].Trim().ToLower() == "/install")
                    {
                        DoInstall(args[1]);
                    }
                    else if (args.Length > 1 && args[0].Trim().ToLower() == "/exeinstall")
                    {
                        DoExeInstall(args[1]);
                    }
                    else if (args.Length > 0 && args[0].Trim().ToLower() == "/startservice")
                    {
                        DoStartService();
                    }
                    else if (args.Length > 0 && args[0].Trim().ToLower() == "/restartservice")
                    {
                        DoRestartService();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Does nothing if the file is missing, so a wrong path ends without any error.
        /// </summary>
        private static void DoExeInstall(string exe)
        {

            if (System.IO.File.Exists(exe))
            {
                // For "setup.exe" the arguments become: /install /quiet /norestart /log
                // "setup.exe.log", with the log written next to the package.
                ProcessStartInfo aInfo = new ProcessStartInfo(exe, "/install /quiet /norestart /log \"" + exe + ".log\"");
                aInfo.UseShellExecute = false;
                Process aProcess = new Process();
                aProcess.StartInfo = aInfo;
                aProcess.Start();
                // The priority is raised only after Start, because PriorityClass applies to a
                // process that is already running.
                aProcess.PriorityClass = ProcessPriorityClass.High;
                aProcess.WaitForExit();

            }
        }



        private static void DoInstall(string msi)
        {
            if(System.IO.File.Exists(msi))
            {
                // For "a.msi" this runs: msiexec /qn /i "a.msi" /log "a.msi.log"
                // REBOOT=ReallySuppress, which is a silent install that does not reboot.
                ProcessStartInfo aInfo = new ProcessStartInfo("msiexec", "/qn /i \"" + msi + "\" /log \"" + msi + ".log\" REBOOT=ReallySuppress");
                aInfo.UseShellExecute = false;
                Process aProcess = new Process();
                aProcess.StartInfo = aInfo;
                aProcess.Start();
                aProcess.PriorityClass = ProcessPriorityClass.High;
                aProcess.WaitForExit();

            }
        }

        /// <summary>
        /// Searches every installed service by exact, case-sensitive name and makes up to three
        /// attempts, each waiting at most 30 seconds for Running. If the service is not found,
        /// nothing happens.
        /// </summary>
        private static void DoStartService()
        {
            ServiceController[] services = ServiceController.GetServices();

            for (int cnt = 0; cnt < services.Length; cnt++)
            {
                ServiceController service = services[cnt];
                if(service.ServiceName == "DalteVik.TaskService")
                {
                    // Wait and start
                    for (int cntTry = 0; cntTry < 3; cntTry++)
                    {
                        try
                        {
                            // Start is called only when the service is not already running or
                            // heading there, since starting a service in those states would fail.
                            if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending && service.Status != ServiceControllerStatus.ContinuePending)
                            {
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                            }
                            else
                            {
                                // A pending start or continue gets only a wait. A Paused service
                                // falls through to the status check below without any action.
                                if (service.Status == ServiceControllerStatus.StartPending || service.Status == ServiceControllerStatus.ContinuePending)
                                {
                                    service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                                }
                            }

                            if (service.Status == ServiceControllerStatus.Running)
                            {
                                return;
                            }
                            else
                            {
                                // Refresh makes the next Status read query the service again
                                // instead of reusing the cached value.
                                service.Refresh();
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Makes up to three stop attempts in the same way DoStartService makes its start attempts.
        /// </summary>
        private static void DoRestartService()
        {
            ServiceController[] services = ServiceController.GetServices();

            for (int cnt = 0; cnt < services.Length; cnt++)
            {
                ServiceController service = services[cnt];
                if (service.ServiceName == "DalteVik.TaskService")
                {
                    // Wait and stop
                    for (int cntTry = 0; cntTry < 3; cntTry++)
                    {
                        try
                        {
                            // Stop is skipped when the service is already stopped or stopping.
                            if(service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
                            {
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                            }
                            else
                            {
                                if (service.Status == ServiceControllerStatus.StopPending)
                                {
                                    service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                                }
                            }

                            // Leaves only the retry loop, so the start below still runs.
                            if (service.Status == ServiceControllerStatus.Stopped)
                            {
                                break;
                            }
                            else
                            {
                                service.Refresh();
                            }
                        }
                        catch { }
                    }

                    // Runs whether or not the stop succeeded. The outer break then ends the search
                    // once the named service has been handled.
                    DoStartService();
                    break;
                }
            }
        }
    }
}
