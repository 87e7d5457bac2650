/*
 * Runs the copy program with argument -s through the BaseTaskProcess launch cycle. The path comes
 * from the Applications/UploadMCL setting, which defaults to 3filcpy.exe in the apps directory
 * plus Catapult. The constructor and DoWork both write this path and argument into the entry's
 * parameters, so any stored command line is replaced. DoWork stops on an AvoidWork message;
 * otherwise it launches, calls TaskServiceController.SynchronizeNow and returns DidWork's status.
 */
using DalteVik.BusinessObject;
using DalteVik.Helper;
using System.IO;

namespace DalteVik.Task
{
    public class TaskUploadMCL : BaseTaskProcess
    {
        public const string TaskName = "Upload MCL (Eagle for Auto ONLY)";

        public TaskUploadMCL(boTaskListEntry bo)
            : base(bo)
        {
            EagleConfiguration config = new EagleConfiguration();
            string rootApps = config.Get3appsValue("Directories", "Triad", "C:\\3apps\\");
            // Concatenated without a separator, so the configured directory must end with a
            // backslash; the default gives C:\3apps\Catapult.
            rootApps += "Catapult";

            string exe = config.Get3appsValue("Applications", "UploadMCL", Path.Combine(rootApps, "3filcpy.exe"));

            DalteVik.BusinessObject.boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(bo.ParameterObjectString);
            po.FileName = exe;
            po.Arguments = "-s";
            bo.ParameterObjectString = po.ToString();
        }

        /// <summary>
        /// Gives text such as C:\3apps\Catapult\3filcpy.exe -s, or a fixed text when the parameters
        /// hold no file name.
        /// </summary>
        public override string GetDescription()
        {
            DalteVik.BusinessObject.boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(boTaskListEntry.ParameterObjectString);

            string desc = string.Empty;
            if (!string.IsNullOrEmpty(po.FileName))
            {
                desc = po.FileName;
                if (!string.IsNullOrEmpty(po.FileName))
                    desc += (" " + po.Arguments);
            }
            else
            {
                desc = "No file name specified";
            }
            return desc;
        }
        
        public override TaskListMessage DoWork()
        {
            TaskListMessage TaskMessage = AvoidWork(TaskName);
            if (TaskMessage != null)
                return TaskMessage;

            EagleConfiguration config = new EagleConfiguration();
            string rootApps = config.Get3appsValue("Directories", "Triad", "C:\\3apps\\");
            rootApps += "Catapult";

            string exe = config.Get3appsValue("Applications", "UploadMCL", Path.Combine(rootApps, "3filcpy.exe"));

            DalteVik.BusinessObject.boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(boTaskListEntry.ParameterObjectString);
            po.FileName = exe;
            po.Arguments = "-s";
            boTaskListEntry.ParameterObjectString = po.ToString();

            // Same entry, so the process id and start time from RunProcess reach DidWork and later
            // IsRunning.
            TaskUploadMCL t = new TaskUploadMCL(boTaskListEntry);
            t.RunProcess();
            TaskServiceController.SynchronizeNow();

            return DidWork();
        }
    }
}
