using System;
using DalteVik.Helper;
using DalteVik.Catapult;
using DalteVik.VelmeDex;
using DalteVik.BusinessObject;
using zz = DalteVik.VelmeDex;

namespace DalteVik.Task
{
    public class TaskZZQueueSync: BaseTaskThread
    {
        public const string TaskName = "ZZQueueSync";

        private boParamZZQueueSync _param;

        public TaskZZQueueSync(boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            boParamZZQueueSync paramString = new boParamZZQueueSync();
            paramString.FromString(this.boTaskListEntry.ParameterObjectString);
            return "ZZ Queue Sync";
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
            EagleTcp tcp = null;

            try
            {
                _param = new boParamZZQueueSync();
                _param.FromString(this.boTaskListEntry.ParameterObjectString);

                if (!ConnectionHelper.Connect(out tcp))
                {
                    return null;
                }
                
                IZZService service = ServiceFactory.GetService(tcp);

                IZZLog log = new ZZLog(service);

                ManifestHelper fileManifest = new ManifestHelper();
                IManifestHeler manifestHelper = new ManifestHelper();

                TaskWorker worker = new TaskWorker(service, log, manifestHelper);
                worker.DoWork();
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

            return null;
        }
    }
}
