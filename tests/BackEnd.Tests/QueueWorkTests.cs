/*
 * Tests of the queue sync task and TaskWorker against the test queue and FTP servers. Each test
 * writes the server's data file with settings and queue entries, then runs GetSettings. Most tests
 * also delete LocalQueue.json so that no queue left by an earlier test carries over. The test then
 * runs TaskZZQueueSync or a TaskWorker and checks the server log, files under the newsoft and
 * cursoft folders, and the worker's static queue state. Outside programs such as msiexec are found
 * first in stubs/bin, and the asserts read the command lines those programs ran from the file
 * named by OUTSIDE_PROGRAM_LOG.
 */
using System;
using System.IO;
using DalteVik.BusinessObject;
using DalteVik.Catapult;
using DalteVik.Helper;
using DalteVik.Task;
using DalteVik.VelmeDex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("servers")]
    public class QueueWorkTests
    {
        readonly Servers _servers;

        public QueueWorkTests(Servers servers)
        {
            _servers = servers;
        }

        // As the scheduled SettingsGet task does; CheckInSeconds 0 lets every DoWork get the queue.
        static void GetSettings()
        {
            // No install is under way: the queue is got only then.
            File.Delete(PathHelper.GetCurrentActionFileName());
            // Sends a SettingsGET and keeps the server's settings locally; later queue syncs read
            // CheckInSeconds from them.
            new TaskZZSettingsGet(new boTaskListEntry { TaskName = TaskZZSettingsGet.TaskName }).DoWork();
        }

        /// <summary>
        /// An install entry that is already due, scheduled for 2020-01-01, whose package is fetched
        /// by FTP from /pub as user backend. Tests add reboot_before, reboot_after or kill_before
        /// under "file".
        /// </summary>
        static JObject Entry(int sequence, int product, string name)
        {
            return new JObject
            {
                ["queue_sequence"] = sequence, ["queue_status"] = 1, ["scheduled_datetime"] = "2020-01-01T00:00:00",
                ["queue_action"] = "install", ["product_id"] = product, ["product_version"] = "1.0",
                ["file"] = new JObject { ["protocol"] = "FTP", ["user"] = "backend", ["password"] = "backend", ["directory"] = "/pub", ["name"] = name }
            };
        }

        [Fact]
        public void QueueSyncInstallsEachEntryAndFailsTheOneWhoseFileIsMissing()
        {
            // The GUID makes each run's package content different.
            File.WriteAllText(Path.Combine(_servers.FtpRoot, "pub", "pos-1.0.msi"), "package " + Guid.NewGuid());
            _servers.SetData(new JObject
            {
                ["settings"] = new JObject { ["CheckInSeconds"] = "0" },
                ["queue"] = new JArray(Entry(201, 104, "missing-1.0.msi"), Entry(202, 105, "pos-1.0.msi"))
            });
            GetSettings();
            File.Delete(Path.Combine(PathHelper.GetProductDataPath(), "LocalQueue.json"));
            // A longer file of the same name left in newsoft is replaced whole.
            File.WriteAllText(Path.Combine(PathHelper.GetNewSoftPath(), "pos-1.0.msi"), new string('s', 200));
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            // Environment variables set here stay for the rest of this test process, so later
            // tests inherit the log path and the PATH prefix.
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Run.Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));

            boTaskListEntry task = new boTaskListEntry { TaskName = TaskZZQueueSync.TaskName, ParameterObjectString = new boParamZZQueueSync().ToString() };
            new TaskZZQueueSync(task).DoWork();

            string log = _servers.ServerLog();
            Assert.True(log.Contains("request=QueueReloadGET"), log);
            // The missing file gives 201 the status 9800, yet processing goes on, and 202
            // completes with 9000.
            Assert.Contains("queue entry 201 9800", log);
            Assert.Contains("queue entry 202 9000", log);
            // The package is copied into the cursoft folder after it is installed.
            string installed = Path.Combine(PathHelper.GetCurSoftPath(), "pos-1.0.msi");
            Assert.True(File.Exists(installed));
            // Exactly one outside-program line: only the package that was present ran, installed
            // quietly from newsoft with the reboot suppressed.
            Assert.Equal(new[] { "msiexec /qn /i " + Path.Combine(PathHelper.GetNewSoftPath(), "pos-1.0.msi") + " REBOOT=ReallySuppress" }, Run.Lines(outside));
            // "-1" means no item is in progress, and no scheduled entries remain after both were
            // handled.
            Assert.Equal("-1", TaskWorker.GetLocalItemInProgress());
            Assert.Equal(0, TaskWorker.GetNumberOfScheduledEntries());
        }

        [Fact]
        public void QueueSyncRebootsBeforeOrAfterAnInstallAsTheServerAsks()
        {
            File.WriteAllText(Path.Combine(_servers.FtpRoot, "pub", "pos-1.0.msi"), "package " + Guid.NewGuid());
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Run.Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            boTaskListEntry task = new boTaskListEntry { TaskName = TaskZZQueueSync.TaskName, ParameterObjectString = new boParamZZQueueSync().ToString() };

            // Rebooting before the install: no install, and the entry after it waits for the next run.
            JObject before = Entry(211, 107, "pos-1.0.msi");
            // The flag sits inside the entry's "file" object, beside the download details.
            before["file"]["reboot_before"] = true;
            _servers.SetData(new JObject { ["settings"] = new JObject { ["CheckInSeconds"] = "0" }, ["queue"] = new JArray(before, Entry(212, 108, "pos-1.0.msi")) });
            GetSettings();
            File.Delete(Path.Combine(PathHelper.GetProductDataPath(), "LocalQueue.json"));
            new TaskZZQueueSync(task).DoWork();
            string log = _servers.ServerLog();
            Assert.Contains("queue entry 211 rebooting", log);
            Assert.Contains("request=LogAuditPUT|log_message=%%% Rebooting Station before installing pos-1.0.msi %%%", log);
            Assert.DoesNotContain("queue entry 212", log);
            // No log file at all shows that no outside program was started.
            Assert.False(File.Exists(outside));
            // Entry 212 stays in the local queue for the next run.
            Assert.Equal("212", TaskWorker.GetLocalQueueForStatus());
            Assert.Equal("-1", TaskWorker.GetLocalItemInProgress());

            // Closing the POS programs before the install and rebooting after it.
            JObject after = Entry(213, 109, "pos-1.0.msi");
            after["file"]["kill_before"] = true;
            after["file"]["reboot_after"] = true;
            _servers.SetData(new JObject { ["settings"] = new JObject { ["CheckInSeconds"] = "0" }, ["queue"] = new JArray(after) });
            GetSettings();
            // LocalQueue.json is not deleted here, and the status check above expects entry 212 to
            // be in it.
            new TaskZZQueueSync(task).DoWork();
            log = _servers.ServerLog();
            // kill_before is logged even when no tasks are running to end.
            Assert.Contains("log_message=%%% No Eagle tasks to terminate %%%", log);
            // Still a single line, because the first part of the test ran no program; only entry
            // 213's install is logged.
            Assert.Single(Run.Lines(outside));
            // The reboot log line must come after the completion, and the search starts from the
            // completion's index.
            int completed = log.IndexOf("queue entry 213 9000");
            Assert.True(completed > 0, log);
            Assert.True(log.IndexOf("log_message=%%% Rebooting Station after installing pos-1.0.msi %%%", completed) > 0, log);
        }

        [Fact]
        public void AFutureEntryWaitsInTheLocalQueueAndTheStatusSaysWaiting()
        {
            JObject later = Entry(301, 106, "later-1.0.msi");
            // Tomorrow in the sortable "s" format and local time, so the entry is not yet due.
            later["scheduled_datetime"] = DateTime.Now.AddDays(1).ToString("s");
            _servers.SetData(new JObject { ["settings"] = new JObject { ["CheckInSeconds"] = "0", ["SECONDSMAXINFOPUT"] = "0" }, ["queue"] = new JArray(later) });
            GetSettings();
            File.Delete(Path.Combine(PathHelper.GetProductDataPath(), "LocalQueue.json"));
            EagleTcp tcp;
            Assert.True(ConnectionHelper.Connect(out tcp));
            IZZService zzs = ServiceFactory.GetService(tcp);
            // Driven directly, without the task wrapper; DoWork fetches the queue and keeps the
            // future entry local.
            TaskWorker worker = new TaskWorker(zzs, new ZZLog(zzs), new ManifestHelper());
            worker.DoWork();
            Assert.Equal("301", TaskWorker.GetLocalQueueForStatus());
            Assert.Equal("-1", TaskWorker.GetLocalItemInProgress());
            Assert.Equal(301, TaskWorker.GetFirstScheduledEntry().queue_sequence);

            // The InfoPUT reports activity "waiting" with local_queue 301 and no sequence in
            // progress, and the same word becomes the current action.
            worker.DoStatusUpdate();
            tcp.Disconnect();
            Assert.Contains("request=InfoPUT|activity=waiting|local_queue=301|queue_sequence=-1|", _servers.ServerLog());
            Assert.Equal("waiting", CurrentActionHelper.getCurrentAction());
            // The entry was never started.
            Assert.DoesNotContain("queue entry 301", _servers.ServerLog());
        }

        [Fact]
        public void SettingsFromTheServerAreKeptAndReadBack()
        {
            _servers.SetData(new JObject { ["settings"] = new JObject { ["SECONDSMAXINFOPUT"] = "900" }, ["queue"] = new JArray() });
            GetSettings();
            string code, text, details;
            // A key the server sent returns its value, code "0" and details that start with
            // SettingsGET. An unknown key returns "" with code "1".
            Assert.Equal("900", TaskWorker.GetSettingsValue("SECONDSMAXINFOPUT", out code, out text, out details));
            Assert.Equal("0", code);
            Assert.StartsWith("SettingsGET", details);
            Assert.Equal("", TaskWorker.GetSettingsValue("NeverSent", out code, out text, out details));
            Assert.Equal("1", code);
        }

        [Fact]
        public void EncryptedProtocolOneCarriesAChunkedRequestAndReply()
        {
            // A 9000-character setting makes the reply long, and 5000 characters of padding make
            // the request long; the asserts check that both arrive whole.
            _servers.SetData(new JObject { ["settings"] = new JObject { ["Long"] = new string('x', 9000) }, ["queue"] = new JArray() });
            EagleTcp tcp = new EagleTcp();
            string status, code, flag;
            // status doubles as the assertion message, so a failed connect shows why.
            Assert.True(tcp.Connect("127.0.0.1", Servers.QueuePort, false, true, false, out status, out code, out flag), status);
            // Connecting again keeps the connection and the protocol it agreed.
            Assert.True(tcp.Connect("127.0.0.1", Servers.QueuePort, false, true, false, out status, out code, out flag), status);
            string response, preamble;
            string request = "system_id=test|request=SettingsGET|padding=" + new string('p', 5000);
            Assert.True(ServiceFactory.GetService(tcp).Transmit(request, out response, false, AvailableCommands.Queue, out preamble));
            tcp.Disconnect();
            Assert.Contains("\"setting_value\":\"" + new string('x', 9000) + "\"", response);
            Assert.Contains("padding=" + new string('p', 5000), _servers.ServerLog());
        }
    }
}
