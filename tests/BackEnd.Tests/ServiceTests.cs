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

        static string Written(string log, long start)
        {
            using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        static bool WaitUntil(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        static boTaskListEntry UserTask(string name)
        {
            boTaskList list = new boTaskList();
            list.Load("client", PathHelper.GetClientId());
            return list.GetAll().FirstOrDefault(e => e.TaskName == name && e.TaskType == boTaskListEntry.TaskTypeEnum.User);
        }

        static void Send(string action, boTaskListEntry entry)
        {
            boTaskListMessage message = new boTaskListMessage { Action = action, TaskListEntryString = entry.ToString() };
            Assert.Equal("OK", SocketHelper.SocketTalker(message.ToString()));
        }

        [Fact]
        public void ServiceStartsTakesTaskCommandsOnItsPortAndStopsOnSigterm()
        {
            string log = new EagleConfiguration().Get3logFile();
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            string lockFile = Path.Combine(Run.NewFolder(), "service.lock");
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "--debug -l:\"" + lockFile + "\" \"" + Path.Combine(Run.Root, "bin", "eConnectTaskService.exe") + "\"") { UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            info.EnvironmentVariables["OUTSIDE_PROGRAM_LOG"] = outside;
            long logStart = File.Exists(log) ? new FileInfo(log).Length : 0;
            // An eConnect 3 task under its old name, renamed as the service starts; and memory logging on.
            boTaskList list = new boTaskList();
            list.Load("client", PathHelper.GetClientId());
            boTaskListEntry old = new boTaskListEntry { TaskName = "Get Offline Data - Full Refresh", TaskType = boTaskListEntry.TaskTypeEnum.Disabled };
            list.Add(old);
            list.Save("client", PathHelper.GetClientId());
            new EagleConfiguration().Write3appsValue("eConnect", "MemoryLogging", bool.TrueString);
            // The CSOA relay's port is set, but there is no licence key: the relay stays off.
            new EagleConfiguration().Write3appsValue("CSOA", "ClientPort", "9250");
            string name = "Offline Incremental " + Guid.NewGuid().ToString("N");
            using (Process service = Process.Start(info))
            {
                try
                {
                    Servers.WaitFor(new EagleConfiguration().GetBeakPort());
                    Assert.True(WaitUntil(() => { boTaskList l = new boTaskList(); return l.Load("client", PathHelper.GetClientId()) && l.Get(old.BusinessObjectDetail.InstanceId)?.TaskName == "Offline Full Refresh"; }), "the old task name was not changed");
                    Send("Create", new boTaskListEntry { TaskName = name, TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = true });
                    Assert.True(WaitUntil(() => UserTask(name) != null), "the new task never reached the task list");

                    boTaskListEntry entry = UserTask(name);
                    entry.SetScheduleObject(new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery, RunEveryValue = 30, RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Minutes });
                    Send("Schedule", entry);
                    Assert.True(WaitUntil(() => UserTask(name)?.GetScheduleObject().RunEveryValue == 30), "the schedule was not changed");

                    Assert.Equal("OK", SocketHelper.SocketTalker("not a task list message"));
                    Send("Disable", entry);
                    Assert.True(WaitUntil(() => UserTask(name)?.Enabled == false), "the task was not disabled");
                    Send("Delete", entry);
                    Assert.True(WaitUntil(() => UserTask(name) == null), "the task was not deleted");

                    // Tasks started through the channel run on the scheduler's next pass.
                    Send("Start", new boTaskListEntry { TaskName = "Update Views", TaskType = boTaskListEntry.TaskTypeEnum.User });
                    Assert.True(WaitUntil(() => Run.Lines(outside).Contains("3viewmgr.exe -x")), "Update Views did not start its program");
                    Send("Start", new boTaskListEntry { TaskName = "Reboot", TaskType = boTaskListEntry.TaskTypeEnum.User });
                    Assert.True(WaitUntil(() => Written(log, logStart).Contains("ExitWindows requested: Reboot")), "Reboot did not ask for the restart");
                    Assert.Contains("request=LogAuditPUT|log_message=%%% Rebooting Station per schedule", _servers.ServerLog());
                    boTaskListEntry license = new boTaskListEntry { TaskName = "CSOA License", TaskType = boTaskListEntry.TaskTypeEnum.User };
                    Send("Start", license);
                    Assert.True(WaitUntil(() => Written(log, logStart).Contains("CSOA: Task CSOA License is running.")), "CSOA License did not run");
                    Assert.True(WaitUntil(() => { boTaskList l = new boTaskList(); return l.Load("client", PathHelper.GetClientId()) && l.Get(license.BusinessObjectDetail.InstanceId) == null; }), "CSOA License did not delete itself");
                    Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", 9250));
                }
                finally
                {
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                    // OnStop runs at once (its log line is checked below); the process then ends when its task
                    // threads do, as Mono has no RequestAdditionalTime and the stop's catch skips the rest.
                    if (!service.WaitForExit(120000)) service.Kill();
                    Process.Start("pkill", "-f eConnectTray.exe").WaitForExit();
                }
            }
            string written = Written(log, logStart);
            Assert.Contains("Startup system_id=" + PathHelper.GetComputerGuid(), written);
            Assert.Contains("Service Stopping", written);
            Assert.Contains("Memory log for Brironix eConnect Task Service", written);
            new EagleConfiguration().Write3appsValue("eConnect", "MemoryLogging", bool.FalseString);
            new EagleConfiguration().Write3appsValue("CSOA", "ClientPort", null);
        }
    }
}
