/*
 * Launches whatever program and arguments the entry's parameter string already holds. Unlike the
 * fixed-program tasks, it does not overwrite them. TaskTestPrintEx also uses it directly to start
 * its helper.
 */
using DalteVik.BusinessObject;
using DalteVik.Helper;

namespace DalteVik.Task
{
    public class TaskGenericCommandEx : BaseTaskProcess
    {
        public const string TaskName = "GenericCommand";

        public TaskGenericCommandEx(boTaskListEntry bo)
            : base(bo)
        {
  
        }

        public override string GetDescription()
        {
            DalteVik.BusinessObject.boParamBaseTaskProcess po = new boParamBaseTaskProcess();
            po.FromString(boTaskListEntry.ParameterObjectString);

            string desc = string.Empty;
            // An entry without a file name shows a fixed text, and RunProcess launches nothing for
            // it.
            if (! string.IsNullOrEmpty(po.FileName))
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
            // The entry's TaskName must be "GenericCommand", or AvoidWork marks it Stopped.
            TaskListMessage TaskMessage = AvoidWork(TaskName);
            if (TaskMessage != null)
                return TaskMessage;

            TaskGenericCommandEx t = new TaskGenericCommandEx(boTaskListEntry);
            t.RunProcess();

            TaskServiceController.SynchronizeNow();

            return DidWork();
        }
    }
}
