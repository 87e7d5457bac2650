/*
 * Task "ManagerStatus": DoWork writes Result "False" into its parameter string, stamps
 * LastRunDateTime and queues nothing; it never reports itself as running and Cancel does nothing.
 */
using System;
using DalteVik.BusinessObject;
using DalteVik.Helper;

namespace DalteVik.Task
{
	class TaskManagerStatus : BaseTaskThread
	{
		public const string TaskName = "ManagerStatus";

        public TaskManagerStatus(boTaskListEntry bo) : base(bo) { }

        public override string GetDescription()
        {
            return TaskName;
        }

        public override bool IsRunning()
        {
            return false;
        }

        public override void Cancel()
        {
        }

		public override TaskListMessage DoWork()
		{
			boParamManagerStatus pvParam = new boParamManagerStatus();
			pvParam.FromString(boTaskListEntry.ParameterObjectString);
			pvParam.Result = bool.FalseString;
			boTaskListEntry.ParameterObjectString = pvParam.ToString();
			boTaskListEntry.LastRunDateTime = DateTime.Now;
			return null;
		}
	}
}
