/*
 * Drives the task machinery through its public entry points and checks what each path leaves
 * behind: the command lines that reach the file OUTSIDE_PROGRAM_LOG names, next-run times from
 * schedules, entries the task list saves after each message, messages left in the task queue, and
 * request lines in the servers' log. Tests share process-wide state: WINDIR from Settings,
 * environment variables, settings files, the task queue and client folders. So they read
 * Settings.WindowsFolder first, drain the queue before acting, and undo what they change in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using DalteVik.Task;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Resolves process tasks by name and checks the command line each one starts, and that a
    /// disabled one starts nothing.
    /// </summary>
    public class TaskTests
    {
        /// <summary>
        /// Each row gives a task name and the one line expected in the log. The last row also gives
        /// a file and arguments, which the parameter object carries in place of a program named in
        /// the settings.
        /// </summary>
        [Theory]
        [InlineData("Offline Incremental", "Getoffln.exe -s")]
        [InlineData("Upload Offline POS Transactions", "uptrxns.exe -s")]
        [InlineData("Offline Full Refresh", "Getoffln.exe -f -s")]
        [InlineData("Download MCL (Eagle for Auto ONLY)", "3filcpy.exe -p")]
        [InlineData("Upload MCL (Eagle for Auto ONLY)", "3filcpy.exe -s")]
        [InlineData("Download ObriTo Images", "3filcpy.exe -t")]
        [InlineData("eSync Publish", "3filcpy.exe -ep")]
        [InlineData("eSync Subscribe", "3filcpy.exe -es")]
        [InlineData("Update Views", "3viewmgr.exe -x")]
        [InlineData("GenericCommand", "3lHelper.exe -a b", "3lHelper.exe", "-a b")]
        public void ProcessTaskStartsTheProgramThatTheSettingsName(string task, string expected, string fileName = null, string arguments = null)
        {
            // Reading WindowsFolder runs Settings' static initializer, so WINDIR points at the
            // test folder before any setting is read.
            Assert.NotNull(Settings.WindowsFolder);
            // A new folder per run keeps the log empty until this task writes to it. The variable
            // is set before the program starts, so the child process inherits it.
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            boParamBaseTaskProcess command = new boParamBaseTaskProcess();
            // Only the generic row sets a program; it is made absolute under stubs/bin so it does
            // not depend on the working folder.
            if (fileName != null)
            {
                command.FileName = Path.Combine(Run.Root, "stubs", "bin", fileName);
                command.Arguments = arguments;
            }
            // The task reads its program and arguments back from ParameterObjectString, so the
            // parameter object is serialized into the entry here.
            boTaskListEntry entry = new boTaskListEntry { TaskName = task, TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = true, ParameterObjectString = command.ToString() };
            // ResolveTask picks the thread type from the entry's name; DoWork starts the program
            // and returns the message for the task list.
            ITaskThread thread = TaskList.ResolveTask(entry);
            TaskListMessage message = thread.DoWork();
            // The program runs apart from the test, so this polls up to 50 times at 100 ms each,
            // about 5 seconds, until a first line arrives.
            for (int i = 0; i < 50 && Run.Lines(outside).Length == 0; i++)
                System.Threading.Thread.Sleep(100);
            // Exactly one line is expected; a second start would show up as a second line.
            Assert.Equal(new[] { expected }, Run.Lines(outside));
            // The task writes its progress back into the entry's parameter string; Started must
            // read bool.TrueString, "True".
            boParamBaseTaskProcess started = new boParamBaseTaskProcess();
            started.FromString(thread.boTaskListEntry.ParameterObjectString);
            Assert.Equal(bool.TrueString, started.Started);
            // A message without a business object maps to Invalid, so the assertion fails with a
            // state value instead of throwing.
            Assert.Equal(boTaskListEntry.CurrentStateEnum.InProcess, message.GetBO() == null ? boTaskListEntry.CurrentStateEnum.Invalid : thread.boTaskListEntry.CurrentState);
        }

        [Fact]
        public void DisabledProcessTaskStartsNothing()
        {
            Assert.NotNull(Settings.WindowsFolder);
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            // With Enabled false nothing starts, so there is nothing to poll for; the fixed 500 ms
            // wait gives a wrongly started program time to write.
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Offline Incremental", Enabled = false, ParameterObjectString = new boParamBaseTaskProcess().ToString() };
            TaskList.ResolveTask(entry).DoWork();
            System.Threading.Thread.Sleep(500);
            Assert.Empty(Run.Lines(outside));
            // The state is read from the entry passed in, so the task has to change that same
            // object to Stopped.
            Assert.Equal(boTaskListEntry.CurrentStateEnum.Stopped, entry.CurrentState);
        }
    }
}

namespace BackEnd.Tests
{
    /// <summary>
    /// Checks next-run rules through GetNextRunDateTime. A time is returned only when the task is
    /// due: a past due time, or MinValue for a first run. DateTime.MaxValue means not due now.
    /// </summary>
    public class ScheduleRuleTests
    {
        /// <summary>
        /// Builds a fresh entry with the given schedule and last run each time, so no state carries
        /// over between calls.
        /// </summary>
        static DateTime Next(boTaskListSchedule schedule, DateTime lastRun)
        {
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Reboot", Enabled = true, LastRunDateTime = lastRun };
            entry.SetScheduleObject(schedule);
            return new TaskListEntry(entry).GetNextRunDateTime();
        }

        /// <summary>
        /// A start at today's midnight has always passed, so only the interval and the last run
        /// decide.
        /// </summary>
        static boTaskListSchedule Every30Minutes()
        {
            return new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery, RunEveryValue = 30, RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Minutes, StartTime = DateTime.Today };
        }

        [Fact]
        public void RunEveryIsDueThirtyMinutesAfterTheLastRunToTheWholeMinute()
        {
            // Sub-second ticks are stripped. For example 10:17:42.356 becomes 10:17:42, and the
            // expected due time is 10:47:00: thirty minutes later with the seconds dropped. That
            // is about ten minutes ago, so the task is due.
            DateTime last = DateTime.Now.AddMinutes(-40);
            last = last.AddTicks(-(last.Ticks % TimeSpan.TicksPerSecond));
            Assert.Equal(last.AddMinutes(30).AddSeconds(-last.Second), Next(Every30Minutes(), last));
            // Ten minutes after a run, the next slot is twenty minutes ahead, so it is not due.
            Assert.Equal(DateTime.MaxValue, Next(Every30Minutes(), DateTime.Now.AddMinutes(-10)));
        }

        [Fact]
        public void RunEveryWaitsOnADayNotChosenAndAfterTheStopTime()
        {
            // Every day is allowed except today's, so a run an hour ago, otherwise due, must wait.
            boTaskListSchedule days = Every30Minutes();
            days.RunOnDaysEnabled = true;
            days.RunOnDaySunEnabled = days.RunOnDayMonEnabled = days.RunOnDayTueEnabled = days.RunOnDayWedEnabled = days.RunOnDayThuEnabled = days.RunOnDayFriEnabled = days.RunOnDaySatEnabled = true;
            switch (DateTime.Today.DayOfWeek)
            {
                case DayOfWeek.Sunday: days.RunOnDaySunEnabled = false; break;
                case DayOfWeek.Monday: days.RunOnDayMonEnabled = false; break;
                case DayOfWeek.Tuesday: days.RunOnDayTueEnabled = false; break;
                case DayOfWeek.Wednesday: days.RunOnDayWedEnabled = false; break;
                case DayOfWeek.Thursday: days.RunOnDayThuEnabled = false; break;
                case DayOfWeek.Friday: days.RunOnDayFriEnabled = false; break;
                case DayOfWeek.Saturday: days.RunOnDaySatEnabled = false; break;
            }
            Assert.Equal(DateTime.MaxValue, Next(days, DateTime.Now.AddHours(-1)));

            // A stop time at today's midnight lies behind every time of the day, so the schedule
            // stays idle despite the elapsed interval.
            boTaskListSchedule stop = Every30Minutes();
            stop.StopTimeEnabled = true;
            stop.StopTime = DateTime.Today;
            Assert.Equal(DateTime.MaxValue, Next(stop, DateTime.Now.AddHours(-1)));
        }

        [Fact]
        public void RunOnStartupRunsOnceAndAgainOnlyWhenRetried()
        {
            // For RunOnStartup the one-hour interval matters only for retries.
            boTaskListSchedule startup = new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunOnStartup, RunEveryValue = 1, RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Hours, StartTime = DateTime.Today };
            // Never run (MinValue last run) means due at once.
            Assert.Equal(DateTime.MinValue, Next(startup, DateTime.MinValue));
            // Two hours after its run a startup task stays idle, although the hour has passed.
            DateTime last = DateTime.Now.AddHours(-2);
            last = last.AddTicks(-(last.Ticks % TimeSpan.TicksPerSecond));
            Assert.Equal(DateTime.MaxValue, Next(startup, last));
            // With Retry set, the due time is the last run plus exactly one hour. Unlike RunEvery,
            // seconds are kept: 08:12:37 gives 09:12:37.
            boTaskListEntry retried = new boTaskListEntry { TaskName = "Reboot", Enabled = true, LastRunDateTime = last, Retry = true };
            retried.SetScheduleObject(startup);
            Assert.Equal(last.AddHours(1), new TaskListEntry(retried).GetNextRunDateTime());
        }

        [Fact]
        public void ARandomDelayCountsFromTheDueTimeAndIsDrawnOnceForIt()
        {
            // Start far back and a last run 31 minutes ago put the plain due time a minute in the
            // past. The random delay must push it past now.
            boTaskListSchedule delayed = Every30Minutes();
            delayed.StartTime = DateTime.Today.AddDays(-100);
            delayed.RandomDelayEnabled = true;
            delayed.RandomDelayValue = 145000;
            DateTime last = DateTime.Now.AddMinutes(-31);
            // Each call builds a new entry. A delay drawn again per call could fall short on one
            // of the five tries and return a due time, so every result must stay MaxValue. The 20
            // ms sleeps let the clock move between draws.
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(DateTime.MaxValue, Next(delayed, last));
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void RunOnceRunsOnceItsStartHasPassedAndNotAgainTheSameDay()
        {
            // A start yesterday with no run yet is due; a run just now makes it idle for the rest
            // of the day.
            boTaskListSchedule once = new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunOnce, StartTime = DateTime.Now.AddDays(-1) };
            Assert.Equal(DateTime.MinValue, Next(once, DateTime.MinValue));
            Assert.Equal(DateTime.MaxValue, Next(once, DateTime.Now));
        }
    }
}

namespace BackEnd.Tests
{
    /// <summary>
    /// Checks how the task list applies each message action to its saved entries, builds its sync
    /// entries, and stops an overdue process.
    /// </summary>
    public class TaskListRuleTests
    {
        [Fact]
        public void EachMessageActionChangesTheSavedEntryAndAMalformedMessageNothing()
        {
            Assert.NotNull(Settings.WindowsFolder);
            // A fresh list id gives this test its own saved file, which it deletes at the end.
            string listId = "test-" + Guid.NewGuid();
            TaskList list = new TaskList(listId);
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Update Views", TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = false };
            // Hands one message to the list, then reloads the saved list from disk and returns the
            // entry by InstanceId. So each assertion sees what was saved, not the in-memory
            // object.
            Func<TaskListMessage, boTaskListEntry> act = message =>
            {
                list.ProcessInput(message);
                boTaskList saved = new boTaskList();
                saved.Load("client", listId);
                return saved.Get(entry.BusinessObjectDetail.InstanceId);
            };
            // Create saves the entry enabled, although the entry sent has Enabled false.
            Assert.True(act(new TaskListMessage(entry, "Create")).Enabled);
            Assert.False(act(new TaskListMessage(entry, "Disable")).Enabled);
            Assert.True(act(new TaskListMessage(entry, "Enable")).Enabled);
            // Retry sets the flag and stamps LastRunDateTime with the current time.
            boTaskListEntry retried = act(new TaskListMessage(entry, "Retry"));
            Assert.True(retried.Retry);
            Assert.True(DateTime.Now - retried.LastRunDateTime < TimeSpan.FromMinutes(1));

            // An Immediate start on a Disabled entry is saved with a pending Start, state
            // Scheduled and CustomAction "StateChanged".
            entry.CustomAction = "Immediate";
            entry.CurrentState = boTaskListEntry.CurrentStateEnum.Disabled;
            boTaskListEntry started = act(new TaskListMessage(entry, "Start"));
            Assert.Equal(boTaskListEntry.PendingActionEnum.Start, started.PendingAction);
            Assert.Equal(boTaskListEntry.CurrentStateEnum.Scheduled, started.CurrentState);
            Assert.Equal("StateChanged", started.CustomAction);
            // Started clears the pending action; Stop sets a pending Stop.
            Assert.Equal(boTaskListEntry.PendingActionEnum.None, act(new TaskListMessage(entry, "Started")).PendingAction);
            Assert.Equal(boTaskListEntry.PendingActionEnum.Stop, act(new TaskListMessage(entry, "Stop")).PendingAction);
            // Status copies the entry's StatusString and clears CustomAction to an empty string.
            TaskListMessage status = new TaskListMessage(entry, "Status");
            status.GetBO().StatusString = "views updated";
            boTaskListEntry reported = act(status);
            Assert.Equal("views updated", reported.StatusString);
            Assert.Equal("", reported.CustomAction);

            // A malformed message adds nothing, even when the next message saves the list.
            list.ProcessInput(new TaskListMessage("not a task list message"));
            // This Enable makes the list save again, so anything the malformed message had added
            // would reach the file.
            act(new TaskListMessage(entry, "Enable"));
            boTaskList saved = new boTaskList();
            saved.Load("client", listId);
            Assert.Single(saved.GetAll());
            // Removes this list's client folder so later runs start clean.
            PathHelper.DeleteClientId(listId);
        }

        [Fact]
        public void TheSyncEntriesRunEverySixtySecondsWhenNoCheckInSecondsIsSet()
        {
            Assert.NotNull(Settings.WindowsFolder);
            // An empty CheckInSeconds takes the path where no value is set.
            IniHelper.WriteIniFileString(Path.Combine(PathHelper.GetProductDataPath(), "Settings.ini"), "Settings", "CheckInSeconds", "");
            // Drains the queue first, so only messages queued by the constructor below are
            // counted.
            TaskTypeTests.Queued();
            new TaskList("test-" + Guid.NewGuid());
            int synced = 0;
            foreach (boTaskListMessage m in TaskTypeTests.Queued())
            {
                boTaskListEntry created = new boTaskListEntry();
                created.FromString(m.TaskListEntryString);
                // Only the two sync entries are checked; other created entries are skipped.
                if (created.TaskName != "StatusSync" && created.TaskName != "ZZQueueSync") continue;
                Assert.Equal(60, created.GetScheduleObject().RunEveryValue);
                synced++;
            }
            // Both sync entries must appear, each with 60 as its interval.
            Assert.Equal(2, synced);
        }

        [Fact]
        public void ARunningProcessTaskPastItsKillAfterIsStopped()
        {
            // A real process gives Refresh a live id and start time to find; it sleeps 300
            // seconds, well beyond the test.
            Process sleeper = Process.Start(new ProcessStartInfo("sleep", "300") { UseShellExecute = false });
            try
            {
                boTaskListEntry entry = new boTaskListEntry { TaskName = "Update Views", TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = true, LastRunDateTime = DateTime.Now.AddMinutes(-5), PendingAction = boTaskListEntry.PendingActionEnum.None };
                entry.SetScheduleObject(new boTaskListSchedule { KillAfterValue = 10 });
                boTaskListState state = entry.GetStateObject();
                state.ProcessId = sleeper.Id;
                // The start time is stored together with the id, and Refresh sees the process as
                // Running.
                state.ProcessStartDateTime = sleeper.StartTime;
                entry.SetStateObject(state);
                TaskListEntry running = new TaskListEntry(entry);
                running.Refresh();
                Assert.Equal(boTaskListEntry.CurrentStateEnum.Running, entry.CurrentState);
                Assert.Equal(boTaskListEntry.PendingActionEnum.None, entry.PendingAction);

                entry.LastRunDateTime = DateTime.Now.AddMinutes(-11);
                running.Refresh();
                // Past the limit, Refresh only sets a pending Stop; Stop then ends the process,
                // and the test waits up to 15 seconds for it.
                Assert.Equal(boTaskListEntry.PendingActionEnum.Stop, entry.PendingAction);
                TaskListThread.Stop(running);
                Assert.True(sleeper.WaitForExit(15000), "the process was not ended");
            }
            finally
            {
                // If an assertion failed first, the sleeping process would outlive the test, so it
                // is killed here.
                if (!sleeper.HasExited) sleeper.Kill();
            }
        }
    }
}

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit supplies the Servers fixture of the "servers" collection; tests in it run against the
    /// same servers and log.
    /// </summary>
    [Collection("servers")]
    public class TaskTypeTests
    {
        readonly Servers _servers;

        public TaskTypeTests(Servers servers)
        {
            _servers = servers;
        }

        /// <summary>
        /// Dequeues until Dequeue returns null and returns the business objects. Tests call it to
        /// clear leftovers before acting and to collect what an action queued.
        /// </summary>
        internal static System.Collections.Generic.List<boTaskListMessage> Queued()
        {
            System.Collections.Generic.List<boTaskListMessage> queued = new System.Collections.Generic.List<boTaskListMessage>();
            for (TaskListMessage m; (m = TaskListQueue.Dequeue()) != null; )
                queued.Add(m.GetBO());
            return queued;
        }

        /// <summary>
        /// Takes the log length before the action and returns only the text added after it. This
        /// relies on the log only growing.
        /// </summary>
        string ServerLogAfter(Action run)
        {
            int start = _servers.ServerLog().Length;
            run();
            return _servers.ServerLog().Substring(start);
        }

        [Fact]
        public void QueueSyncHandsTheQueuedTaskMessagesToTheTaskList()
        {
            // Clears the queue so that exactly the one relayed message can be expected.
            Queued();
            // A new queue name per run means no older message is waiting in it.
            string queue = "client-" + Guid.NewGuid();
            boTaskListMessage command = new boTaskListMessage { Action = "Start", TaskListEntryString = new boTaskListEntry { TaskName = "Update Views" }.ToString() };
            DalteVik.Queue.QueueManager manager = new DalteVik.Queue.QueueManager();
            Assert.True(manager.Connect());
            Assert.True(manager.SendMessage(queue, DalteVik.Queue.QueueObject.Create("console", command.ToString(), 1)));
            manager.Disconnect();

            // The sync task reads the queue named in its parameter and hands each command to the
            // task list queue unchanged, action and entry string alike.
            new TaskQueueSync(new boTaskListEntry { TaskName = TaskQueueSync.TaskName, ParameterObjectString = new boParamQueueSync { QueueId = queue }.ToString() }).DoWork();
            boTaskListMessage received = Assert.Single(Queued());
            Assert.Equal("Start", received.Action);
            Assert.Equal(command.TaskListEntryString, received.TaskListEntryString);
        }

        // The last status sent is kept in a file and compared whole: a value may hold a line feed.
        [Fact]
        public void AStatusSentOnceIsNotSentAgainUnchangedEvenWithALineFeedInAValue()
        {
            // Sets the server's settings, runs the settings task so the client takes them, then
            // runs SendStatus on a pool thread. A hang fails the test after 15 seconds instead of
            // blocking it.
            Func<string, string> sendStatus = seconds =>
            {
                _servers.SetData(new Newtonsoft.Json.Linq.JObject { ["settings"] = new Newtonsoft.Json.Linq.JObject { ["SECONDSMAXINFOPUT"] = seconds, ["IGNOREINFOPUT"] = "" }, ["queue"] = new Newtonsoft.Json.Linq.JArray() });
                new TaskZZSettingsGet(new boTaskListEntry { TaskName = TaskZZSettingsGet.TaskName }).DoWork();
                return ServerLogAfter(() => Assert.True(System.Threading.Tasks.Task.Run(() => TaskList.ResolveTask(new boTaskListEntry { TaskName = "SendStatus" }).DoWork()).Wait(15000), "SendStatus did not end"));
            };
            boClientStatus status = new boClientStatus();
            status.Load("client", PathHelper.GetClientId());
            // A value with CR LF in it; the comparison with the kept copy must still match on the
            // second send.
            status.SystemDriveFreeSpace = "Error: The drive name does not exist\r\nParameter name: driveName";
            status.WindowsUpdateState = "1";
            status.Save("client", PathHelper.GetClientId());
            // With "0" the status goes out; with "900" and nothing changed, no InfoPUT request
            // appears.
            Assert.Contains("request=InfoPUT|activity=", sendStatus("0"));
            Assert.DoesNotContain("request=InfoPUT", sendStatus("900"));
        }

        // The service's command channel is played by a listener that keeps what it is sent.
        [Fact]
        public void AnOldSchedulerTaskIsTakenOverThroughTheCommandChannelAndMarkedDisabled()
        {
            EagleConfiguration config = new EagleConfiguration();
            // Takeover is switched on. Task1 is enabled and Task2 disabled, so exactly one task
            // should be taken over.
            config.Write3appsValue("eConnect", "TakeoverScheduler", bool.TrueString);
            config.Write3appsValue("Scheduler", "Task1", "L|UPLOAD MCL|01300000||||0|Enabled|0");
            config.Write3appsValue("Scheduler", "Task2", "L|UPLOAD MCL|01300000||||0|Disabled|0");
            // The listener uses the port GetBeakPort returns, so the task list's messages arrive
            // here.
            System.Net.Sockets.TcpListener channel = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, config.GetBeakPort());
            channel.Start();
            try
            {
                // RunTakeOverTasks returns the number taken over: 1, since only the enabled line
                // counts.
                string log = ServerLogAfter(() => Assert.Equal(1, TaskList.RunTakeOverTasks()));
                // A task of the same name already in the list is deleted first; the last message creates the new one.
                boTaskListMessage message = new boTaskListMessage();
                // Reads each waiting connection in order; trailing NUL characters are dropped
                // before parsing, and the message keeps the last one read.
                while (channel.Pending())
                    using (System.Net.Sockets.TcpClient client = channel.AcceptTcpClient())
                        message.FromString(new StreamReader(client.GetStream()).ReadToEnd().TrimEnd('\0'));
                boTaskListEntry created = new boTaskListEntry();
                created.FromString(message.TaskListEntryString);
                Assert.Equal("Create", message.Action);
                Assert.Equal("Upload MCL (Eagle for Auto ONLY)", created.TaskName);
                // The created entry carries the start time and kill-after value asserted here.
                Assert.Equal(new TimeSpan(1, 30, 0), created.GetScheduleObject().StartTime.TimeOfDay);
                Assert.Equal(120, created.GetScheduleObject().KillAfterValue);
                // The taken-over line is rewritten as Disabled, so a later run does not take it
                // over again.
                Assert.Equal("L|UPLOAD MCL|01300000||||0|Disabled|0", config.Get3appsValue("Scheduler", "Task1", ""));
                Assert.Contains("Takeover of task \"Task1\"", log);
            }
            finally
            {
                // Stops the listener and removes the scheduler lines and the switch, so other
                // tests see the settings file as before.
                channel.Stop();
                config.Write3appsValue("Scheduler", null, null);
                config.Write3appsValue("eConnect", "TakeoverScheduler", null);
            }
        }

        [Fact]
        public void RebootSendsItsAuditLine()
        {
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Reboot" };
            // Start at 03:00 with no random delay; the audit line shows "03:00am" and "+ up to 0
            // minutes".
            entry.SetScheduleObject(new boTaskListSchedule { StartTime = DateTime.Today.AddHours(3) });
            string log = ServerLogAfter(() => TaskList.ResolveTask(entry).DoWork());
            Assert.Contains("request=LogAuditPUT|log_message=%%% Rebooting Station per schedule at 03:00am (+ up to 0 minutes) %%%", log);
        }

        [Fact]
        public void PrintTestPageRegistersThePrinterAndAsksTheHelper()
        {
            Assert.NotNull(Settings.WindowsFolder);
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            // A printer name with quotes checks that the name reaches both the helper's command
            // line and the registry unchanged.
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Print Test Page", Enabled = true, CustomAction = "eListener Test Page", ParameterObjectString = new boParamTestPrintEx { Printer = "Front \"A\"" }.ToString() };
            string listId = "test-" + Guid.NewGuid();
            TaskList list = new TaskList(listId);
            // The entry has to exist in the list before its status message can update it.
            list.ProcessInput(new TaskListMessage(entry, "Create"));
            // The task answers with a "status" message; handed back to the list, it becomes the
            // entry's saved status string.
            TaskListMessage message = TaskList.ResolveTask(entry).DoWork();
            Assert.Equal("status", message.GetBO().Action);
            list.ProcessInput(message);
            boTaskList saved = new boTaskList();
            saved.Load("client", listId);
            Assert.Equal("Test page request sent to eListener", saved.Get(entry.BusinessObjectDetail.InstanceId).StatusString);
            PathHelper.DeleteClientId(listId);
            // The helper gets the printer after "TestPage|", and the printer is registered under
            // the current user's Devices key.
            Assert.Equal(new[] { "3lHelper.exe -e -s -m TestPage|Front \"A\"" }, Run.Lines(outside));
            using (Microsoft.Win32.RegistryKey devices = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Devices"))
                Assert.Equal("winspool,Ne00:", devices.GetValue("Front \"A\""));
        }

        [Fact]
        public void CsoaLicenseWithAnEmptyEntrySetsNoKeyAndDeletesItself()
        {
            // No parameter object leaves the license key empty, and the task answers "Delete" so
            // the entry removes itself.
            TaskListMessage message = TaskList.ResolveTask(new boTaskListEntry { TaskName = "CSOA License" }).DoWork();
            Assert.True(string.IsNullOrEmpty(EagleConfiguration.CSOA_LICENSE));
            Assert.Equal("Delete", message.GetBO().Action);
        }

        [Fact]
        public void ManagerStatusRecordsNoResult()
        {
            // Result starts as "True"; the task overwrites it with "False" and stamps
            // LastRunDateTime on the entry passed in.
            boTaskListEntry entry = new boTaskListEntry { TaskName = "ManagerStatus", ParameterObjectString = new boParamManagerStatus { Result = bool.TrueString }.ToString() };
            TaskList.ResolveTask(entry).DoWork();
            boParamManagerStatus result = new boParamManagerStatus();
            result.FromString(entry.ParameterObjectString);
            Assert.Equal(bool.FalseString, result.Result);
            Assert.True(DateTime.Now - entry.LastRunDateTime < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void SynchronizeNowDisablesTheTasksWhoseStateChanged()
        {
            Assert.NotNull(Settings.WindowsFolder);
            Queued();
            boTaskList list = new boTaskList();
            list.Load("client", PathHelper.GetClientId());
            // An entry marked "StateChanged" is saved under this station's client id, which
            // SynchronizeNow reads.
            boTaskListEntry changed = new boTaskListEntry { TaskName = "Update Views", TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = true, CustomAction = "StateChanged" };
            list.Add(changed);
            list.Save("client", PathHelper.GetClientId());

            TaskList.ResolveTask(new boTaskListEntry { TaskName = "ServiceController", CustomAction = "SynchronizeNow" }).DoWork();
            // Exactly one Disable is queued, for the same InstanceId and with Enabled false.
            boTaskListMessage disable = Assert.Single(Queued());
            Assert.Equal("Disable", disable.Action);
            boTaskListEntry sent = new boTaskListEntry();
            sent.FromString(disable.TaskListEntryString);
            Assert.Equal(changed.BusinessObjectDetail.InstanceId, sent.BusinessObjectDetail.InstanceId);
            Assert.False(sent.Enabled);

            // Removes the added entry so this station's list is as before.
            list.Remove(changed.BusinessObjectDetail.InstanceId);
            list.Save("client", PathHelper.GetClientId());
        }

        /// <summary>
        /// Builds one server queue entry: sequence, action and product id, plus a file on the test
        /// FTP server's /pub folder.
        /// </summary>
        static Newtonsoft.Json.Linq.JObject StationEntry(int sequence, string action, int product, string name)
        {
            return new Newtonsoft.Json.Linq.JObject
            {
                ["queue_sequence"] = sequence, ["queue_status"] = 1, ["scheduled_datetime"] = "2020-01-01T00:00:00", ["queue_action"] = action, ["product_id"] = product, ["product_version"] = "2.0",
                ["file"] = new Newtonsoft.Json.Linq.JObject { ["protocol"] = "FTP", ["user"] = "backend", ["password"] = "backend", ["directory"] = "/pub", ["name"] = name, ["fail_after_minutes"] = 5 }
            };
        }

        [Fact]
        public void StageDownloadsAndChecksTheFileAndAMissingFileFails()
        {
            string content = "stage " + Guid.NewGuid();
            // A unique content checks that the staged file is this download and not a leftover.
            File.WriteAllText(Path.Combine(_servers.FtpRoot, "pub", "stage-2.0.msi"), content);
            _servers.SetData(new Newtonsoft.Json.Linq.JObject { ["settings"] = new Newtonsoft.Json.Linq.JObject(), ["queue"] = new Newtonsoft.Json.Linq.JArray(StationEntry(501, "s-stage", 104, "stage-2.0.msi"), StationEntry(502, "s-state", 0, "missing-state.zip")) });
            string staged = null, state = "";
            // Stage fetches product 104's file into the temp folder. State points at a file that
            // does not exist, gives back null, and its entry gets its own status in the log.
            string log = ServerLogAfter(() => { TaskZZActionState.QueueActionStage(104, out staged); TaskZZActionState.QueueActionState(out state); });
            Assert.Equal(content, File.ReadAllText(staged));
            Assert.Equal(PathHelper.GetProductTempPath(), Path.GetDirectoryName(staged));
            Assert.Contains("queue entry 501 9000", log);
            Assert.Null(state);
            Assert.Contains("queue entry 502 9800", log);

            // Staged again, the file takes the place of the one staged before.
            File.WriteAllText(Path.Combine(_servers.FtpRoot, "pub", "stage-2.0.msi"), "again " + content);
            // Restaging the same product overwrites the staged file; the test then deletes it.
            TaskZZActionState.QueueActionStage(104, out staged);
            Assert.Equal("again " + content, File.ReadAllText(staged));
            File.Delete(staged);
        }

        [Fact]
        public void StageIsCancelledWhenItWouldLeaveLessThanTheMinimumFreeSpace()
        {
            File.WriteAllText(Path.Combine(_servers.FtpRoot, "pub", "big-2.0.msi"), "big");
            _servers.SetData(new Newtonsoft.Json.Linq.JObject { ["settings"] = new Newtonsoft.Json.Linq.JObject(), ["queue"] = new Newtonsoft.Json.Linq.JArray(StationEntry(505, "s-stage", 110, "big-2.0.msi")) });
            EagleConfiguration config = new EagleConfiguration();
            // An unreachable free-space minimum cancels the stage before any download; staged
            // comes back null and entry 505 reports its status.
            config.Write3appsValue("eConnect", "FreeDiskMinimumGB", "1000000");
            try
            {
                string staged = "";
                string log = ServerLogAfter(() => TaskZZActionState.QueueActionStage(110, out staged));
                Assert.Null(staged);
                Assert.Contains("queue entry 505 9802", log);
            }
            finally
            {
                // Removes the minimum so other stages are not cancelled.
                config.Write3appsValue("eConnect", "FreeDiskMinimumGB", null);
            }
        }

        [Fact]
        public void ZipInstallUnpacksTheZipFromNewsoftAndRunsAnInstallerNamedWithoutArguments()
        {
            // Builds a zip holding one setup.exe in the newsoft folder. An older zip is deleted
            // first, because ZipFile.CreateFromDirectory throws when the target exists.
            string zip = Path.Combine(PathHelper.GetNewSoftPath(), "zipped-2.0.zip"), folder = Run.NewFolder();
            File.Copy(Path.Combine(Run.Root, "bin", "eConnectUpdateHelper.exe"), Path.Combine(folder, "setup.exe"));
            File.Delete(zip);
            System.IO.Compression.ZipFile.CreateFromDirectory(folder, zip);
            Newtonsoft.Json.Linq.JObject entry = StationEntry(506, "s-inst", 111, "zipped-2.0.zip");
            // The "installer" field names the program to run from the unpacked zip.
            entry["file"]["installer"] = "setup.exe";
            _servers.SetData(new Newtonsoft.Json.Linq.JObject { ["settings"] = new Newtonsoft.Json.Linq.JObject(), ["queue"] = new Newtonsoft.Json.Linq.JArray(entry) });
            string log = ServerLogAfter(() => TaskZZActionState.QueueActionInstall(111));
            // The zip is unpacked under cursoft into a folder named after it without its
            // extension, and the zip is removed.
            Assert.True(File.Exists(Path.Combine(PathHelper.GetCurSoftPath(), "zipped-2.0", "setup.exe")));
            Assert.False(File.Exists(zip));
            Assert.Contains("queue entry 506 ", log);
        }

        [Fact]
        public void InstallStartsTheInstallerOnTheFileInCursoftAndCompletesTheEntry()
        {
            // Prepending stubs/bin with ':' makes msiexec resolve to the program there.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Run.Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            string file = Path.Combine(PathHelper.GetCurSoftPath(), "station-2.0.msi");
            File.WriteAllText(file, "package");
            _servers.SetData(new Newtonsoft.Json.Linq.JObject { ["settings"] = new Newtonsoft.Json.Linq.JObject(), ["queue"] = new Newtonsoft.Json.Linq.JArray(StationEntry(503, "s-inst", 107, "station-2.0.msi")) });
            string log = ServerLogAfter(() => TaskZZActionState.QueueActionInstall(107));
            string triad = new EagleConfiguration().Get3appsValue("Directories", "Triad", "");
            // The package is installed quietly without reboot, with a verbose log named after it
            // in the Triad directory, e.g. station-2.0.msi logs to station-2.0.log.
            Assert.Equal(new[] { "msiexec /qn /i " + file + " REBOOT=ReallySuppress /L*v " + Path.Combine(triad, "station-2.0.log") }, Run.Lines(outside));
            Assert.Contains("request=StationInstallPOST|queue_action=s-inst|product_id=107", log);
            Assert.Contains("queue entry 503 ", log);
            File.Delete(file);
        }

        [Fact]
        public void ResetIdWritesTheNewIdAndDhcpGuidMovesTheTasksAndAsksForTheReboot()
        {
            // The old id and a copy of the client folder are kept so the finally block can put
            // this station back.
            string idFile = Path.Combine(PathHelper.GetProductDataPath(), "ComputerId.txt");
            string oldId = PathHelper.GetComputerGuid(), oldClient = PathHelper.GetClientId();
            EagleConfiguration config = new EagleConfiguration();
            config.Write3appsValue("TCPIP", "DHCPTerminal", "7");
            string clients = PathHelper.GetProductSubFolderPath("client"), kept = Run.NewFolder();
            foreach (string file in Directory.GetFiles(Path.Combine(clients, oldClient)))
                File.Copy(file, Path.Combine(kept, Path.GetFileName(file)));
            boTaskList before = new boTaskList();
            before.Add(new boTaskListEntry { TaskName = "Reboot", TaskType = boTaskListEntry.TaskTypeEnum.User });
            before.Add(new boTaskListEntry { TaskName = "Update Views", TaskType = boTaskListEntry.TaskTypeEnum.User });
            before.Save("client", oldClient);
            try
            {
                // ResetId makes a new id, moves the saved tasks to the new client folder, removes
                // the old one and logs the reboot.
                string log = ServerLogAfter(TaskZZResetID.ResetId);
                string newId = PathHelper.GetComputerGuid();
                Assert.NotEqual(oldId, newId);
                Assert.Contains("request=StationResetIdPOST|dhcp_guid=" + config.Get3appsValue("TCPIP", "DHCPGuid", "") + "|new_system_id=" + newId, log);
                // DHCPGuid starts with the upper-case machine name as hex bytes, then "|". For
                // example "ab" becomes "AB", bytes 41 42, prefix "4142|".
                Assert.StartsWith(BitConverter.ToString(System.Text.Encoding.Default.GetBytes(Environment.MachineName.ToUpper())).Replace("-", "") + "|", config.Get3appsValue("TCPIP", "DHCPGuid", ""));
                Assert.Contains("log_message=%%% Rebooting station to set new system ID %%%", log);
                boTaskList after = new boTaskList();
                after.Load("client", PathHelper.GetClientId());
                Assert.Equal(2, after.GetAll().Count);
                Assert.False(Directory.Exists(Path.Combine(PathHelper.GetProductSubFolderPath("client"), oldClient)));
            }
            finally
            {
                // This station's id, its data and its settings as they were.
                PathHelper.DeleteClientId(PathHelper.GetClientId());
                // Writes the old id back and restores the client files, then clears the two TCPIP
                // keys.
                File.WriteAllText(idFile, oldId);
                Directory.CreateDirectory(Path.Combine(clients, oldClient));
                foreach (string file in Directory.GetFiles(kept))
                    File.Copy(file, Path.Combine(clients, oldClient, Path.GetFileName(file)), true);
                config.Write3appsValue("TCPIP", "DHCPTerminal", null);
                config.Write3appsValue("TCPIP", "DHCPGuid", null);
            }
        }

        [Fact]
        public void ProgramErrorGetAsksTheServerAndTakesAnErrorReply()
        {
            _servers.SetData(new Newtonsoft.Json.Linq.JObject { ["settings"] = new Newtonsoft.Json.Linq.JObject(), ["queue"] = new Newtonsoft.Json.Linq.JArray(), ["program_error"] = "no reports" });
            // Only checks that the request is made while the server replies with an error.
            Assert.Contains("request=ProgramErrorGET", ServerLogAfter(TaskZZServerDiagnosis.ProgramErrorGET));
        }
    }
}
