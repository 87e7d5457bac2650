/*
 * Runs the built task service under mono-service and drives it through its command channel, then
 * checks the task list, the configuration, the outside-program log and the service's log file. The
 * service acts on its own threads, so every check polls with WaitUntil. Log checks read only the
 * bytes appended since an offset taken before the start. Another test runs the command channel,
 * WorkerLoopSocket, on its own. A third starts a pin pad program on a file path and checks that
 * the service writes the pad's data into the configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("servers")]
    public class ServiceTests
    {
        readonly Servers _servers;

        public ServiceTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the test read while the service holds the log open for writing;
        /// seeking to start returns only what this run appended.
        /// </summary>
        static string Written(string log, long start)
        {
            using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Checks every 100 ms, seconds × 10 times: 30 seconds give 300 checks. It returns false
        /// rather than throwing, so each caller asserts with its own message.
        /// </summary>
        static bool WaitUntil(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Reloads the task list from disk on every call, so it sees the service's saves; null when
        /// no user task has that name.
        /// </summary>
        static boTaskListEntry UserTask(string name)
        {
            boTaskList list = new boTaskList();
            list.Load("client", PathHelper.GetClientId());
            return list.GetAll().FirstOrDefault(e => e.TaskName == name && e.TaskType == boTaskListEntry.TaskTypeEnum.User);
        }

        static void Send(string action, boTaskListEntry entry)
        {
            boTaskListMessage message = new boTaskListMessage { Action = action, TaskListEntryString = entry.ToString() };
            // The service answers "OK" once it has received a message.
            Assert.Equal("OK", SocketHelper.SocketTalker(message.ToString()));
        }

        static ProcessStartInfo ServiceStart()
        {
            // A fresh lock file for each start, so mono-service does not find a lock from an
            // earlier start.
            string lockFile = Path.Combine(Run.NewFolder(), "service.lock");
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "--debug -l:\"" + lockFile + "\" \"" + Path.Combine(Run.Root, "bin", "eConnectTaskService.exe") + "\"") { UseShellExecute = false };
            // MONO_IOMAP=all makes Mono map file paths case-insensitively and accept backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return info;
        }

        static void StopService(Process service)
        {
            // SIGTERM makes mono-service call the service's OnStop.
            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
            // OnStop runs at once; the process then ends when its task threads do, as Mono has no
            // RequestAdditionalTime and the stop's catch skips the rest.
            if (!service.WaitForExit(120000)) service.Kill();
            // Ends any process whose command line matches the tray program, so none outlives the
            // test.
            Process.Start("pkill", "-f eConnectTray.exe").WaitForExit();
        }

        [Fact]
        public void ServiceStartsTakesTaskCommandsOnItsPortAndStopsOnSigterm()
        {
            string log = new EagleConfiguration().Get3logFile();
            // The log's folder is created so that the file's length can be taken.
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            ProcessStartInfo info = ServiceStart();
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            info.EnvironmentVariables["OUTSIDE_PROGRAM_LOG"] = outside;
            long logStart = File.Exists(log) ? new FileInfo(log).Length : 0;
            // An eConnect 3 task under its old name, renamed as the service starts; and memory logging on.
            boTaskList list = new boTaskList();
            list.Load("client", PathHelper.GetClientId());
            // Saved before the start so the service finds it and renames it as it starts.
            boTaskListEntry old = new boTaskListEntry { TaskName = "Get Offline Data - Full Refresh", TaskType = boTaskListEntry.TaskTypeEnum.Disabled };
            list.Add(old);
            list.Save("client", PathHelper.GetClientId());
            // With memory logging on, the service writes its memory log when it stops, as checked
            // after the stop.
            new EagleConfiguration().Write3appsValue("eConnect", "MemoryLogging", bool.TrueString);
            // The CSOA relay's port is set, but there is no licence key: the relay stays off.
            new EagleConfiguration().Write3appsValue("CSOA", "ClientPort", "9250");
            string name = "Offline Incremental " + Guid.NewGuid().ToString("N");
            using (Process service = Process.Start(info))
            {
                try
                {
                    // The service is ready once its command port accepts connections.
                    Servers.WaitFor(new EagleConfiguration().GetBeakPort());
                    Assert.True(WaitUntil(() => { boTaskList l = new boTaskList(); return l.Load("client", PathHelper.GetClientId()) && l.Get(old.BusinessObjectDetail.InstanceId)?.TaskName == "Offline Full Refresh"; }), "the old task name was not changed");
                    Send("Create", new boTaskListEntry { TaskName = name, TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = true });
                    Assert.True(WaitUntil(() => UserTask(name) != null), "the new task never reached the task list");

                    boTaskListEntry entry = UserTask(name);
                    entry.SetScheduleObject(new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery, RunEveryValue = 30, RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Minutes });
                    Send("Schedule", entry);
                    Assert.True(WaitUntil(() => UserTask(name)?.GetScheduleObject().RunEveryValue == 30), "the schedule was not changed");

                    // A message that is not a task list message is still answered "OK".
                    Assert.Equal("OK", SocketHelper.SocketTalker("not a task list message"));
                    Send("Disable", entry);
                    Assert.True(WaitUntil(() => UserTask(name)?.Enabled == false), "the task was not disabled");
                    Send("Delete", entry);
                    Assert.True(WaitUntil(() => UserTask(name) == null), "the task was not deleted");

                    // Tasks started through the channel run on the scheduler's next pass.
                    Send("Start", new boTaskListEntry { TaskName = "Update Views", TaskType = boTaskListEntry.TaskTypeEnum.User });
                    // The outside program's logged command line shows that Update Views ran.
                    Assert.True(WaitUntil(() => Run.Lines(outside).Contains("3viewmgr.exe -x")), "Update Views did not start its program");
                    Send("Start", new boTaskListEntry { TaskName = "Reboot", TaskType = boTaskListEntry.TaskTypeEnum.User });
                    Assert.True(WaitUntil(() => Written(log, logStart).Contains("ExitWindows requested: Reboot")), "Reboot did not ask for the restart");
                    Assert.Contains("request=LogAuditPUT|log_message=%%% Rebooting Station per schedule", _servers.ServerLog());
                    boTaskListEntry license = new boTaskListEntry { TaskName = "CSOA License", TaskType = boTaskListEntry.TaskTypeEnum.User };
                    Send("Start", license);
                    Assert.True(WaitUntil(() => Written(log, logStart).Contains("CSOA: Task CSOA License is running.")), "CSOA License did not run");
                    // Up to 90 seconds for the task to remove itself from the task list.
                    Assert.True(WaitUntil(() => { boTaskList l = new boTaskList(); return l.Load("client", PathHelper.GetClientId()) && l.Get(license.BusinessObjectDetail.InstanceId) == null; }, 90), "CSOA License did not delete itself");
                    // Nothing listens on the relay port.
                    Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", 9250));
                }
                finally
                {
                    StopService(service);
                }
            }
            // Read after the stop, so the log includes the stop and memory-log lines.
            string written = Written(log, logStart);
            Assert.Contains("Startup system_id=" + PathHelper.GetComputerGuid(), written);
            Assert.Contains("Service Stopping", written);
            Assert.Contains("Memory log for Brironix eConnect Task Service", written);
            // Writes back the values changed at the start.
            new EagleConfiguration().Write3appsValue("eConnect", "MemoryLogging", bool.FalseString);
            new EagleConfiguration().Write3appsValue("CSOA", "ClientPort", null);
        }

        [Fact]
        public void CommandChannelClosesAClientOnceItsMessageIsIn()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // channel can bind it.
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The channel listens on its own here, without the service.
            DalteVik.Worker.WorkerLoopSocket channel = new DalteVik.Worker.WorkerLoopSocket(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port));
            channel.RunWorkerAsync();
            try
            {
                System.Net.Sockets.TcpClient client = null;
                // The when filter stops catching once i reaches 100, so the connection failure
                // after 100 retries propagates.
                for (int i = 0; client == null; i++)
                {
                    try { client = new System.Net.Sockets.TcpClient("127.0.0.1", port); }
                    catch (System.Net.Sockets.SocketException) when (i < 100) { Thread.Sleep(100); }
                }
                using (client)
                {
                    // The message ends with a NUL byte.
                    client.Client.Send(System.Text.Encoding.ASCII.GetBytes("not a task list message\0"));
                    client.Client.ReceiveTimeout = 10000;
                    // Receive returns 0 when the channel closes the connection after the message;
                    // if it stays open, the 10-second timeout throws.
                    Assert.Equal(0, client.Client.Receive(new byte[16]));
                }
            }
            finally
            {
                channel.CancelAsync();
            }
        }

        [Fact]
        public void ServiceCapturesThePinPadsDataAtStartFromTheStandInPad()
        {
            // The station's device file names the pad's line settings; the stand-in pad sits on the port.
            EagleConfiguration config = new EagleConfiguration();
            string data = Run.NewFolder(), port = Path.Combine(data, "pinpad"), shippedData = config.Get3appsValue("Directories", "Data", "");
            // A device file naming PAD with its line settings, written into the scratch Data
            // folder.
            File.WriteAllText(Path.Combine(data, "3devcfg.xml"), "<r.devices><y.device s.id=\"PAD\"><level l.file.system.level=\"6\"><port s.baud=\"19200\" s.parity=\"Even\" s.data.bits=\"7\" s.stop.bits=\"1\" s.handshake=\"None\"/></level></y.device></r.devices>");
            // The Data directory is pointed at the scratch folder; the finally block restores the
            // configured value.
            config.Write3appsValue("Directories", "Data", data);
            config.Write3appsValue("Devices", "DebitPad|ShortName", "PAD");
            config.Write3appsValue("Devices", "DebitPad|z.com.port|s.com.port", port);
            Newtonsoft.Json.Linq.JObject device = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Run.Root, "stubs", "pinpad.json")));
            // Expected values come from the pad's JSON: every property of "unit", plus smid and
            // elements 16 and 22 of "configuration".
            System.Collections.Generic.Dictionary<string, string> expected = ((Newtonsoft.Json.Linq.JObject)device["unit"]).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            expected["Smid"] = (string)device["smid"];
            expected["ManufactureDate"] = (string)device["configuration"][16];
            expected["UniqueId"] = (string)device["configuration"][22];
            // The expected keys are cleared first, so any value found later was written by this
            // run.
            foreach (string key in expected.Keys) config.Write3appsValue("Devices", "DebitPad|" + key, null);
            // As at a first start: the service makes the task anew, due at once.
            boTaskList list = new boTaskList();
            list.Load("client", PathHelper.GetClientId());
            // Removing every CapturePinPadInfo task makes the service create it again, due at
            // once.
            foreach (boTaskListEntry entry in list.GetAll().Where(e => e.TaskName == "CapturePinPadInfo")) list.Remove(entry.BusinessObjectDetail.InstanceId);
            list.Save("client", PathHelper.GetClientId());

            ProcessStartInfo info = ServiceStart();
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Run.Root, "bin", "libmodemlines.so");
            using (Process pad = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Run.Root, "stubs", "pinpad.py") + "\" \"" + port + "\" \"" + Path.Combine(Run.Root, "stubs", "pinpad.json") + "\"") { UseShellExecute = false }))
            {
                // The pad program creates its port file once it is running.
                Assert.True(WaitUntil(() => File.Exists(port)), "the stand-in pad did not start");
                using (Process service = Process.Start(info))
                {
                    try
                    {
                        // Up to 240 seconds for UniqueId to be filled in, then every expected key
                        // is compared.
                        Assert.True(WaitUntil(() => config.Get3appsValue("Devices", "DebitPad|UniqueId", "") != "", 240), "the pad's data was not captured");
                        foreach (var key in expected)
                            Assert.Equal(key.Value, config.Get3appsValue("Devices", "DebitPad|" + key.Key, ""));
                    }
                    finally
                    {
                        // Stops the service before the pad, then restores the device name and the
                        // Data directory.
                        StopService(service);
                        pad.Kill();
                        config.Write3appsValue("Devices", "DebitPad|ShortName", null);
                        config.Write3appsValue("Directories", "Data", shippedData);
                    }
                }
            }
        }
    }
}
