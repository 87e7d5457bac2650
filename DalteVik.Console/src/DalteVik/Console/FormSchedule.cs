/*
 * Edits a task schedule in place. The constructor copies the schedule's type, repeat interval,
 * repeat count and start time into the controls, and the OK handler writes the chosen values back
 * into the same object. A null schedule is replaced by a new one, so the dialog always has an
 * object to edit. UpdateEnabled runs once at load and on every radio change, and enables only the
 * controls that apply to the chosen schedule type. Cancel writes nothing back; OK changes the
 * object and also exposes it through ScheduleObject.
 */
using System;
using System.Windows.Forms;
using DalteVik.BusinessObject;

namespace DalteVik.Console
{
    public partial class FormSchedule : Form
    {
        /// <summary>
        /// The object being edited. It is the instance the caller passed in, or the new one created
        /// for null, so OK changes the caller's object directly.
        /// </summary>
        private boTaskListSchedule _scheduleObject = null;

        /// <summary>
        /// Public result. It holds the same reference as _scheduleObject, set at construction and
        /// again on OK.
        /// </summary>
        public boTaskListSchedule ScheduleObject = null;

        public FormSchedule(boTaskListSchedule ScheduleObject)
        {
            InitializeComponent();

            // initialise ScheduleObject, if it's null
            if (ScheduleObject == null)
            {
                ScheduleObject = new boTaskListSchedule();
            }

            _scheduleObject = ScheduleObject;
            // The constructor parameter has the same name as this field, hence the this.
            // qualifier.
            this.ScheduleObject = ScheduleObject;

            // set radio buttons
            switch (ScheduleObject.ScheduleType)
            {
                case boTaskListSchedule.ScheduleTypeEnum.RunAfterReboot:
                    radioButtonRunAfterReboot.Checked = true;
                    break;
                case boTaskListSchedule.ScheduleTypeEnum.RunOnStartup:
                    radioButtonRunOnStartup.Checked = true;
                    break;
                case boTaskListSchedule.ScheduleTypeEnum.RunEvery:
                    radioButtonRunEvery.Checked = true;
                    break;
                case boTaskListSchedule.ScheduleTypeEnum.RunOnce:
                    radioButtonRunOnce.Checked = true;
                    break;
                default:
                    radioButtonNotScheduled.Checked = true;
                    break;
            }

            // set listBox
            switch (ScheduleObject.RunEveryInterval)
            {
                case boTaskListSchedule.ScheduleIntervalEnum.Seconds:
                    // Indices follow the list's item order: Seconds, Minutes, Hours, Days, Weeks.
                    // Reordering those items in InitializeComponent would break this mapping.
                    listBoxRunEveryInterval.SelectedIndex = 0;
                    break;
                case boTaskListSchedule.ScheduleIntervalEnum.Minutes:
                    listBoxRunEveryInterval.SelectedIndex = 1;
                    break;
                case boTaskListSchedule.ScheduleIntervalEnum.Hours:
                    listBoxRunEveryInterval.SelectedIndex = 2;
                    break;
                case boTaskListSchedule.ScheduleIntervalEnum.Days:
                    listBoxRunEveryInterval.SelectedIndex = 3;
                    break;
                case boTaskListSchedule.ScheduleIntervalEnum.Weeks:
                    listBoxRunEveryInterval.SelectedIndex = 4;
                    break;
                default:
                    // default to Minutes
                    listBoxRunEveryInterval.SelectedIndex = 1;
                    break;
            }

            // set numericUpDown
            if (ScheduleObject.RunEveryValue < numericUpDownRunEveryValue.Minimum)
            {
                // The control accepts 1 to 9999, and assigning an out-of-range Value throws, so
                // the stored value is clamped first. For example, 0 shows as 1 and 12000 shows as
                // 9999.
                numericUpDownRunEveryValue.Value = numericUpDownRunEveryValue.Minimum;
            }
            else if (ScheduleObject.RunEveryValue > numericUpDownRunEveryValue.Maximum)
            {
                numericUpDownRunEveryValue.Value = numericUpDownRunEveryValue.Maximum;
            }
            else
            {
                numericUpDownRunEveryValue.Value = ScheduleObject.RunEveryValue;
            }

            // set time
            dateTimePickerStartTime.Value = DateTime.Today + ScheduleObject.StartTime.TimeOfDay;

            // add event handler
            radioButtonNotScheduled.CheckedChanged += radioButton_CheckedChanged;
            // These handlers are attached only after the radio button has been set from the
            // schedule, so loading does not fire them. The state they would produce is applied
            // once by the UpdateEnabled call at the end.
            radioButtonRunOnStartup.CheckedChanged += radioButton_CheckedChanged;
            radioButtonRunEvery.CheckedChanged += radioButton_CheckedChanged;
            radioButtonRunOnce.CheckedChanged += radioButton_CheckedChanged;
            radioButtonRunAfterReboot.CheckedChanged += radioButton_CheckedChanged;

            // enable/disable settings
            UpdateEnabled();
        }

        private void radioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateEnabled();
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            // Not Scheduled changes only the type; the start time, interval and count already in
            // the object are kept.
            if (radioButtonNotScheduled.Checked)
            {
                _scheduleObject.ScheduleType = boTaskListSchedule.ScheduleTypeEnum.NotScheduled;
            }
            else
            {
                if (radioButtonRunOnStartup.Checked)
                {
                    _scheduleObject.ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunOnStartup;
                }
                else if (radioButtonRunEvery.Checked)
                {
                    _scheduleObject.ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery;

                    // default to 5
                    int value = 5;
                    // Truncating drops any fraction before the text is parsed; for example, 15
                    // becomes "15" and then 15.
                    int.TryParse(Decimal.Truncate(numericUpDownRunEveryValue.Value).ToString(), out value);
                    _scheduleObject.RunEveryValue = value;

                    // The item text is parsed as an enum member name, which works only because the
                    // list items are spelled like the members. Any text that is not a member falls
                    // back to Minutes.
                    string enumString = listBoxRunEveryInterval.SelectedItem.ToString();

                    boTaskListSchedule.ScheduleIntervalEnum runEveryDatePart;
                    if (Enum.IsDefined(typeof(boTaskListSchedule.ScheduleIntervalEnum), enumString))
                    {
                        runEveryDatePart =
                            (boTaskListSchedule.ScheduleIntervalEnum)
                                Enum.Parse(typeof(boTaskListSchedule.ScheduleIntervalEnum), enumString);
                    }
                    else
                    {
                        // default to Minutes
                        runEveryDatePart = boTaskListSchedule.ScheduleIntervalEnum.Minutes;
                    }

                    _scheduleObject.RunEveryInterval = runEveryDatePart;
                }
                else if (radioButtonRunOnce.Checked)
                {
                    _scheduleObject.ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunOnce;
                }
                else if (radioButtonRunAfterReboot.Checked)
                {
                    _scheduleObject.ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunAfterReboot;
                }

                // Every scheduled type, not only Run Once, gets the picker's time of day placed on
                // today's date; for example, a picked 04:45 becomes today at 04:45.
                _scheduleObject.StartTime = DateTime.Today + dateTimePickerStartTime.Value.TimeOfDay;
            }

            // Reassigned for the caller, although it already refers to the same object.
            ScheduleObject = _scheduleObject;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Count and interval are editable only for Run Every, and the start time is editable for
        /// every type except Not Scheduled.
        /// </summary>
        private void UpdateEnabled()
        {
            numericUpDownRunEveryValue.Enabled = radioButtonRunEvery.Checked;
            listBoxRunEveryInterval.Enabled = radioButtonRunEvery.Checked;
            if (listBoxRunEveryInterval.Enabled)
            {
                // The list's back color is set by hand to look active or inactive: the numeric
                // box's color when enabled, the form's color when disabled.
                listBoxRunEveryInterval.BackColor = numericUpDownRunEveryValue.BackColor;
            }
            else
            {
                listBoxRunEveryInterval.BackColor = this.BackColor;
            }

            dateTimePickerStartTime.Enabled = !radioButtonNotScheduled.Checked;
        }
    }
}
