using System;
using System.IO;
using DalteVik.BusinessObject;
using DalteVik.Task;
using Xunit;

namespace BackEnd.Tests
{
    public class TaskTests
    {
        [Theory]
        [InlineData("Offline Incremental", "Getoffln.exe -s")]
        [InlineData("Upload Offline POS Transactions", "uptrxns.exe -s")]
        public void ProcessTaskStartsTheProgramThatTheSettingsName(string task, string expected)
        {
            Assert.NotNull(Settings.WindowsFolder);
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            boTaskListEntry entry = new boTaskListEntry { TaskName = task, TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = true, ParameterObjectString = new boParamBaseTaskProcess().ToString() };
            ITaskThread thread = TaskList.ResolveTask(entry);
            TaskListMessage message = thread.DoWork();
            for (int i = 0; i < 50 && Run.Lines(outside).Length == 0; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(new[] { expected }, Run.Lines(outside));
            boParamBaseTaskProcess started = new boParamBaseTaskProcess();
            started.FromString(thread.boTaskListEntry.ParameterObjectString);
            Assert.Equal(bool.TrueString, started.Started);
            Assert.Equal(boTaskListEntry.CurrentStateEnum.InProcess, message.GetBO() == null ? boTaskListEntry.CurrentStateEnum.Invalid : thread.boTaskListEntry.CurrentState);
        }

        [Fact]
        public void DisabledProcessTaskStartsNothing()
        {
            Assert.NotNull(Settings.WindowsFolder);
            string outside = Path.Combine(Run.NewFolder(), "outside.log");
            Environment.SetEnvironmentVariable("OUTSIDE_PROGRAM_LOG", outside);
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Offline Incremental", Enabled = false, ParameterObjectString = new boParamBaseTaskProcess().ToString() };
            TaskList.ResolveTask(entry).DoWork();
            System.Threading.Thread.Sleep(500);
            Assert.Empty(Run.Lines(outside));
            Assert.Equal(boTaskListEntry.CurrentStateEnum.Stopped, entry.CurrentState);
        }
    }
}

namespace BackEnd.Tests
{
    public class ScheduleRuleTests
    {
        static DateTime Next(boTaskListSchedule schedule, DateTime lastRun)
        {
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Reboot", Enabled = true, LastRunDateTime = lastRun };
            entry.SetScheduleObject(schedule);
            return new TaskListEntry(entry).GetNextRunDateTime();
        }

        static boTaskListSchedule Every30Minutes()
        {
            return new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery, RunEveryValue = 30, RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Minutes, StartTime = DateTime.Today };
        }

        [Fact]
        public void RunEveryIsDueThirtyMinutesAfterTheLastRunToTheWholeMinute()
        {
            DateTime last = DateTime.Now.AddMinutes(-40);
            last = last.AddTicks(-(last.Ticks % TimeSpan.TicksPerSecond));
            Assert.Equal(last.AddMinutes(30).AddSeconds(-last.Second), Next(Every30Minutes(), last));
            Assert.Equal(DateTime.MaxValue, Next(Every30Minutes(), DateTime.Now.AddMinutes(-10)));
        }

        [Fact]
        public void RunEveryWaitsOnADayNotChosenAndAfterTheStopTime()
        {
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

            boTaskListSchedule stop = Every30Minutes();
            stop.StopTimeEnabled = true;
            stop.StopTime = DateTime.Today;
            Assert.Equal(DateTime.MaxValue, Next(stop, DateTime.Now.AddHours(-1)));
        }

        [Fact]
        public void RunOnceRunsOnceItsStartHasPassedAndNotAgainTheSameDay()
        {
            boTaskListSchedule once = new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunOnce, StartTime = DateTime.Now.AddDays(-1) };
            Assert.Equal(DateTime.MinValue, Next(once, DateTime.MinValue));
            Assert.Equal(DateTime.MaxValue, Next(once, DateTime.Now));
        }
    }
}
