using System.Collections.Generic;
using DalteVik.BusinessObject;

namespace DalteVik.Console
{
    /// <summary>
    /// A task of the client's task list, as the console lists it.
    /// </summary>
    public class ViewScheduledTask
    {
        public boTaskListEntry Entry { get; set; }

        public string TaskName
        {
            get { return Entry.TaskName; }
        }

        public override string ToString()
        {
            return TaskName;
        }
    }

    public static class ViewTasks
    {
        /// <summary>
        /// The user's tasks in the task list that the service keeps for the client.
        /// </summary>
        public static List<ViewScheduledTask> GetListUserTasks(string clientId)
        {
            List<ViewScheduledTask> tasks = new List<ViewScheduledTask>();
            boTaskList taskList = new boTaskList();
            taskList.Load("client", clientId);
            foreach (boTaskListEntry entry in taskList.GetAll())
            {
                if (entry.TaskType == boTaskListEntry.TaskTypeEnum.User)
                    tasks.Add(new ViewScheduledTask { Entry = entry });
            }
            return tasks;
        }
    }
}
