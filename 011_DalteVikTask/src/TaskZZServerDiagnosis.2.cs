using System;
using DalteVik.Helper;
using DalteVik.Catapult;
using DalteVik.VelmeDex;
using DalteVik.BusinessObject;
using zz = DalteVik.VelmeDex;

namespace DalteVik.Task
{
    public class TaskZZServerDiagnosis : BaseTaskThread
    {
        public const string TaskName = "ServerDiagnosis";

        public TaskZZServerDiagnosis(boTaskListEntry bo)
            : base(bo)
        {
        }

        public override void Cancel()
        {
        }

        public override TaskListMessage DoWork()
        {
            return null;
        }

        public override string GetDescription()
        {
            return TaskName;
        }

        public override bool IsRunning()
        {
            return false;
        }

        public static void ProgramErrorGET()
        {
            EagleTcp tcp = null;

            try
            {
                if (!ConnectionHelper.Connect(out tcp))
                {
                    return;
                }
                
                IZZService service = ServiceFactory.GetService(tcp);

                IZZLog log = new ZZLog(service);

                ZZServiceProvider.ProgramErrorGet(service, log);

                tcp.Disconnect();
            }
            catch (Exception e)
            {
                EagleLog.Write(e);
            }
            finally
            {
                if (tcp != null)
                    tcp.Disconnect();
            }
        }
    }
}
