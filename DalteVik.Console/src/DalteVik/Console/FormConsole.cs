/*
 * Builds the console window in code and fills it from the client's task list and the audit log
 * folder. The constructor lays out a button row and three list boxes, wires their events and calls
 * RefreshLists once. Choosing a log file or toggling the mask box reruns ShowLogLines. New Task
 * and Schedule each open a modal dialog and pass the result to SendToService, after which Report
 * warns on failure and reloads the lists in either case.
 */
using System;
using System.Windows.Forms;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using DalteVik.SharedCSOA;

namespace DalteVik.Console
{
    /// <summary>
    /// The console's main window: the client's user tasks, with New Task, Schedule and CSOA Test,
    /// and the audit log files with the lines of the chosen one. Changes to tasks are sent to the
    /// task service's command channel as task list messages.
    /// </summary>
    public class FormConsole : Form
    {
        /// <summary>
        /// Created when the form is constructed, so the constructor only has to set them up and
        /// wire them; internal, so code in the same assembly can reach them.
        /// </summary>
        internal readonly ListBox listBoxTasks = new ListBox();
        internal readonly ListBox listBoxLogFiles = new ListBox();
        internal readonly ListBox listBoxLogLines = new ListBox();
        internal readonly CheckBox checkBoxMask = new CheckBox();
        internal readonly Button buttonNewTask = new Button();
        internal readonly Button buttonSchedule = new Button();
        internal readonly Button buttonCSOA = new Button();
        internal readonly Button buttonRefresh = new Button();

        /// <summary>
        /// Read through PathHelper on every call rather than kept in a field.
        /// </summary>
        public static string ClientId()
        {
            return PathHelper.GetClientId();
        }

        public FormConsole()
        {
            Text = "Brironix eConnect Console";
            Width = 900;
            Height = 600;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConsole));
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");

            // Top-docked row; each AddButton call sets the caption, hooks the handler and appends
            // the button, so buttons appear in call order.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
            AddButton(buttons, buttonNewTask, "New Task", (s, e) => NewTask());
            AddButton(buttons, buttonSchedule, "Schedule", (s, e) => ScheduleTask());
            AddButton(buttons, buttonCSOA, "CSOA Test", (s, e) => new FormCSOA().Show());
            AddButton(buttons, buttonRefresh, "Refresh", (s, e) => RefreshLists());
            checkBoxMask.Text = "Mask system_id";
            checkBoxMask.AutoSize = true;
            checkBoxMask.UseMnemonic = false;
            // Toggling the mask reloads the lines of the chosen file with or without masking.
            checkBoxMask.CheckedChanged += (s, e) => ShowLogLines();
            buttons.Controls.Add(checkBoxMask);

            listBoxTasks.Dock = DockStyle.Left;
            listBoxTasks.Width = 250;
            listBoxLogFiles.Dock = DockStyle.Left;
            listBoxLogFiles.Width = 200;
            listBoxLogFiles.SelectedIndexChanged += (s, e) => ShowLogLines();
            listBoxLogLines.Dock = DockStyle.Fill;
            listBoxLogLines.HorizontalScrollbar = true;

            // Docking is applied from the last added control to the first. The buttons therefore
            // take the top, the task list the left edge, the log file list sits to its right, and
            // the lines fill the rest. Changing the order of these Add calls changes that layout.
            Controls.Add(listBoxLogLines);
            Controls.Add(listBoxLogFiles);
            Controls.Add(listBoxTasks);
            Controls.Add(buttons);
            // Fills tasks and log files at startup; the lines box stays empty until a file is
            // chosen.
            RefreshLists();
        }

        private static void AddButton(FlowLayoutPanel panel, Button button, string text, EventHandler click)
        {
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            panel.Controls.Add(button);
        }

        /// <summary>
        /// Clears and refills both lists from scratch, so stale entries and selections are dropped.
        /// Task items show their TaskName through ToString.
        /// </summary>
        internal void RefreshLists()
        {
            listBoxTasks.Items.Clear();
            foreach (ViewScheduledTask task in ViewTasks.GetListUserTasks(ClientId()))
                listBoxTasks.Items.Add(task);

            listBoxLogFiles.Items.Clear();
            foreach (LogFileInfo file in ViewAuditLog.GetFileList(PathHelper.GetProductDataPath()))
                listBoxLogFiles.Items.Add(file);
        }

        /// <summary>
        /// Always empties the lines box first; with no file selected it stays empty. The chosen
        /// file name is joined to the product data folder, and the mask check box decides whether
        /// lines come back masked.
        /// </summary>
        internal void ShowLogLines()
        {
            listBoxLogLines.Items.Clear();
            LogFileInfo file = listBoxLogFiles.SelectedItem as LogFileInfo;
            if (file == null)
                return;
            string path = System.IO.Path.Combine(PathHelper.GetProductDataPath(), file.Name);
            foreach (AuditLogInfo line in ViewAuditLog.GetLogList(path, checkBoxMask.Checked))
                listBoxLogLines.Items.Add(line);
        }

        /// <summary>
        /// Sends a task list message for the entry to the task service; false when it cannot be reached.
        /// </summary>
        internal static bool SendToService(boTaskListEntry entry, string action)
        {
            boTaskListMessage message = new boTaskListMessage();
            message.Action = action;
            message.TaskListEntryString = entry.ToString();
            // Only a reply of exactly "OK" counts as sent; any other reply yields false.
            return SocketHelper.SocketTalker(message.ToString()) == "OK";
        }

        private void NewTask()
        {
            using (FormNewTask form = new FormNewTask())
            {
                // Sends only when the dialog returns OK and produced a task. Cancelling sends
                // nothing and leaves the lists untouched.
                if (form.ShowDialog(this) == DialogResult.OK && form.TaskObject != null)
                    Report(SendToService(form.TaskObject, "Create"));
            }
        }

        private void ScheduleTask()
        {
            // Needs a selected task; with none selected the click does nothing.
            ViewScheduledTask task = listBoxTasks.SelectedItem as ViewScheduledTask;
            if (task == null)
                return;
            using (FormSchedule form = new FormSchedule(task.Entry.GetScheduleObject()))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The edited schedule is written into the listed entry before sending, so the
                    // in-memory entry changes even if the service cannot be reached.
                    task.Entry.SetScheduleObject(form.ScheduleObject);
                    Report(SendToService(task.Entry, "Schedule"));
                }
            }
        }

        private void Report(bool sent)
        {
            // Warns only on failure but always reloads the lists afterwards.
            if (!sent)
                MessageBox.Show(this, "The task service could not be reached.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            RefreshLists();
        }
    }
}
