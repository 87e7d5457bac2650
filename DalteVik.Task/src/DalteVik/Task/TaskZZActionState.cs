/*
 * Carries out queued station actions for the ZZ service: installing or reinstalling a product, and
 * downloading staged, state or grid files. PerformInstall asks the service for the install entry,
 * checks the reboot and Windows Update state, and runs an .exe, .msi or unzipped installer under a
 * time limit. It then posts the queue entry as completed or failed by comparing the installed
 * manifest's version with the version carried in the file name. PerformAction acquires a transfer,
 * checks free disk space, and downloads by FTP or SFTP into a temp file. It checks the file's MD5
 * hash and size before copying it into the product temp folder. Both paths open their own service
 * connection and post the queue outcome themselves, so the task instance's own members do no work.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Diagnostics;
using System.Net;
using Org.Mentalis.Utilities;
using DalteVik.Helper;
using DalteVik.Catapult;
using DalteVik.CommonLibrary;
using DalteVik.VelmeDex;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using Renci.SshNet;
using DalteVik.BusinessObject;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DalteVik.Task
{
    /// <summary>
    /// Registered as a task thread, but the installs and transfers are reached through the public
    /// static methods; the instance overrides only satisfy BaseTaskThread.
    /// </summary>
    public class TaskZZActionState : BaseTaskThread
    {
        /// <summary>
        /// Name reported by GetDescription for this task.
        /// </summary>
        public const string TaskName = "QueueActionState";

        public TaskZZActionState(DalteVik.BusinessObject.boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            return TaskName;
        }

        /// <summary>
        /// Returns null without doing anything; the queue actions run only when the static methods
        /// below are called.
        /// </summary>
        public override TaskListMessage DoWork()
        {

            return null;

        }

        /// <summary>
        /// Install and reinstall differ only in the action string passed through to
        /// StationInstallPost; everything after that call is shared.
        /// </summary>
        public static void QueueActionInstall(int product_id)
        {
            PerformInstall("s-inst", product_id);
        }
        public static void QueueActionReInstall(int product_id)
        {
            PerformInstall("s-reinst", product_id);
        }


        /// <summary>
        /// filePath is set only when the download passes the hash, size and folder checks in
        /// PerformAction, and stays null otherwise.
        /// </summary>
        public static void QueueActionStage(int product_id, out string filePath)
        {
            PerformAction("s-stage", product_id, out filePath);

        }

        /// <summary>
        /// State and grid downloads are not tied to one product, so -1 is passed as the product id.
        /// </summary>
        public static void QueueActionState(out string filePath)
        {
            PerformAction("s-state", -1, out filePath);

        }
        public static void QueueActionGrid(out string filePath)
        {
            PerformAction("s-grid-s", -1, out filePath);
        }
        /// <summary>
        /// The flow runs connect, fetch the queue entry, then decide between reboot, Windows Update
        /// refusal or install. An install runs the file, regenerates client status and manifest,
        /// and posts Completed, Failed or InstallationTerminated for res.queue_sequence.
        /// </summary>
        public static void PerformInstall(string action, int product_id)
        {
            EagleTcp zzServerConnection = null;
            string logFile, parameters;
            try
            {
                zzServerConnection = ZZConnection.Connect();
                IZZService zzService = ServiceFactory.GetService(zzServerConnection);
                IZZLog zzLog = new ZZLog(zzService);

                // The response carries the file name, the installer command line, the reboot and
                // kill flags, the time limit and queue_sequence, which every later status post
                // refers to.
                StationInstallPostResponse res = ZZServiceProvider.StationInstallPost(zzService, zzLog, action, product_id);
                if (res.error)
                {
                    // On a service error the user sees a message box and no status is posted for
                    // any queue entry.
                    EagleLog.Write("Unable to install ECD " + product_id + " Error message: " + res.error_message);
                    MessageBox.Show(res.error_message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The version is the second hyphen-separated part of the name without extension,
                // e.g. "prod-5.2.1-x.exe" gives "5.2.1". It is compared with the manifest later. A
                // name with no hyphen throws here, and the outer catch only logs it.
                string version = Path.GetFileNameWithoutExtension(res.file_name).Split(new[] { "-" }, StringSplitOptions.None)[1];

                boWindowsUpdateStatus.WindowsUpdateStatusCode windowsUpdate = boWindowsUpdateStatus.WindowsUpdateStatusCode.Disabled;
                boWindowsUpdateStatus updateStatus = new boWindowsUpdateStatus();
                updateStatus.Load("client", PathHelper.GetClientId());

                // If the stored status code does not parse, TryParse sets windowsUpdate to the
                // enum's zero value, not to the Disabled value assigned above.
                Enum.TryParse(updateStatus.StatusCode, out windowsUpdate);

                // A requested pre-install reboot takes precedence: the entry is posted as
                // rebooting with its queue_sequence before the station is restarted, and nothing
                // is installed in this call.
                if (res.reboot_before)
                {
                    ZZServiceProvider.QueueRebootingPost(zzService, zzLog, res.queue_sequence);
                    Reboot(zzLog, "before installing " + res.file_name);
                }
                else if (windowsUpdate >= boWindowsUpdateStatus.WindowsUpdateStatusCode.InstallingUpdates)
                {
                    // Any status at or above InstallingUpdates in the enum's order means Windows
                    // Update is busy, so the entry is closed as FailedRunWinUpdate and no
                    // installer is started.
                    ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.FailedRunWinUpdate);
                }
                else
                {
                    // With kill_before set, Eagle applications are closed first, and each result
                    // is written to both the local log and the service audit log. When nothing was
                    // running, that fact is written instead.
                    if (res.kill_before)
                    {
                        ProcessKiller killer = new ProcessKiller();
                        List<ProcessKillResult> results = killer.CloseEagleApps(true);
                        if (results.Count == 0)
                        {
                            EagleLog.Write("%%% No Eagle tasks to terminate %%%", EagleLog.LogEntryType.Information);
                            zzLog.AuditLog("%%% No Eagle tasks to terminate %%%");
                        }
                        foreach (ProcessKillResult result in results)
                        {
                            string message = string.Format("%%% Terminate Eagle {0} {1} - {2} %%%", result.type, result.name, (result.isKilled) ? "Successed" : "Failed");
                            EagleLog.Write(message, EagleLog.LogEntryType.Information);
                            zzLog.AuditLog(message);
                        }
                    }

                    // Installer files live under the Triad folder's software directory. cursoft
                    // holds files that run directly and unpacked zips, and newsoft holds zips
                    // waiting to be unpacked. The Triad folder falls back to c:\3apps when it is
                    // not configured.
                    string triadFolder = new EagleConfiguration().Get3appsValue("Directories", "Triad", "c:\\3apps");
                    string curStage = Path.Combine(triadFolder, "software", "cursoft");
                    string newStage = Path.Combine(triadFolder, "software", "newsoft");
                    string actionFile = Path.Combine(curStage, res.file_name);


                    // A zip is unpacked from newsoft; every other file runs from cursoft.
                    bool isZip = Path.GetExtension(res.file_name).ToUpper() == ".ZIP";
                    // The file name must resolve inside cursoft, so a name with .. or a rooted
                    // path is refused. For a zip only the newsoft copy has to exist. When either
                    // test fails, the entry is posted Failed at the bottom.
                    if (IsInsideFolder(curStage, actionFile) && File.Exists(isZip ? Path.Combine(newStage, res.file_name) : actionFile))
                    {
                        string extension = Path.GetExtension(res.file_name);
                        string installer = "";
                        bool ok = false;
                        switch (extension.ToUpper())
                        {
                            case ".EXE":
                                // The arguments follow the program's name; a name alone has none.
                                installer = res.installer.IndexOf(' ') < 0 ? "" : res.installer.Substring(res.installer.IndexOf(' ') + 1, res.installer.Length - (res.installer.IndexOf(' ') + 1));
                                // %SHD% in the arguments is replaced by the path of a freshly
                                // written SetHostsData.xml. If that file cannot be written, the
                                // token is left in the command line as is.
                                const string SHD = "%SHD%";
                                if (installer.Contains(SHD))
                                {
                                    string shdPath = CreateSetHostDataFile();
                                    if (shdPath != null)
                                        installer = installer.Replace(SHD, shdPath);
                                }

                                // set pramameter of log file creation
                                const string CPS = "%CPS%";
                                // %CPS% expands to MSI-style switches with a verbose log in the
                                // Triad folder, e.g. Setup.EXE logs to <Triad>\setup.log. The log
                                // path sits in backslash-escaped quotes inside the argument. If
                                // the folder cannot be created, the switches are used without the
                                // log option.
                                if (installer.Contains(CPS))
                                {
                                    string triadPath = EagleConfiguration.GetEffectiveValue("Directories", "Triad");
                                    if (triadPath == null)
                                    {
                                        triadPath = "c:\\3apps";
                                    }

                                    string filenameWithoutExtension = Path.GetFileName(actionFile).ToLower().Replace(".exe", ".log");
                                    logFile = Path.Combine(triadPath, filenameWithoutExtension);
                                    parameters = string.Format("ALLUSERS=1 /norestart /l*v \\\"{0}\\\" ", logFile);

                                    try
                                    {
                                        if (!Directory.Exists(triadPath))
                                            Directory.CreateDirectory(triadPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        EagleLog.Write(ex);
                                        EagleLog.Write("Unable to Log exe installation");
                                        parameters = "ALLUSERS=1 /norestart";
                                    }

                                    installer = installer.Replace(CPS, parameters);
                                }

                                EagleLog.Write("%%% Launching installation of " + product_id + " " + version + " %%%", EagleLog.LogEntryType.Information);
                                EagleLog.Write("%%% Command Line = (" + actionFile + " " + installer + ") %%%", EagleLog.LogEntryType.Debug);
                                zzLog.AuditLog("%%% Launching installation of " + product_id + " " + version + " %%%");
                                // RunProcess returns false only when the time limit ran out, which
                                // is why the failure message names the minutes; an exception from
                                // starting the process goes to the outer catch instead.
                                ok = RunProcess(actionFile, installer, res.fail_after_minutes);
                                if (!ok)
                                {
                                    EagleLog.Write("FileInstallPost seq " + res.queue_sequence + " Installing " + res.file_name + " Failed, Timed Out After " + res.fail_after_minutes.ToString() + " minutes");
                                    zzLog.AuditLog("FileInstallPost seq " + res.queue_sequence + " Installing " + res.file_name + " Failed, Timed Out After " + res.fail_after_minutes.ToString() + " minutes");
                                }
                                break;
                            case ".MSI":
                                // An MSI runs through msiexec only when the service sent no
                                // installer command. It runs with /qn for no UI and
                                // REBOOT=ReallySuppress, so the package does not restart the
                                // station itself; restarts are left to reboot_after.
                                if (string.IsNullOrEmpty(res.installer))
                                {
                                    string logPath = EagleConfiguration.GetEffectiveValue("Directories", "Triad");
                                    if (logPath == null)
                                    {
                                        logPath = "c:\\3apps";
                                    }

                                    string filenameWithoutExtension = Path.GetFileName(actionFile).ToLower().Replace(".msi", ".log");
                                    string filename = Path.Combine(logPath, filenameWithoutExtension);
                                    // The log is named after the package in the Triad folder, e.g.
                                    // App.msi writes <Triad>\app.log. If that folder cannot be
                                    // created, the /L*v option is dropped and the install runs
                                    // without a log.
                                    parameters = string.Format("/qn /i \"{0}\" REBOOT=ReallySuppress /L*v \"{1}\"", actionFile, filename);

                                    try
                                    {
                                        if (!Directory.Exists(logPath))
                                            Directory.CreateDirectory(logPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        EagleLog.Write(ex);
                                        EagleLog.Write("Unable to Log msi installation");
                                        parameters = string.Format("/qn /i \"{0}\" REBOOT=ReallySuppress", actionFile);
                                    }

                                    EagleLog.Write("%%% Launching installation of " + product_id + " " + version + " %%%", EagleLog.LogEntryType.Information);
                                    EagleLog.Write("%%% Command Line = (msiexec " + parameters + ") %%%", EagleLog.LogEntryType.Debug);
                                    zzLog.AuditLog("%%% Launching installation of " + product_id + " " + version + " %%%");
                                    ok = RunProcess("msiexec", parameters, res.fail_after_minutes);
                                    if (!ok)
                                    {
                                        EagleLog.Write("SationInstallPost seq " + res.queue_sequence + " Installing " + res.file_name + " Failed, Timed Out After " + res.fail_after_minutes.ToString() + " minutes");
                                        zzLog.AuditLog("SationInstallPost seq " + res.queue_sequence + " Installing " + res.file_name + " Failed, Timed Out After " + res.fail_after_minutes.ToString() + " minutes");
                                    }
                                }
                                break;
                            case ".ZIP":
                                EagleLog.Write("SationInstallPost seq " + res.queue_sequence + " starting zip install " + res.file_name);
                                zzLog.AuditLog("SationInstallPost seq " + res.queue_sequence + " starting zip install " + res.file_name);
                                bool gotZip = false;
                                string unzipFilePath = "";
                                try
                                {
                                    // The zip is unpacked from newsoft into a cursoft subfolder
                                    // named after it, e.g. tools.zip goes into cursoft\tools, and
                                    // then deleted from newsoft. A refused path or any unzip error
                                    // leaves gotZip false and ok false.
                                    string src_zip = Path.Combine(newStage, res.file_name);
                                    if (!IsInsideFolder(newStage, src_zip))
                                        throw new IOException("Zip file " + res.file_name + " is not inside the staging folder");
                                    string dest_folder = Path.GetFileNameWithoutExtension(src_zip);
                                    unzipFilePath = Path.Combine(curStage, dest_folder);
                                    CompressionHelper.UnzipFile(src_zip, unzipFilePath);
                                    File.Delete(src_zip);
                                    gotZip = true;
                                }
                                catch (Exception ex)
                                {
                                    EagleLog.Write(ex);
                                    zzLog.ErrorLog("Unzip Failed seq = " + res.queue_sequence + " : " + ex.Message);
                                }
                                if (gotZip)
                                {
                                    // The installer command is the program's name and then its arguments, if any.
                                    var exe = installer = res.installer.IndexOf(' ') < 0 ? res.installer : res.installer.Substring(0, res.installer.IndexOf(' '));
                                    // The program named in the installer command is resolved
                                    // inside the unpacked folder and must stay inside it. A name
                                    // that leads elsewhere is logged as an error and not run,
                                    // leaving ok false.
                                    actionFile = Path.Combine(unzipFilePath, exe);
                                    installer = res.installer.IndexOf(' ') < 0 ? "" : res.installer.Substring(res.installer.IndexOf(' ') + 1, res.installer.Length - (res.installer.IndexOf(' ') + 1));
                                    if (IsInsideFolder(unzipFilePath, actionFile))
                                    {
                                        ok = RunProcess(actionFile, installer, res.fail_after_minutes);
                                        if (!ok)
                                        {
                                            EagleLog.Write("SationInstallPost seq " + res.queue_sequence + " Installing " + res.file_name + " Failed, Timed Out After " + res.fail_after_minutes.ToString() + " minutes");
                                            zzLog.AuditLog("SationInstallPost seq " + res.queue_sequence + " Installing " + res.file_name + " Failed, Timed Out After " + res.fail_after_minutes.ToString() + " minutes");
                                        }
                                    }
                                    else
                                    {
                                        EagleLog.Write("SationInstallPost seq " + res.queue_sequence + " installer " + exe + " is not inside " + unzipFilePath);
                                        zzLog.ErrorLog("SationInstallPost seq " + res.queue_sequence + " installer " + exe + " is not inside " + unzipFilePath);
                                    }
                                }
                                break;
                            // An unknown extension runs nothing, so ok stays false and the entry
                            // is posted as InstallationTerminated below.
                            default:
                                EagleLog.Write("SationInstallPost seq " + res.queue_sequence + " unknown extension " + res.file_name);
                                zzLog.AuditLog("SationInstallPost seq " + res.queue_sequence + " unknown extension " + res.file_name);
                                break;
                        }


                        // This runs after every install attempt, successful or not. The client
                        // status is regenerated and the installed manifest rewritten, and the
                        // default manifest read back afterwards is what decides the outcome.
                        ClientStatus status = new ClientStatus();
                        status.Generate(PathHelper.GetClientId());
                        ManifestHelper manifestHelper = new ManifestHelper();
                        manifestHelper.UpdateInstalledManifestFile();
                        Manifest defaultManifest = manifestHelper.GetDefaultManifest();
                        // A false ok results from a timeout, a failed unzip, a refused path, an
                        // unknown extension or an MSI that was not run, and each of these posts
                        // InstallationTerminated. The failure is logged only when the manifest has
                        // a Description for the product.
                        if (ok == false)
                        {
                            ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.InstallationTerminated);
                            string productName = product_id.ToString();
                            if (defaultManifest != null && defaultManifest.ContainsKey(product_id.ToString()) && defaultManifest[product_id.ToString()].ContainsKey("Description"))
                            {
                                productName = defaultManifest[product_id.ToString()]["Description"];
                                EagleLog.Write("%%% Failed installing " + productName + " " + version + " %%%", EagleLog.LogEntryType.Exception);
                                zzLog.ErrorLog("%%% Failed installing " + productName + " " + version + " %%%");
                                EagleLog.Write("%%% Terminating " + productName + " " + version + " install; it did not complete in " + res.fail_after_minutes.ToString() + " minutes %%%", EagleLog.LogEntryType.Exception);
                                zzLog.ErrorLog("%%% Terminating " + productName + " install; it did not complete in " + res.fail_after_minutes.ToString() + " minutes %%%");
                            }
                        }
                        else
                        {
                            // An installer that exited counts as success only if the manifest now
                            // holds the same version as the file name, meaning CompareVersions
                            // returns 0. A missing product or Version entry also counts as
                            // failure.
                            VersionHelper versionHelper = new VersionHelper();
                            bool eagleTrue = false;
                            if (defaultManifest != null && defaultManifest.ContainsKey(product_id.ToString()) && defaultManifest[product_id.ToString()].ContainsKey("Version"))
                            {
                                eagleTrue = versionHelper.CompareVersions(defaultManifest[product_id.ToString()]["Version"], version, product_id) == 0;
                            }
                            if (eagleTrue == false)
                            {
                                ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.Failed);
                                EagleLog.Write("%%% Terminate install " + res.file_name + " - Failed %%%", EagleLog.LogEntryType.Exception);
                                zzLog.ErrorLog("%%% Terminate install " + res.file_name + " - Failed %%%");
                            }
                            else
                            {
                                ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.Completed);
                                if (defaultManifest != null && defaultManifest.ContainsKey(product_id.ToString()) && defaultManifest[product_id.ToString()].ContainsKey("Description"))
                                {
                                    EagleLog.Write("%%% Succeeded installing " + defaultManifest[product_id.ToString()]["Description"] + " " + version + " %%%", EagleLog.LogEntryType.Information);
                                    zzLog.AuditLog("%%% Succeeded installing " + defaultManifest[product_id.ToString()]["Description"] + " " + version + " %%%");
                                }
                                // After success the station reboots when reboot_after is set.
                                // Otherwise the installed manifest is synced from the service's
                                // product set. The sync is skipped when rebooting.
                                if (res.reboot_after)
                                {
                                    Reboot(zzLog, "after installing " + res.file_name);
                                }
                                else
                                {
                                    #region Sync Manifest instructions
                                    ProductSetGetResponse prodres = ZZServiceProvider.ProductSetGet(zzService, zzLog);
                                    if (prodres != null && !prodres.error)
                                    {
                                        ManifestHelper manhlp = new ManifestHelper();
                                        manhlp.UpdateInstalledManifest(prodres);
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    else
                    {
                        // Nothing to install: the entry fails rather than wait for ever.
                        EagleLog.Write("SationInstallPost seq " + res.queue_sequence + " file not found " + res.file_name);
                        zzLog.ErrorLog("SationInstallPost seq " + res.queue_sequence + " file not found " + res.file_name);
                        // Closing the entry as Failed keeps it from waiting when the expected file
                        // is absent or outside its folder.
                        ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.Failed);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed connect or a malformed file name, is only
                // logged, and no status is posted for the entry from here.
                EagleLog.Write(ex);
            }
        }
        #region RunProcess with timeout

        /// <summary>
        /// Starts the file directly without the shell, with its own folder as working directory and
        /// at high priority, then polls every 5 seconds. It returns true when the process exits in
        /// time; the exit code is not read, and the manifest check judges the result. With
        /// maxMinutes 10 the kill comes between 10:00 and about 10:05, because the check runs
        /// before each sleep.
        /// </summary>
        private static bool RunProcess(string file, string arguments, int maxMinutes)
        {
            ProcessStartInfo processParms = new ProcessStartInfo(file, arguments);
            processParms.UseShellExecute = false;
            processParms.WorkingDirectory = Path.GetDirectoryName(file);
            Process p = null;

            p = new Process();
            p.StartInfo = processParms;
            p.Start();
            p.PriorityClass = ProcessPriorityClass.High;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            while (p.HasExited == false)
            {
                if (stopwatch.Elapsed.TotalMinutes > maxMinutes) 
                {
                    p.Kill();
                    return false;
                }

                Thread.Sleep(5000);
            }

            stopwatch.Stop();
            return true;
        }
        #endregion

        #region CreateSetHostDataFile

        /// <summary>
        /// Writes SetHostsData.xml into the product data folder, replacing any earlier copy, and
        /// returns its path. It returns null when anything throws, and the caller then leaves %SHD%
        /// in place.
        /// </summary>
        static string CreateSetHostDataFile()
        {
            string createdFile = null;
            try
            {
                createdFile = Path.Combine(PathHelper.GetProductDataPath(), "SetHostsData.xml");
                if (File.Exists(createdFile))
                    File.Delete(createdFile);

                using (StreamWriter sw = System.IO.File.CreateText(createdFile))
                {
                    string setHostsFormat = @"<SilentInstallParameters>
	<Parameter name=""EAGLESERVER"">{0}</Parameter>
	<Parameter name=""PROFILESERVER"">{1}</Parameter>
	<Parameter name=""DWSERVER"">{2}</Parameter>
	<Parameter name=""EAGLEPORT"">{3}</Parameter>
	<Parameter name=""PROFILEPORT"">{4}</Parameter>
	<Parameter name=""DWPORT"">{5}</Parameter>
	<Parameter name=""PRODUCTKEY""/>
	<Parameter name=""PROFILEDATABASENAME"">{6}</Parameter>
	<Parameter name=""DWDATABASENAME"">{7}</Parameter>
	<Parameter name=""PROFILESERVERTYPE"">MYSQL</Parameter>
	<Parameter name=""DWSERVERTYPE"">MYSQL</Parameter>
	<Parameter name=""ENABLEQUERYTRACE"">false</Parameter>
	<Parameter name=""ENABLEPROFILECOMPILATION"">false</Parameter>
	<Parameter name=""ENABLEVERBOSELOGGING"">false</Parameter>
	<Parameter name=""SMTPSERVER""/>
	<Parameter name=""SMTPEMAIL""/>
	<Parameter name=""SMTPUSERNAME""/>
	<Parameter name=""SMTPPASSWORD""/>
	<Parameter name=""SMTPPORT""/>
	<Parameter name=""SMTPSSL"">false</Parameter>
	<Parameter name=""SMTPAUTHENTICATION"">false</Parameter>
</SilentInstallParameters>";

                    // The eight values fill {0} to {7} in order: the Eagle, profile and DW hosts,
                    // then their three ports, then the profile and DW database names. The template
                    // has no other braces, so string.Format leaves the rest of the XML unchanged.
                    EagleConfiguration c = new EagleConfiguration();
                    string eagleHost = c.GetEagleHost();
                    string eaglePort = c.GetEaglePort().ToString();
                    string compassHost = c.GetCompassHost();
                    string compassPort = c.GetCompassPort();
                    string dwHost = c.GetDWHost();
                    string dwPort = c.GetDWPort();
                    //replace DB NAME
                    string profileDBName = EagleConfiguration.GetEconnectEffectiveValue("CompassProfileDB");
                    string dwDBName = EagleConfiguration.GetEconnectEffectiveValue("CompassDWDB");
                    string restult = string.Format(setHostsFormat, eagleHost, compassHost, dwHost, eaglePort, compassPort, dwPort, profileDBName, dwDBName);
                    sw.Write(restult);
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write("Exception while creating SetHostsData.xml", EagleLog.LogEntryType.Exception);
                EagleLog.Write(ex);
                createdFile = null;
            }
            return createdFile;
        }
        #endregion

        /// <summary>
        /// On a developer station the reboot is skipped and only logged as an error. Otherwise the
        /// current action file is deleted, the reason logged, a forced reboot requested, and the
        /// thread held for two minutes. This keeps it from returning to its caller while Windows
        /// shuts down. A failure is only logged.
        /// </summary>
        private static void Reboot(IZZLog zzLog, string reason)
        {
            if (IsDeveloperEConnect())
            {
                zzLog.ErrorLog("%-Developer-% Reboot Skipped");
            }
            else
            {
                string logMessage = string.Format("%%% Rebooting Station {0} %%%", reason);
                try
                {
                    ClearCurrentActionFile();
                    EagleLog.Write(logMessage, EagleLog.LogEntryType.Information);
                    zzLog.AuditLog(logMessage);
                    Thread.Sleep(0);
                    WindowsController.ExitWindows(RestartOptions.Reboot, true);
                    Thread.Sleep(120000);
                }
                catch (Exception ex)
                {
                    EagleLog.Write(ex);
                    EagleLog.Write("Reboot failed.", EagleLog.LogEntryType.Information);
                }
            }
        }
        /// <summary>
        /// Both paths are made absolute and compared without case. The base gets one trailing
        /// separator, so cursoft2 does not count as inside cursoft. For example, cursoft plus
        /// ..\x.exe resolves to software\x.exe and gives false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes the current action file, if present, before the station is rebooted.
        /// </summary>
        private static void ClearCurrentActionFile()
        {
            if (File.Exists(PathHelper.GetCurrentActionFileName()))
            {
                File.Delete(PathHelper.GetCurrentActionFileName());
            }
        }

        /// <summary>
        /// Only the first character of DeveloperEconnect counts, without regard to case: values
        /// starting with T, Y or 1, such as "true", "Yes" or "1", turn it on. The default "false"
        /// turns it off.
        /// </summary>
        private static bool IsDeveloperEConnect()
        {
            string field = new EagleConfiguration().Get3appsValue("eConnect", "DeveloperEconnect", "false").ToUpper().Substring(0, 1);
            if (field == "T" | field == "Y" | field == "1") return true;
            else return false;
        }

        /// <summary>
        /// The flow runs acquire, check disk space, download to a temp file, then verify and copy.
        /// Each path after a successful acquire hands the transfer token back with TransferTokenPut
        /// and posts one queue status. The exception is a failure in between, which the catch only
        /// logs.
        /// </summary>
        public static void PerformAction(string action, int product_id, out string filePath)
        {
            string drive = "C";
            string hash = null;
            bool exists = false;
            
            long freeSpaceMBytes = 0;
            long minimumSpaceMBytes = 0;

            string tempfile = PathHelper.GetTempFileName();

            EagleTcp zzServerConnection = null;

            filePath = null;
            try
            {
                zzServerConnection = ZZConnection.Connect();
                IZZService zzService = ServiceFactory.GetService(zzServerConnection);
                IZZLog zzLog = new ZZLog(zzService);
                // The action and the accepted protocols "ftp;sftp" go to the service. It answers
                // with the file name, directory, size, MD5 hash, protocol, credentials, transfer
                // token and queue_sequence.
                ECDStationAcquirePostResponse res = ZZServiceProvider.ECDStationAcquirePost(zzService, zzLog, action, "ftp;sftp", product_id);

                if (res.error)
                {
                    EagleLog.Write("Unable to download ECD state. Error message: " + res.error_message);
                    MessageBox.Show(res.error_message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Free space is measured on the temp file's drive, and despite the MBytes names
                // both values are bytes, like file_size. E.g. 10 GB free, a 3 GB file and an 8 GB
                // minimum leave 7 GB, which is below 8, so the entry is cancelled without
                // downloading.
                GetDiskSpace(tempfile, out drive, out freeSpaceMBytes, out minimumSpaceMBytes);
                if (freeSpaceMBytes - res.file_size < minimumSpaceMBytes)
                {
                    ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.CancelCompleted);
                    ZZServiceProvider.TransferTokenPut(zzService, zzLog, res.transfer_token);
                    string requiredSize = FizeSizeUnit(res.file_size);
                    string availableSize = FizeSizeUnit(freeSpaceMBytes);
                    EagleLog.Write("Not enough free disk space on drive " + drive + ": to stage " + res.source_file_name + ". " + requiredSize + " needed, " + availableSize + " free.”");
                    return;
                }

                // exists is true when the transfer returned without an exception; the MD5 is then
                // computed over the downloaded temp file.
                exists = DownloadECDState(zzService, zzLog, res, tempfile);
                if (exists)
                {
                    FileStream md5File = new FileStream(tempfile, FileMode.Open, FileAccess.Read);
                    hash = HashHelper.GetMd5Hash(md5File);
                    md5File.Close();
                }

                string tempFolder = PathHelper.GetProductTempPath() + Path.DirectorySeparatorChar;
                string targetPath = tempFolder + res.source_file_name;
                // The file is accepted only if four checks hold. The temp file must exist, its MD5
                // must match without regard to case, and its length must equal file_size. The
                // source name must also stay inside the product temp folder. Only then is filePath
                // set and the file copied there, overwriting any earlier copy.
                if (File.Exists(tempfile) && hash != null && hash.ToUpper() == res.file_md5_hash.ToUpper() && new FileInfo(tempfile).Length == res.file_size && IsInsideFolder(tempFolder, targetPath))
                {
                    ZZServiceProvider.TransferTokenPut(zzService, zzLog, res.transfer_token);
                    ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.Completed);
                    filePath = targetPath;

                    File.Copy(tempfile, filePath, true);
                    File.Delete(tempfile);
                }
                else
                {
                    // Any failed check deletes the temp file, returns the transfer token and posts
                    // the entry as Failed, and filePath stays null.
                    if (File.Exists(tempfile) == true)
                    {
                        File.Delete(tempfile);
                    }
                    ZZServiceProvider.TransferTokenPut(zzService, zzLog, res.transfer_token);
                    ZZServiceProvider.QueueCompletePost(zzService, zzLog, res.queue_sequence, QueueEntryStatus.Failed);
                    EagleLog.Write(string.Format("Unable to download {0} for ECD state", res.source_file_name));
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            finally
            {
                // The connection is closed on every path, including the early returns and caught
                // exceptions.
                if (zzServerConnection != null)
                    zzServerConnection.Disconnect();
            }
        }

        /// <summary>
        /// Scales a byte count to the largest unit that is at least 1. E.g. 500 gives "500 BYTES",
        /// 1536 gives "1.50 KB", and 3221225472 gives "3.00 GB".
        /// </summary>
        private static String FizeSizeUnit(long size)
        {
            string result = "0 BYTES";
            if (size >= 1024)
            {
                decimal kb = (decimal)size / 1024;
                if (kb >= 1024)
                {
                    decimal mb = kb / 1024;
                    if (mb >= 1024)
                    {
                        decimal gb = mb / 1024;
                        result = string.Format("{0:0.00} GB", gb);
                    }
                    else
                        result = string.Format("{0:0.00} MB", mb);
                }
                else
                    result = string.Format("{0:0.00} KB", kb);
            }
            else
                result = string.Format("{0} BYTES", size);
            return result;
        }
        /// <summary>
        /// Get the current amount of disk space remaining on the drive, in
        /// comparison to the minimum base file size setting
        /// </summary>
        /// <param name="filePath">a file path whose drive letter selects the drive</param>
        /// <param name="drive">the drive letter of the particular file system</param>
        /// <param name="FreeSpace">the amount of free space left, in bytes</param>
        /// <param name="MinimumSpace">the configured minimum free space (FreeDiskMinimumGB), in bytes</param>
        public static void GetDiskSpace(string filePath, out string drive, out long FreeSpace, out long MinimumSpace)
        {
            // default the drive to C:\ in case we can't parse the filePath
            string drv = "C";
            if (filePath.Length > 2 && filePath.ElementAt(1) == ':')
            {
                // Got an absolute path Drive so parse it
                // e.g. C:\dir\file.txt
                drv = new string(filePath.ElementAt(0), 1);
            }
            else if (filePath.StartsWith("/"))
            {
                // no drive letters here: the file system's root
                drv = "/";
            }
            drive = drv;   // out parameter

            DriveInfo di = null;
            long freeSpace = 0;
            try
            {
                // If the drive cannot be read, free space stays 0. PerformAction then cancels any
                // transfer with a non-zero file_size.
                di = new DriveInfo(drv);
                freeSpace = di.AvailableFreeSpace;
            }
            catch (Exception) { }

            long minimumBase = 0;
            string tefKeyPath, regKeyPath, appconfigPath;
            string keyValue = EagleConfiguration.GetEconnectEffectiveValue("FreeDiskMinimumGB",
                                                                out tefKeyPath, out regKeyPath, out appconfigPath);

            // An unset or non-numeric FreeDiskMinimumGB parses as 0, so no minimum applies. A
            // value of 2 becomes 2 × 1024³ = 2147483648 bytes.
            long.TryParse(keyValue, out minimumBase);

            FreeSpace = freeSpace;   // out parameter
            MinimumSpace = minimumBase * 1024 * 1024 * 1024; // out parameter, gigabytes in bytes
        }
        /// <summary>
        /// The protocol is matched without case. "FTP" uses FtpWebRequest, and any other value is
        /// taken as SFTP.
        /// </summary>
        public static bool DownloadECDState(IZZService zzs, IZZLog zzLog, ECDStationAcquirePostResponse res, string tempFilePath)
        {
            if (res.protocol.ToUpper() == "FTP")
            {
                // The leading character of the directory becomes "/%2f", an encoded slash, which
                // makes the FTP path absolute from the server root. res.source_directory is
                // changed in place.
                res.source_directory = "/%2f" + res.source_directory.Substring(1);
                return AquireFTP(zzs, zzLog, res.source_directory, res.source_file_name, res.protocol_user, res.protocol_password, tempFilePath);
            }
            else
            {
                string parameterValue, tefKeyPath, regKeyPath, appconfigPath;
                parameterValue = EagleConfiguration.GetEconnectEffectiveValue("FTPTIMEOUT",
                                            out tefKeyPath, out regKeyPath, out appconfigPath);
                int ftpTimeoutSeconds;
                // An unset or non-numeric FTPTIMEOUT leaves the SFTP operation timeout at 0
                // seconds.
                int.TryParse(parameterValue, out ftpTimeoutSeconds);
                return AquireSFTP(zzs, zzLog, res.source_directory, res.source_file_name, res.protocol_user, res.protocol_password, tempFilePath, ftpTimeoutSeconds);
            }
        }

        public static bool AquireFTP(IZZService zzs, IZZLog zzLog, string sourceDirectory, string sourceFile, string userName, string Password, string destFilePath)
        {
            bool fileExists = false;
            try
            {
                string host = new EagleConfiguration().GetFTPHost(FileTransferFactory.ConnectTo.Eagle);
                // Setting DefaultWebProxy to null makes this and every later WebRequest in the
                // process connect directly, without a proxy.
                WebRequest.DefaultWebProxy = null;
                string url = "ftp://" + host + sourceDirectory + "/" + sourceFile;

                Uri uri = new Uri(url);
                FtpWebRequest ftpClient = (FtpWebRequest)WebRequest.Create(uri);
                // Create the Request object
                ftpClient.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpClient.UseBinary = true;
                ftpClient.UsePassive = true;
                // The service-supplied user and password take precedence over the per-host
                // defaults chosen in GetCredentialsForServer.
                NetworkCredential ftpCredential = GetCredentialsForServer(host, userName, Password);
                // associate a network credential object to the client request
                ftpClient.Credentials = ftpCredential;
                ftpClient.Timeout = 30000;
                ftpClient.KeepAlive = false;

                FtpWebResponse response = (FtpWebResponse)ftpClient.GetResponse();
                if (response != null)
                {
                    // Stream the data to the output file path
                    StreamHelper.StreamToFile(response.GetResponseStream(), destFilePath);
                    //close the FTP connection 
                    response.Close();
                    fileExists = true;
                    response = null;
                    ftpClient = null;
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            return fileExists;
        }

        public static bool AquireSFTP(IZZService zzs, IZZLog zzLog, string sourceDirectory, string sourceFile, string userName, string Password, string destFilePath, int ftpTimeoutSeconds)
        {
            bool fileExists = false;
            try
            {
                string host = new EagleConfiguration().GetFTPHost(FileTransferFactory.ConnectTo.Eagle);

                // The host comes from local configuration, not from the service response. Host key
                // checks are handed to FileTransferFactory.CheckHostKey for that host before
                // Connect completes.
                SftpClient sftp = new SftpClient(host, userName, Password);
                sftp.HostKeyReceived += (sender, e) => FileTransferFactory.CheckHostKey(host, e);
                sftp.OperationTimeout = new TimeSpan(0, 0, Convert.ToInt32(ftpTimeoutSeconds));
                sftp.Connect();
                // SFTP paths use forward slashes, so the directory and file name are joined with
                // "/" rather than Path.Combine.
                string remoteFileName = sourceDirectory + @"/" + sourceFile;
                using (var fileStream = System.IO.File.OpenWrite(destFilePath))
                {
                    sftp.DownloadFile(remoteFileName, fileStream);
                    fileStream.Close();
                    sftp.Disconnect();
                    fileExists = true;
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            return fileExists;
        }

        /// <summary>
        /// Picks default credentials by host. A fixed set of transfer hosts takes the user from
        /// TRIADCRT/Debug2 and the password from TRIADCRT/Debug3. Debug3 falls back to Debug1 and
        /// then to a built-in value. Every other host gets the eConnectftp user and a built-in
        /// password.
        /// </summary>
        public static NetworkCredential GetCredentialsForServer(string host, string userName, string Password)
        {
            NetworkCredential ftpCredentials = null;
            string tlsUser = "";
            string tlsPassword = "";

            if (host == "203.0.113.2" || host.ToUpper() == "XFER1.EXAMPLE" || host.ToUpper() == "XFER2.EXAMPLE" || host.ToUpper() == "XFERLNX.EXAMPLE" || host.ToUpper() == "XFERLNX2.EXAMPLE")
            {
                tlsUser = new EagleConfiguration().Get3appsValue("TRIADCRT", "Debug2", "test");
                
            }
            else if (host == "203.0.113.229")
            {
                tlsUser = "eConnectftp";
            }
            else
            {
                tlsUser = "eConnectftp";
            }

            if (host == "203.0.113.2" || host.ToUpper() == "XFER1.EXAMPLE" || host.ToUpper() == "XFER2.EXAMPLE" || host.ToUpper() == "XFERLNX.EXAMPLE" || host.ToUpper() == "XFERLNX2.EXAMPLE")
            {
                tlsPassword = new EagleConfiguration().Get3appsValue("TRIADCRT", "Debug3",
                                                         new EagleConfiguration().Get3appsValue("TRIADCRT", "Debug1",
                                                                                   "<DEBUG_FTP_PASSWORD>"));
            }
            else
            {
                tlsPassword = "<FTP_PASSWORD>";
            }

            // A non-empty userName or Password overrides its default on its own, so a service can
            // send just one of the two.
            if (!string.IsNullOrEmpty(userName))
            {
                tlsUser = userName;
            }
            if (!string.IsNullOrEmpty(Password))
            {
                tlsPassword = Password;
            }
            ftpCredentials = new NetworkCredential(tlsUser, tlsPassword);
            return ftpCredentials;
        }

        /// <summary>
        /// Always false: the task keeps no running state, since the actions run synchronously in
        /// the static methods.
        /// </summary>
        public override bool IsRunning()
        {
            return false;
        }

        /// <summary>
        /// Nothing to cancel; the static actions run to completion on the thread that calls them.
        /// </summary>
        public override void Cancel()
        {
        }
    }
}
