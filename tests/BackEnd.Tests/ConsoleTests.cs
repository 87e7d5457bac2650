/*
 * Drives the console and new-task forms through their private controls, which the tests reach by
 * reflection, and checks what those forms show. The first test rewrites the client's saved task
 * list so that only the entries it chooses exist. It then opens both forms and presses OK on a new
 * task type. The second test writes audit log files into the product data folder and reads back
 * the lists that the console fills from them. Both tests overwrite files that other runs also use.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalteVik.BusinessObject;
using DalteVik.Console;
using DalteVik.Helper;
using Xunit;

namespace BackEnd.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Reads an instance field, public or private, by its name. If the name is missing,
        /// GetField returns null and the cast call throws, which fails the test.
        /// </summary>
        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Turns each ListBox item into its string, so that whole lists can be compared with
        /// Assert.Equal.
        /// </summary>
        static string[] Items(ListBox box)
        {
            return box.Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        [Fact]
        public void ConsoleListsTheUserTasksAndATaskTypePresentIsNotOfferedAgain()
        {
            // Fails the test at once if Settings.WindowsFolder is null, before any saved file is
            // touched.
            Assert.NotNull(Settings.WindowsFolder);
            boTaskList list = new boTaskList();
            list.Load("client", FormConsole.ClientId());
            // Removes every existing user task, so the console's list ends up holding exactly the
            // one added below. ToList copies the matches first, so that removing entries does not
            // disturb the enumeration.
            foreach (boTaskListEntry old in list.GetAll().Where(e => e.TaskType == boTaskListEntry.TaskTypeEnum.User).ToList())
                list.Remove(old.BusinessObjectDetail.InstanceId);
            list.Add(new boTaskListEntry { TaskName = "Reboot", TaskType = boTaskListEntry.TaskTypeEnum.User });
            // A system task is saved as well, so the single-item list checked below shows that the
            // console leaves system tasks out.
            list.Add(new boTaskListEntry { TaskName = "StatusSync", TaskType = boTaskListEntry.TaskTypeEnum.System });
            list.Save("client", FormConsole.ClientId());

            using (FormConsole console = new FormConsole())
                Assert.Equal(new[] { "Reboot" }, Items(Field<ListBox>(console, "listBoxTasks")));

            // The new-task form must not offer Reboot, because a user task of that type is already
            // saved.
            using (FormNewTask newTask = new FormNewTask())
            {
                ListBox types = Field<ListBox>(newTask, "listBoxTaskType");
                Assert.DoesNotContain("Reboot", Items(types));
                Assert.Contains("Offline Incremental", Items(types));
                types.SelectedItem = "Offline Incremental";
                // Invokes the private OK handler directly, with a null sender, as if the button
                // had been pressed. After that, TaskObject holds the new task built from the
                // selected type.
                typeof(FormNewTask).GetMethod("buttonOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(newTask, new object[] { null, EventArgs.Empty });
                boTaskListSchedule schedule = newTask.TaskObject.GetScheduleObject();
                Assert.Equal(boTaskListEntry.TaskTypeEnum.User, newTask.TaskObject.TaskType);
                // The new task's schedule is expected to start today at 4:45 and to run on Monday
                // but not on Sunday.
                Assert.Equal(DateTime.Today.AddHours(4).AddMinutes(45), schedule.StartTime);
                Assert.False(schedule.RunOnDaySunEnabled);
                Assert.True(schedule.RunOnDayMonEnabled);
            }
        }

        [Fact]
        public void AuditLogListsTheFilesAndTheLinesOfOneWithSystemIdMasked()
        {
            string folder = PathHelper.GetProductDataPath();
            string id = Guid.NewGuid().ToString();
            // Writes two well-formed entries and one line that does not parse; the expected list
            // below holds only the two entries.
            File.WriteAllLines(Path.Combine(folder, "ec4audit_20261201.log"), new[]
            {
                "12/01/26 10:00:00 - Information - Startup system_id=" + id + " - 4.610.0.0",
                "12/01/26 10:00:05 - Warning     - Eagle returned nothing - 4.610.0.0",
                "not a log line"
            });
            // An empty log file still gets its own entry in the file list.
            File.WriteAllText(Path.Combine(folder, "ec4audit_20261202.log"), "");
            using (FormConsole console = new FormConsole())
            {
                ListBox files = Field<ListBox>(console, "listBoxLogFiles");
                Assert.Contains("01-Dec-2026 Tuesday", Items(files));
                Assert.Contains("02-Dec-2026 Wednesday", Items(files));
                // Selecting a file by its shown label fills listBoxLogLines with that file's
                // entries.
                files.SelectedIndex = Items(files).ToList().IndexOf("01-Dec-2026 Tuesday");
                ListBox lines = Field<ListBox>(console, "listBoxLogLines");
                // Each entry is shown as time, level and message, followed by a trailing space. A
                // Warning entry is shown with the level Exception.
                Assert.Equal(new[] { "10:00:00 Information Startup system_id=" + id + " - 4.610.0.0 ", "10:00:05 Exception Eagle returned nothing - 4.610.0.0 " }, Items(lines));
                Field<CheckBox>(console, "checkBoxMask").Checked = true;
                // With masking on, the system id keeps only its last characters after an ellipsis.
                // A GUID string is 36 characters long, so Substring(33) leaves three.
                Assert.Equal("10:00:00 Information Startup system_id=..." + id.Substring(33) + " - 4.610.0.0 ", Items(lines)[0]);
            }
        }
    }
}
