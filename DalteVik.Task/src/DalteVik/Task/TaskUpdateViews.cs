/*
 * Runs the view manager program with argument -x through the BaseTaskProcess launch cycle. The
 * program is 3viewmgr.exe in the apps directory plus Catapult unless the Applications/UpdateViews
 * setting names another path. There is no GetDescription override, so the task is described by the
 * entry's task name.
 */
using DalteVik.BusinessObject;
using DalteVik.Helper;
using System.IO;

namespace DalteVik.Task
{
    public class TaskUpdateViews : BaseTaskProcess
    {
        public const string TaskName = "Update Views";

        public TaskUpdateViews(boTaskListEntry bo)
            : base(bo)
        {
            EagleConfiguration config = new EagleConfiguration();
            string rootApps = config.Get3appsValue("Directories", "Triad", "C:\\3apps\\");
            rootApps += "Catapult";

            // The setting replaces the whole path, not only the file name.
            string exe = config.Get3appsValue("Applications", "UpdateViews", Path.Combine(rootApps, "3viewmgr.exe"));

            DalteVik.BusinessObject.boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(bo.ParameterObjectString);
            po.FileName = exe;
            po.Arguments = "-x";
            bo.ParameterObjectString = po.ToString();
        }

        public override TaskListMessage DoWork()
        {
            TaskListMessage TaskMessage = AvoidWork(TaskName);
            if (TaskMessage != null)
                return TaskMessage;

            EagleConfiguration config = new EagleConfiguration();
            string rootApps = config.Get3appsValue("Directories", "Triad", "C:\\3apps\\");
            rootApps += "Catapult";

            string exe = config.Get3appsValue("Applications", "UpdateViews", Path.Combine(rootApps, "3viewmgr.exe"));

            DalteVik.BusinessObject.boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(boTaskListEntry.ParameterObjectString);
            po.FileName = exe;
            po.Arguments = "-x";
            boTaskListEntry.ParameterObjectString = po.ToString();

            // Built on the same entry so that DidWork reads this launch's result.
            TaskUpdateViews t = new TaskUpdateViews(boTaskListEntry);
            t.RunProcess();
            TaskServiceController.SynchronizeNow();

            return DidWork();
        }
    }
}
