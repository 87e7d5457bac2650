/*
 * Sends this station's status to the server as a scheduled task. Each run parses its parameters
 * and gives up quietly when ConnectionHelper reports the connection unavailable or no link can be
 * opened. It then builds the service and log objects, generates the client status for the current
 * client id and lets TaskWorker perform the status update. Errors are logged, the link is always
 * released and the run always returns null.
 */
using System;
using DalteVik.Catapult;
using DalteVik.BusinessObject;
using DalteVik.CommonLibrary;
using DalteVik.Helper;
using DalteVik.VelmeDex;

namespace DalteVik.Task
{
    public class TaskZZStatusSync : BaseTaskThread 
    {
        public const string TaskName = "StatusSync";

        private boParamZZStatusSync _param;

        public TaskZZStatusSync(boTaskListEntry bo) : base(bo)
        {
        }

        public override string GetDescription()
        {
            return TaskName;
        }

        public override TaskListMessage DoWork()
        {
            EagleTcp		etcp		    = null;

            try
            {
                // Parameters are read again from the entry on every run, so edits to the task take
                // effect on the next run.
                _param = new boParamZZStatusSync();
                _param.FromString(boTaskListEntry.ParameterObjectString);

                // connect to server
                if (!ConnectionHelper.ConnectionOK())
                {
                    return null;
                }
                if (!ConnectionHelper.Connect(out etcp))
                {
                    return null;
                }

                IZZService zzs = ServiceFactory.GetService(etcp);
                IZZLog zzLog = new ZZLog(zzs);
                
                ClientStatus clientStatus = new ClientStatus();
                clientStatus.Generate(PathHelper.GetClientId());

                ManifestHelper manifestHelper = new ManifestHelper();
                IManifestHeler manifestHelper2 = new ManifestHelper();

                TaskWorker taskWorker = new TaskWorker(zzs, zzLog, manifestHelper2);
                
                taskWorker.DoStatusUpdate();
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            finally
            {
                if (etcp != null) etcp.Disconnect();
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
