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
