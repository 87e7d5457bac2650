/*
 * Carries out a control action named by the task-list entry's CustomAction. "Restart" restarts the
 * task service through ServiceStatus, "SynchronizeNow" runs SynchronizeNow, and any other value
 * does nothing. Errors are logged and DoWork always returns null.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using DalteVik.BusinessObject;
using DalteVik.Helper;


namespace DalteVik.Task
{
    public class TaskServiceController : BaseTaskThread
    {
        public new const string TaskName = "ServiceController";

        /// <summary>
        /// With no entry given, an empty boTaskListEntry is used, so GetDescription and DoWork see
        /// its default CustomAction.
        /// </summary>
        public TaskServiceController(): this(new boTaskListEntry())
        {
        }

        public TaskServiceController(boTaskListEntry bo): base(bo)
        {
        }

        public override string GetDescription()
        {
            return boTaskListEntry.CustomAction;
        }

        public override bool IsRunning()
        {
            return false;
        }

        public override void Cancel()
        {
            // no one would call this
            return;
        }

        public override TaskListMessage DoWork()
        {
            try
            {
                switch (boTaskListEntry.CustomAction)
                {
                    case "Restart":
                        RestartTaskService();
                        break;

                    case "SynchronizeNow":
                        SynchronizeNow();
                        break;
                }
            }
            catch (Exception e)
            {
                EagleLog.Write(e.ToString(), EagleLog.LogEntryType.Exception);
            }

            return null;
        }

        private void RestartTaskService()
        {
            ServiceStatus.RestartTaskService();
        }

        // syncs the current task list state with the service
        private static bool synching = false;
        public static void SynchronizeNow()
        {
            if (synching)
                return;

            try
            {
                synching = true;

                boTaskList taskList = new boTaskList();

                // Loads this client's task list, queues a "Start" message for each QueueSync entry
                // and a "Disable" message for each entry marked "StateChanged", then saves the
                // list.
                taskList.Load("client", PathHelper.GetClientId());

                List<boTaskListEntry> boTleList = taskList.GetAll();

                foreach (boTaskListEntry bteTemp in boTleList)
                {
                    if (bteTemp.TaskName == "QueueSync")
                    {
                         TaskListMessage tlmTemp = new TaskListMessage(bteTemp, "Start");
                         TaskListQueue.Enqueue(tlmTemp);
                    }

                    if (bteTemp.CustomAction == "StateChanged")
                    {
                        // The marker is cleared and the entry disabled before the save below, so
                        // the next sync doesn't queue the same disable again.
                        bteTemp.CustomAction = string.Empty;
                        bteTemp.Enabled = false;
                        TaskListMessage tlmTemp = new TaskListMessage(bteTemp, "Disable");
                        TaskListQueue.Enqueue(tlmTemp);
                    }
                }

                taskList.Save("client", PathHelper.GetClientId());
            }
            finally
            {
                synching = false;
            }
        }


    }
}
