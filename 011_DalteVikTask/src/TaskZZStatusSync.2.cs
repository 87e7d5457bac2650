using System;
using DalteVik.Helper;
using DalteVik.Catapult;
using DalteVik.VelmeDex;
using CommonLibrary = DalteVik.CommonLibrary;
using DalteVik.BusinessObject;
using zz = DalteVik.VelmeDex;

namespace DalteVik.Task
{
    public class TaskZZStatusSync: BaseTaskThread
    {
        public const string TaskName = "StatusSync";

        private boParamZZStatusSync _param;

        public TaskZZStatusSync(boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            return TaskName;
        }

        public override TaskListMessage DoWork()
        {
            EagleTcp tcp = null;

            try
            {
                _param = new boParamZZStatusSync();
                _param.FromString(this.boTaskListEntry.ParameterObjectString);

                if (!ConnectionHelper.ConnectionOK())
                {
                    return null;
                }

                if (!ConnectionHelper.Connect(out tcp))
                {
                    return null;
                }
                
                IZZService service = ServiceFactory.GetService(tcp);

                IZZLog log = new ZZLog(service);

                CommonLibrary.ClientStatus cstatus = new CommonLibrary.ClientStatus();
                cstatus.Generate(PathHelper.GetClientId());

                ManifestHelper fileManifest = new ManifestHelper();
                IManifestHeler manifestHelper = new ManifestHelper();

                TaskWorker worker = new TaskWorker(service, log, manifestHelper);
                worker.DoStatusUpdate();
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

        public override bool IsRunning()
        {
            return false;
        }

        public override void Cancel()
        {
        }
    }
}
