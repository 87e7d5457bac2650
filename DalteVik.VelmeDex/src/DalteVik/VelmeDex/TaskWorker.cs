/*
 * Drives the station side of the server's install queue. DoWork fetches the queue, replaces the
 * local entries with the server's list and works each due entry through RunEntry, which runs
 * Install or Patch and then Complete. Each step reloads and saves LocalQueue.json instead of
 * holding the queue in memory, so in_progress and the remaining entries survive a crash or reboot.
 * Settings.ini is written by ProcessSettingEntries and read by GetSettingsInt and DoStatusUpdate.
 * The _rebootReason field is how Install tells the DoWork loop to stop and restart Windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using DalteVik.Catapult;
using DalteVik.CommonLibrary;
using DalteVik.Helper;
using Newtonsoft.Json;
using Org.Mentalis.Utilities;
using Renci.SshNet;

namespace DalteVik.VelmeDex
{
    /// <summary>
    /// Does the server work queue: gets the queue, then accepts, downloads, installs (or patches)
    /// and completes each entry that is due, and reports the station's status and software folders.
    /// The local copy of the queue, and the entry in progress, are kept in the product data folder
    /// (LocalQueue.json); the server's settings in Settings.ini beside it.
    /// </summary>
    public class TaskWorker
    {
        /// <summary>
        /// Sent to the server as the transfer protocols the station accepts. Download treats "SFTP"
        /// in any case as SFTP and every other value as FTP.
        /// </summary>
        const string Protocols = "ftp;sftp";

        private IZZService _zzs;
        private IZZLog _zzLog;
        private IManifestHeler _manifestHelper;
        private string _rebootReason; // set when the install asks for a reboot: no entry is worked after it

        public TaskWorker(IZZService zzs, IZZLog zzLog, IManifestHeler manifestHelper)
        {
            _zzs = zzs;
            _zzLog = zzLog;
            _manifestHelper = manifestHelper;
        }

        #region Settings

        static string SettingsFile
        {
            get { return Path.Combine(PathHelper.GetProductDataPath(), "Settings.ini"); }
        }

        /// <summary>
        /// Keeps the settings the server sent (SettingsGET, InfoPUT) and adds them to values.
        /// </summary>
        public static void ProcessSettingEntries(Setting_Entry[] entries, Dictionary<string, string> values, string requestAPI)
        {
            if (entries == null)
                return;
            foreach (Setting_Entry entry in entries)
            {
                // Null entries and entries with no id are skipped. A repeated id overwrites the
                // earlier value, both in values and in the file.
                if (entry == null || string.IsNullOrEmpty(entry.setting_id))
                    continue;
                values[entry.setting_id] = entry.setting_value ?? string.Empty;
                IniHelper.WriteIniFileString(SettingsFile, "Settings", entry.setting_id, values[entry.setting_id]);
                // The Source section records the request name followed by the local time in
                // yyyy-MM-dd HH:mm:ss form. Its presence is what GetSettingsValue uses to tell
                // whether a setting was sent, so a setting sent with an empty value still counts
                // as set.
                IniHelper.WriteIniFileString(SettingsFile, "Source", entry.setting_id, requestAPI + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        public static string GetSettingsValue(string name)
        {
            string responseCode, responseText, details;
            return GetSettingsValue(name, out responseCode, out responseText, out details);
        }

        /// <summary>
        /// A setting the server sent, empty when it never did; responseCode is "0" when it is set
        /// ("1" when not), and details tell which request brought it and when.
        /// </summary>
        public static string GetSettingsValue(string name, out string responseCode, out string responseText, out string details)
        {
            details = IniHelper.GetIniFileString(SettingsFile, "Source", name, string.Empty);
            // Whether a setting is set is decided from the Source section, not the value. A
            // setting sent as empty gives code "0" and an empty result, while one never sent gives
            // "1" and also an empty result.
            bool set = !string.IsNullOrEmpty(details);
            responseCode = set ? "0" : "1";
            responseText = set ? "OK" : "Setting " + name + " was not sent by the server";
            return IniHelper.GetIniFileString(SettingsFile, "Settings", name, string.Empty);
        }

        static int GetSettingsInt(string name, int defaultValue)
        {
            int value;
            // Unset or non-numeric values fall back to the default. For example, a CheckInSeconds
            // of "abc" or one never sent gives 300, while "0" gives 0.
            return int.TryParse(GetSettingsValue(name), out value) ? value : defaultValue;
        }

        #endregion

        #region Local queue

        class LocalQueue
        {
            /// <summary>
            /// -1 means no entry is in progress. The fields are public so Json.NET can read and
            /// write them.
            /// </summary>
            public int in_progress = -1;
            public List<QueueGetResponse.Queue_Entry> entries = new List<QueueGetResponse.Queue_Entry>();

            static string FileName
            {
                get { return Path.Combine(PathHelper.GetProductDataPath(), "LocalQueue.json"); }
            }

            public static bool Exists
            {
                get { return File.Exists(FileName); }
            }

            public static LocalQueue Load()
            {
                try
                {
                    // A missing file, a file holding JSON null, or one that cannot be read or
                    // parsed all give an empty queue. Read errors are logged, not thrown, and the
                    // next Save overwrites the bad file.
                    if (Exists)
                        return JsonConvert.DeserializeObject<LocalQueue>(File.ReadAllText(FileName)) ?? new LocalQueue();
                }
                catch (Exception ex)
                {
                    EagleLog.Write(ex);
                }
                return new LocalQueue();
            }

            public void Save()
            {
                // Overwrites the whole file and does not catch errors, so a failed write reaches
                // the caller.
                File.WriteAllText(FileName, JsonConvert.SerializeObject(this));
            }
        }

        /// <summary>
        /// The queue sequence being worked on, "-1" when none.
        /// </summary>
        public static string GetLocalItemInProgress()
        {
            return LocalQueue.Load().in_progress.ToString();
        }

        public static int GetNumberOfScheduledEntries()
        {
            return LocalQueue.Load().entries.Count;
        }

        public static QueueGetResponse.Queue_Entry GetFirstScheduledEntry()
        {
            // Returns null when the local queue is empty.
            return LocalQueue.Load().entries.OrderBy(e => e.scheduled_datetime).FirstOrDefault();
        }

        /// <summary>
        /// The local queue's sequences, comma separated; empty when it is empty.
        /// </summary>
        public static string GetLocalQueueForStatus()
        {
            // For example, entries with sequences 7 and 12 give "7,12".
            return string.Join(",", LocalQueue.Load().entries.Select(e => e.queue_sequence.ToString()));
        }

        #endregion

        /// <summary>
        /// Sends the station's status, then lists its software folders to the server.
        /// </summary>
        public void DoStatusUpdate()
        {
            int checkInSeconds = GetSettingsInt("CheckInSeconds", 300);
            // SECONDSMAXINFOPUT defaults to 0. IGNOREINFOPUT is passed as raw text, which is empty
            // when the server never sent it.
            ZZServiceProvider.SendStatus(_zzs, _zzLog, false, GetSettingsInt("SECONDSMAXINFOPUT", 0), GetSettingsValue("IGNOREINFOPUT"));
            // The same CheckInSeconds value, 300 by default, goes to both the new-software and the
            // current-software reports.
            ZZServiceProvider.SendNewSoft(_zzs, _zzLog, checkInSeconds);
            ZZServiceProvider.SendCurSoft(_zzs, _zzLog, checkInSeconds);
        }

        /// <summary>
        /// Gets the queue (the whole queue again when there is no local copy), then works each
        /// entry that is due, in the order of its schedule, until an install asks for a reboot.
        /// </summary>
        public void DoWork()
        {
            // A full reload is requested only when no local queue file exists, for example on the
            // first run.
            bool reload = !LocalQueue.Exists;
            QueueGetResponse response = ZZServiceProvider.QueueGet(_zzs, _zzLog, reload, GetSettingsInt("CheckInSeconds", 300));
            LocalQueue queue = LocalQueue.Load();
            // On a null or error response, the entries saved by an earlier run are worked instead.
            // On success, the server's list replaces the local entries with nulls dropped, and
            // in_progress is kept from the file.
            if (response != null && !response.error)
            {
                queue.entries = (response.queue_entries ?? new QueueGetResponse.Queue_Entry[0]).Where(e => e != null).ToList();
                queue.Save();
            }

            // The sorted list is copied once. Complete edits its own freshly loaded copy of the
            // file, so removals do not change this loop. Entries with equal times keep the
            // server's order.
            foreach (QueueGetResponse.Queue_Entry entry in queue.entries.OrderBy(e => e.scheduled_datetime).ToList())
            {
                // Entries scheduled in the future are skipped but stay in the local queue for a
                // later run.
                if (entry.scheduled_datetime > DateTime.Now)
                    continue;
                try
                {
                    RunEntry(entry);
                }
                catch (Exception ex)
                {
                    EagleLog.Write(ex);
                    _zzLog.ErrorLog("Queue entry " + entry.queue_sequence + " failed: " + ex.Message);
                    // Any exception while working an entry marks it Failed on the server and
                    // removes it locally, so a failing entry is not retried on later runs.
                    Complete(entry, QueueEntryStatus.Failed);
                }
                // Checked after each entry has been completed and removed locally, so the entry
                // that asked for the reboot is not worked again afterwards.
                if (_rebootReason != null)
                {
                    Reboot(_rebootReason);
                    break;
                }
            }
        }

        private void RunEntry(QueueGetResponse.Queue_Entry entry)
        {
            // Saved before the accept post, so the file shows which entry was being worked if the
            // process stops midway.
            SetInProgress(entry.queue_sequence);
            QueueAcceptPostResponse accept = ZZServiceProvider.QueueAcceptPost(_zzs, _zzLog, entry.queue_sequence, false);
            if (accept == null || accept.error)
            {
                // not accepted now: the entry stays in the queue for the next run
                SetInProgress(-1);
                return;
            }
            // A cancel flag from either the accept response or the queue entry itself ends the
            // entry as CancelCompleted without any download.
            if (accept.cancel_requested || entry.cancel_requested)
            {
                Complete(entry, QueueEntryStatus.CancelCompleted);
                return;
            }

            _zzLog.AuditLog("Queue entry " + entry.queue_sequence + " " + entry.queue_action + " product " + entry.product_id + " " + entry.product_version);
            // Only an action of "patch", in any case, takes the patch path. Every other action,
            // including an empty one, is installed.
            if (string.Equals(entry.queue_action, "patch", StringComparison.OrdinalIgnoreCase))
                Complete(entry, Patch(entry));
            else
                Complete(entry, Install(entry));
        }

        private void SetInProgress(int queueSequence)
        {
            LocalQueue queue = LocalQueue.Load();
            queue.in_progress = queueSequence;
            queue.Save();
        }

        /// <summary>
        /// Posts the entry's end (an entry already posted as rebooting is not completed) and takes it
        /// out of the local queue.
        /// </summary>
        private void Complete(QueueGetResponse.Queue_Entry entry, QueueEntryStatus status)
        {
            // A Rebooting entry was already reported through QueueRebootingPost in Install, so no
            // completion is posted, but it is still removed locally and in_progress is reset.
            if (status != QueueEntryStatus.Rebooting)
            {
                ZZServiceProvider.QueueCompletePost(_zzs, _zzLog, entry.queue_sequence, status);
                _zzLog.AuditLog("Queue entry " + entry.queue_sequence + " completed: " + status);
            }
            LocalQueue queue = LocalQueue.Load();
            queue.entries.RemoveAll(e => e.queue_sequence == entry.queue_sequence);
            queue.in_progress = -1;
            queue.Save();
        }

        private void WriteCurrentAction(string action, QueueGetResponse.Queue_Entry entry)
        {
            // The count is read from the file and still includes the current entry, because that
            // entry is removed only in Complete.
            CurrentActionHelper.WriteCurrentAction(action, entry.queue_sequence, entry.product_id, entry.product_version,
                GetNumberOfScheduledEntries().ToString(), entry.queue_action);
        }

        /// <summary>
        /// Downloads the entry's file into newsoft, runs its installer, and moves it to cursoft once
        /// it has installed. The server may ask for a reboot instead of the install, for the POS
        /// programs to be closed before it, or for a reboot after it.
        /// </summary>
        private QueueEntryStatus Install(QueueGetResponse.Queue_Entry entry)
        {
            FileAquirePostResponse acquire = ZZServiceProvider.FileAquirePost(_zzs, _zzLog, entry.queue_sequence, entry.product_id, entry.product_version, Protocols);
            if (acquire == null || acquire.error)
                return QueueEntryStatus.Failed;
            if (acquire.cancel_requested)
                return QueueEntryStatus.CancelCompleted;

            WriteCurrentAction("Downloading", entry);
            // file_name is used when present, with source_file_name as the fallback. GetFileName
            // drops any directory part, so "pkg/setup.msi" is saved as setup.msi in newsoft.
            string file = Path.Combine(PathHelper.GetNewSoftPath(), Path.GetFileName(acquire.file_name ?? acquire.source_file_name));
            if (!Download(acquire.protocol, acquire.protocol_user, acquire.protocol_password, acquire.source_directory, acquire.source_file_name,
                file, acquire.file_size, acquire.file_md5_hash))
                return QueueEntryStatus.Failed;

            WriteCurrentAction("Installing", entry);
            FileInstallPostResponse install = ZZServiceProvider.FileInstallPost(_zzs, _zzLog, entry.queue_sequence, entry.product_id, entry.product_version);
            if (install == null || install.error)
                return QueueEntryStatus.Failed;
            if (install.cancel_requested)
                return QueueEntryStatus.CancelCompleted;
            // A reboot-before request wins over kill_before and the install itself. The downloaded
            // file stays in newsoft.
            if (install.reboot_before)
            {
                ZZServiceProvider.QueueRebootingPost(_zzs, _zzLog, entry.queue_sequence);
                _rebootReason = "before installing " + Path.GetFileName(file);
                return QueueEntryStatus.Rebooting;
            }
            if (install.kill_before)
                CloseEagleApps();
            // A second MD5 check against the install response's hash, made only when that hash is
            // given. A mismatch returns FailInvalid and leaves the file in newsoft.
            if (!string.IsNullOrEmpty(install.file_md5_hash) && !HasMd5(file, install.file_md5_hash))
                return QueueEntryStatus.FailInvalid;

            string program = file;
            // The arguments are the installer text after its first space, so "setup.exe /S /v"
            // gives "/S /v". The program run is always the downloaded file, and the installer's
            // first word is not used. With no installer text, or text without a space, the
            // arguments are "/install /quiet /norestart".
            string arguments = string.IsNullOrEmpty(install.installer) || install.installer.IndexOf(' ') < 0
                ? "/install /quiet /norestart"
                : install.installer.Substring(install.installer.IndexOf(' ') + 1);
            // An .msi file is run through msiexec. Only when the installer text is empty are the
            // arguments replaced with a quiet install of the file. Otherwise the arguments chosen
            // above go to msiexec unchanged.
            if (Path.GetExtension(file).ToUpper() == ".MSI")
            {
                program = "msiexec";
                if (string.IsNullOrEmpty(install.installer))
                    arguments = "/qn /i \"" + file + "\" REBOOT=ReallySuppress";
            }

            QueueEntryStatus status = RunInstaller(program, arguments, install.fail_after_minutes);
            if (status == QueueEntryStatus.Completed)
            {
                // Only a Completed install moves the file. It replaces any file of the same name
                // in cursoft, while failed or stopped installs leave it in newsoft.
                string installed = Path.Combine(PathHelper.GetCurSoftPath(), Path.GetFileName(file));
                if (File.Exists(installed))
                    File.Delete(installed);
                File.Move(file, installed);
                // This only records the reason. DoWork reboots after Complete has posted
                // Completed.
                if (install.reboot_after)
                    _rebootReason = "after installing " + Path.GetFileName(file);
            }
            return status;
        }

        private void CloseEagleApps()
        {
            List<ProcessKillResult> results = new ProcessKiller().CloseEagleApps(true);
            // An empty result logs one message saying nothing was terminated. Otherwise each
            // process gets one local log line and one audit line with its outcome.
            if (results.Count == 0)
            {
                EagleLog.Write("%%% No Eagle tasks to terminate %%%", EagleLog.LogEntryType.Information);
                _zzLog.AuditLog("%%% No Eagle tasks to terminate %%%");
            }
            foreach (ProcessKillResult result in results)
            {
                string message = string.Format("%%% Terminate Eagle {0} {1} - {2} %%%", result.type, result.name, result.isKilled ? "Successed" : "Failed");
                EagleLog.Write(message, EagleLog.LogEntryType.Information);
                _zzLog.AuditLog(message);
            }
        }

        private void Reboot(string reason)
        {
            // Logged both locally and to the server's audit log before the restart is requested.
            string message = "%%% Rebooting Station " + reason + " %%%";
            EagleLog.Write(message, EagleLog.LogEntryType.Information);
            _zzLog.AuditLog(message);
            WindowsController.ExitWindows(RestartOptions.Reboot, true);
        }

        /// <summary>
        /// Downloads the patch, unpacks it when it is a zip, and applies it with PatchExecutor.
        /// The patch number is the entry's command.
        /// </summary>
        private QueueEntryStatus Patch(QueueGetResponse.Queue_Entry entry)
        {
            int patchNumber;
            // A non-numeric command leaves patchNumber at 0, and that value is still posted to the
            // server.
            int.TryParse(entry.command, out patchNumber);
            ClientPatchPostResponse patch = ZZServiceProvider.ClientPatchPost(_zzs, _zzLog, entry.queue_sequence, patchNumber, Protocols);
            if (patch == null || patch.error)
                return QueueEntryStatus.Failed;
            if (patch.cancel_requested)
                return QueueEntryStatus.CancelCompleted;

            WriteCurrentAction("Downloading", entry);
            // Each patch number gets its own temp folder, for example patch-42. Any earlier folder
            // of that name is deleted first, so old files cannot mix with the new patch.
            string folder = Path.Combine(PathHelper.GetProductTempPath(), "patch-" + patchNumber);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Path.GetFileName(patch.file_name ?? patch.source_file_name));
            if (!Download(patch.protocol, patch.protocol_user, patch.protocol_password, patch.source_directory, patch.source_file_name,
                file, patch.file_size, patch.file_md5_hash))
                return QueueEntryStatus.Failed;
            if (Path.GetExtension(file).ToUpper() == ".ZIP")
            {
                // The zip is unpacked beside itself and then deleted, so PatchExecutor sees only
                // the unpacked contents. Any other file type is left as downloaded.
                ZipFile.ExtractToDirectory(file, folder);
                File.Delete(file);
            }

            WriteCurrentAction("Installing", entry);
            PatchExecutor executor = new PatchExecutor(folder);
            // Each line PatchExecutor reports is sent to the audit log, prefixed with the patch
            // number.
            executor.LogEntry += (sender, e) => _zzLog.AuditLog("Patch " + patchNumber + ": " + e.LogLine);
            return executor.Execute() ? QueueEntryStatus.Completed : QueueEntryStatus.Failed;
        }

        /// <summary>
        /// Takes a transfer token, downloads the file over the protocol the server named, gives the
        /// token back and checks the file's size and MD5; a file that fails the check is deleted.
        /// </summary>
        private bool Download(string protocol, string user, string password, string sourceDirectory, string sourceFile,
            string file, long size, string md5)
        {
            // Without a token no transfer is attempted and the download fails.
            TransferTokenGetResponse token = ZZServiceProvider.TransferTokenGet(_zzs, _zzLog);
            if (token == null || token.error)
                return false;

            // The host comes from the local configuration, not from the server's response.
            string host = new EagleConfiguration().GetFTPHost(FileTransferFactory.ConnectTo.Eagle);
            // For example, directory "/pkg/" and file "a.msi" give "/pkg/a.msi", and a null
            // directory gives "/a.msi". The FTP branch strips the leading slash, giving
            // "pkg/a.msi".
            string remote = (sourceDirectory ?? string.Empty).TrimEnd('/') + "/" + sourceFile;
            Stopwatch watch = Stopwatch.StartNew();
            bool downloaded = false;
            try
            {
                if (string.Equals(protocol, "SFTP", StringComparison.OrdinalIgnoreCase))
                {
                    using (SftpClient sftp = new SftpClient(host, user, password))
                    using (FileStream stream = File.Create(file))
                    {
                        // Every host key received during Connect is passed to
                        // FileTransferFactory.CheckHostKey.
                        sftp.HostKeyReceived += (sender, e) => FileTransferFactory.CheckHostKey(host, e);
                        sftp.Connect();
                        sftp.DownloadFile(remote, stream);
                        sftp.Disconnect();
                    }
                    downloaded = true;
                }
                else
                {
                    downloaded = new FileTransferFtp(host, new NetworkCredential(user, password)).DownloadFile(remote.TrimStart('/'), file);
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            // The token is given back whether the transfer worked or not, since transfer
            // exceptions are caught and logged above.
            ZZServiceProvider.TransferTokenPut(_zzs, _zzLog, token.transfer_token);

            // The file must exist, match the expected size exactly and match the MD5. Otherwise
            // any partial or wrong file is deleted so it cannot be installed.
            if (!downloaded || !File.Exists(file) || new FileInfo(file).Length != size || !HasMd5(file, md5))
            {
                _zzLog.ErrorLog("Download of " + remote + " failed or did not match its size and MD5");
                if (File.Exists(file))
                    File.Delete(file);
                return false;
            }
            // The elapsed time covers the transfer, the token return and the hash check, because
            // the stopwatch starts after the token is taken and is read only here.
            ZZServiceProvider.SetDownloadInfo(sourceFile, size, watch.ElapsedMilliseconds);
            return true;
        }

        private static bool HasMd5(string file, string md5)
        {
            // The hashes are compared case-insensitively, so an upper-case and a lower-case hex
            // string of the same hash match.
            using (FileStream stream = File.OpenRead(file))
                return string.Equals(HashHelper.GetMd5Hash(stream), md5, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Waits failAfterMinutes at most (0: without limit); an installer that takes longer is
        /// stopped.
        /// </summary>
        private QueueEntryStatus RunInstaller(string program, string arguments, int failAfterMinutes)
        {
            EagleLog.Write("%%% Command Line = (" + program + " " + arguments + ") %%%", EagleLog.LogEntryType.Information);
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                // For example, 10 minutes waits 600000 ms, while 0 or a negative value waits
                // without limit. A process still running at the timeout is killed and reported as
                // InstallationTerminated.
                if (!process.WaitForExit(failAfterMinutes > 0 ? failAfterMinutes * 60000 : -1))
                {
                    process.Kill();
                    return QueueEntryStatus.InstallationTerminated;
                }
                // Any non-zero exit code, such as 1 or 3010, counts as Failed.
                return process.ExitCode == 0 ? QueueEntryStatus.Completed : QueueEntryStatus.Failed;
            }
        }
    }
}
