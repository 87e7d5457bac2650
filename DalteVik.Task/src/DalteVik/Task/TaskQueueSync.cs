/*
 * Task "QueueSync": connects to a message queue, drains every message waiting on the queue named
 * by its QueueId parameter, and turns each body into a TaskListMessage placed on TaskListQueue.
 */
using System;
using DalteVik.Helper;
using DalteVik.BusinessObject;
using DalteVik.Queue;

namespace DalteVik.Task
{
	public class TaskQueueSync : BaseTaskThread
	{
		public const string TaskName = "QueueSync";
		boParamQueueSync _param;

        public TaskQueueSync(boTaskListEntry bo) : base(bo) { }

        public override string GetDescription()
        {
            boParamQueueSync syncAction = new boParamQueueSync();
            syncAction.FromString(boTaskListEntry.ParameterObjectString);
            // Enum.GetName returns null when SynchronizeAction holds a value the enum does not
            // define.
            return Enum.GetName(typeof(boParamQueueSync.QueueSynchronizeActionEnum), syncAction.SynchronizeAction);
        }

        public override bool IsRunning()
        {
            // Because this is always false, TaskListThread.IsRunning sees this task as running
            // only while its worker is busy.
            return false;
        }

        public override void Cancel()
        {
        }

		public override TaskListMessage DoWork()
		{
			_param = new boParamQueueSync();
			_param.FromString(boTaskListEntry.ParameterObjectString);

			QueueManager qm = new QueueManager();

			if (!qm.Connect())
			{
				// On a failed connect the manager is still disconnected and nothing is queued.
				qm.Disconnect();
				return null;
			}

			QueueObject qo;
			do
			{
				// Reading stops at the first null, which ends the drain.
				qo = qm.ReceiveMessage(_param.QueueId);

				if (qo != null)
				{
					TaskListMessage m = new TaskListMessage(qo.Body);
					TaskListQueue.Enqueue(m);
				}
			} while (qo != null);

			qm.Disconnect();
			return null;
		}
	}
}
