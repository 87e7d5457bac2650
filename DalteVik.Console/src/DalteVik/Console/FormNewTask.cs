/*
 * Offers the user a list of task kinds that are not yet among the client's user tasks. On OK it
 * builds a new enabled user task entry for the chosen name, with a preset schedule for three of
 * the names. The constructor fills the list and removes names already in use, the selection
 * handler controls the OK button, and the OK handler stores the result in TaskObject before
 * closing with DialogResult.OK. Callers should read TaskObject only after an OK result; on Cancel
 * it stays null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalteVik.BusinessObject;

namespace DalteVik.Console
{
    public partial class FormNewTask : Form
    {
        /// <summary>
        /// Result of the dialog. Only the OK path with a selection sets it, so it stays null when
        /// the dialog is cancelled or closes without a selection.
        /// </summary>
        public boTaskListEntry TaskObject = null;

        public FormNewTask()
        {
            InitializeComponent();

            // OK starts disabled because nothing is selected yet; the selection handler attached
            // at the end of the constructor turns it on.
            buttonOk.Enabled = false;
            listBoxTaskType.Items.Clear();

            // Fetched before the list is filled so that the client's existing task names can be
            // removed from it below.
            List<ViewScheduledTask> viewScheduledTaskList =
                ViewTasks.GetListUserTasks(FormConsole.ClientId());

            // Populate List with new tasks options
            listBoxTaskType.Items.Add("Offline Incremental");
            listBoxTaskType.Items.Add("Offline Full Refresh");
            listBoxTaskType.Items.Add("Reboot");
            listBoxTaskType.Items.Add("eSync Publish");
            listBoxTaskType.Items.Add("eSync Subscribe");
            listBoxTaskType.Items.Add("Upload MCL (Eagle for Auto ONLY)");
            listBoxTaskType.Items.Add("Download MCL (Eagle for Auto ONLY)");
            listBoxTaskType.Items.Add("Download ObriTo Images");
            listBoxTaskType.Items.Add("Upload Offline POS Transactions");

            // Remove any existing tasks from the List
            foreach (ViewScheduledTask viewScheduledTask in viewScheduledTaskList)
            {
                // Matching is by exact string equality, so an existing task whose name differs in
                // case or spacing from an entry here leaves that entry in the list. If all nine
                // names are already in use, the list ends up empty and OK can never be enabled.
                if (listBoxTaskType.Items.Contains(viewScheduledTask.TaskName))
                {
                    listBoxTaskType.Items.Remove(viewScheduledTask.TaskName);
                }
            }

            // Attached after the list is filled and pruned, so the setup above cannot trigger it.
            listBoxTaskType.SelectedValueChanged += listBoxTaskType_SelectedValueChanged;
        }

        private void listBoxTaskType_SelectedValueChanged(object sender, System.EventArgs e)
        {
            buttonOk.Enabled = (listBoxTaskType.SelectedItem != null);
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            // Treats a missing selection as a cancel and leaves TaskObject null.
            if (listBoxTaskType.SelectedItem == null)
            {
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }

            boTaskListEntry taskListEntry = new boTaskListEntry();
            // The task name is the list text itself, and the comparisons below only match when it
            // equals those literals exactly.
            taskListEntry.TaskName = listBoxTaskType.SelectedItem.ToString();
            taskListEntry.TaskType = boTaskListEntry.TaskTypeEnum.User;

            // Weekday preset: starts today at 04:45, random delay enabled with value 60, stop time
            // 08:00, kill-after value 120, runs Monday to Saturday but not Sunday.
            if (taskListEntry.TaskName == "Offline Incremental")
            {
                boTaskListSchedule scheduleObject = new boTaskListSchedule();
                scheduleObject.StartTime = DateTime.Today + new System.TimeSpan(04, 45, 00);
                scheduleObject.RandomDelayEnabled = true;
                scheduleObject.RandomDelayValue = 60;
                scheduleObject.StopTimeEnabled = true;
                scheduleObject.StopTime = DateTime.Today + new System.TimeSpan(08, 00, 00);
                scheduleObject.KillAfterValue = 120;
                scheduleObject.RunOnDaysEnabled = true;
                scheduleObject.RunOnDaySunEnabled = false;
                scheduleObject.RunOnDayMonEnabled = true;
                scheduleObject.RunOnDayTueEnabled = true;
                scheduleObject.RunOnDayWedEnabled = true;
                scheduleObject.RunOnDayThuEnabled = true;
                scheduleObject.RunOnDayFriEnabled = true;
                scheduleObject.RunOnDaySatEnabled = true;
                taskListEntry.SetScheduleObject(scheduleObject);
            }

            // Same times and limits as the incremental preset, but the day flags are inverted so
            // it runs on Sunday only.
            if (taskListEntry.TaskName == "Offline Full Refresh")
            {
                boTaskListSchedule scheduleObject = new boTaskListSchedule();
                scheduleObject.StartTime = DateTime.Today + new System.TimeSpan(04, 45, 00);
                scheduleObject.RandomDelayEnabled = true;
                scheduleObject.RandomDelayValue = 60;
                scheduleObject.StopTimeEnabled = true;
                scheduleObject.StopTime = DateTime.Today + new System.TimeSpan(08, 00, 00);
                scheduleObject.KillAfterValue = 120;
                scheduleObject.RunOnDaysEnabled = true;
                scheduleObject.RunOnDaySunEnabled = true;
                scheduleObject.RunOnDayMonEnabled = false;
                scheduleObject.RunOnDayTueEnabled = false;
                scheduleObject.RunOnDayWedEnabled = false;
                scheduleObject.RunOnDayThuEnabled = false;
                scheduleObject.RunOnDayFriEnabled = false;
                scheduleObject.RunOnDaySatEnabled = false;
                taskListEntry.SetScheduleObject(scheduleObject);
            }

            // Reboot preset: fixed start at 04:00 with no random delay, stop at 04:30, kill-after
            // value 10, runs every day of the week.
            if (taskListEntry.TaskName == "Reboot")
            {
                boTaskListSchedule scheduleObject = new boTaskListSchedule();
                scheduleObject.StartTime = DateTime.Today + new System.TimeSpan(04, 00, 00);
                scheduleObject.RandomDelayEnabled = false;
                scheduleObject.RandomDelayValue = 00;
                scheduleObject.StopTimeEnabled = true;
                scheduleObject.StopTime = DateTime.Today + new System.TimeSpan(04, 30, 00);
                scheduleObject.KillAfterValue = 10;
                scheduleObject.RunOnDaysEnabled = true;
                scheduleObject.RunOnDaySunEnabled = true;
                scheduleObject.RunOnDayMonEnabled = true;
                scheduleObject.RunOnDayTueEnabled = true;
                scheduleObject.RunOnDayWedEnabled = true;
                scheduleObject.RunOnDayThuEnabled = true;
                scheduleObject.RunOnDayFriEnabled = true;
                scheduleObject.RunOnDaySatEnabled = true;
                taskListEntry.SetScheduleObject(scheduleObject);
            }

            // Names other than the three above reach this point with no schedule set by this form.
            taskListEntry.Enabled = true;
            taskListEntry.DateAdded = DateTime.Now;

            // Set before closing so the caller can read it once ShowDialog returns OK.
            TaskObject = taskListEntry;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
