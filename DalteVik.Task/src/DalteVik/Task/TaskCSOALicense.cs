/*
 * Stores the entry's CustomAction as the CSOA_LICENSE configuration value and asks for the entry
 * to be deleted. It starts no process, so IsRunning is false and Cancel does nothing.
 */
using DalteVik.BusinessObject;

namespace DalteVik.Task
{
    public class TaskCSOALicense : BaseTaskThread
    {
        public const string TaskName = "CSOA License";

        public TaskCSOALicense()
            : this(new boTaskListEntry())
        {
        }


        public TaskCSOALicense(boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            return base.boTaskListEntry.CustomAction;
        }

        /// <summary>
        /// This class derives from BaseTaskThread directly, so no AvoidWork check runs before the
        /// value is set.
        /// </summary>
        public override TaskListMessage DoWork()
        {
            DalteVik.Helper.EagleLog.Write("CSOA: Task CSOA License is running.", DalteVik.Helper.EagleLog.LogEntryType.Exception);
            Helper.EagleConfiguration.CSOA_LICENSE = base.boTaskListEntry.CustomAction;

            return new TaskListMessage(base.boTaskListEntry, "Delete");

        }


        public override bool IsRunning()
        {
            return false;
        }

        public override void Cancel()
        {
        }
    }
}
