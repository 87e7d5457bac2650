/*
 * Runs the offline-files program with the "-s" argument as an external process task. The
 * constructor resolves the program path from configuration and writes it, with the arguments, back
 * into the entry's parameter string, which GetDescription reads to show the command line. DoWork
 * repeats that resolution, hands the updated entry to a fresh instance, calls RunProcess on it and
 * then requests synchronization.
 */
using System.IO;
using Org.Mentalis.Utilities;

namespace DalteVik.Task
{
    public class TaskEagleGetOffline : BaseTaskProcess
    {
        public const string TaskName = "Offline Incremental";

        public TaskEagleGetOffline(DalteVik.BusinessObject.boTaskListEntry bo) : base(bo)
        {
            DalteVik.Helper.EagleConfiguration oConfig = new DalteVik.Helper.EagleConfiguration();
            string sAppsDir = oConfig.Get3appsValue("Directories", "Applications", @"C:\3apps\Catapult\");
            // The Applications directory has a built-in default, and the GetOfflineFiles key, when
            // set, replaces the combined default path.
            string sFile = oConfig.Get3appsValue("Applications", "GetOfflineFiles", Path.Combine(sAppsDir, "Getoffln.exe"));
            BusinessObject.boParamBaseTaskProcess param = new BusinessObject.boParamBaseTaskProcess();
            // Other parameter fields are kept; only the file name and arguments are overwritten
            // before the string is stored back for the base class to use.
            param.FromString(boTaskListEntry.ParameterObjectString);
            param.FileName = sFile;
            param.Arguments = "-s";
            boTaskListEntry.ParameterObjectString = param.ToString();
        }

        public override string GetDescription()
        {
            BusinessObject.boParamBaseTaskProcess processInfo = new BusinessObject.boParamBaseTaskProcess();
            processInfo.FromString(boTaskListEntry.ParameterObjectString);

            string s = string.Empty;
            // Arguments are appended after a space whenever a file name is present.
            if (!string.IsNullOrEmpty(processInfo.FileName))
            {
                s = processInfo.FileName;
                if (!string.IsNullOrEmpty(processInfo.FileName))
                {
                    s = s + " " + processInfo.Arguments;
                }
            }
            else
            {
                s = "No file name specified";
            }

            return s;
        }

        public override DalteVik.Task.TaskListMessage DoWork()
        {
            // A non-null message from AvoidWork means this run is skipped, and that message is
            // returned as it is.
            TaskListMessage noWork = AvoidWork(TaskName);
            if (noWork != null) { return noWork; }

            // Configuration is read again so that changes made since construction take effect.
            DalteVik.Helper.EagleConfiguration oConfig = new DalteVik.Helper.EagleConfiguration();
            string sAppsDir = oConfig.Get3appsValue("Directories", "Applications", @"C:\3apps\Catapult\");
            string sFile = oConfig.Get3appsValue("Applications", "GetOfflineFiles", Path.Combine(sAppsDir, "Getoffln.exe"));
            BusinessObject.boParamBaseTaskProcess param = new BusinessObject.boParamBaseTaskProcess();
            param.FromString(boTaskListEntry.ParameterObjectString);
            param.FileName = sFile;
            param.Arguments = "-s";
            boTaskListEntry.ParameterObjectString = param.ToString();

            // The new instance's constructor writes the same values once more before RunProcess
            // uses them.
            TaskEagleGetOffline process = new TaskEagleGetOffline(boTaskListEntry);
            process.RunProcess();

            TaskServiceController.SynchronizeNow();
            return DidWork();
        }
    }
}
