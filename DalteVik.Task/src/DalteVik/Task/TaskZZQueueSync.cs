/*
 * Runs the server work-queue synchronisation as a scheduled task. DoWork parses its parameters,
 * opens a link and hands the service, log and manifest helper to TaskWorker.DoWork, which does all
 * the queue work. Unlike the status sync, it tries to connect without a prior ConnectionOK check.
 * Errors are logged, the link is always released and the result is always null.
 */
using System;
using DalteVik.Catapult;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using DalteVik.VelmeDex;

namespace DalteVik.Task
{
    public class TaskZZQueueSync : BaseTaskThread
    {
        public const string TaskName = "ZZQueueSync";
        private boParamZZQueueSync _param;

        public TaskZZQueueSync(boTaskListEntry bo) : base(bo)
        {
        }

        public override string GetDescription()
        {
            // The parameters are parsed here, although the returned description is fixed text.
            boParamZZQueueSync paramZZQueueSync = new boParamZZQueueSync();
            paramZZQueueSync.FromString(boTaskListEntry.ParameterObjectString);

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
            EagleTcp		etcp		    = null;

            try
            {
                _param = new boParamZZQueueSync();
                _param.FromString(boTaskListEntry.ParameterObjectString);

                // connect to server
                if (!ConnectionHelper.Connect(out etcp))
                {
                    return null;
                }
                IZZService zzs = ServiceFactory.GetService(etcp);
                IZZLog zzLog = new ZZLog(zzs);
                ManifestHelper manifestHelper = new ManifestHelper();
                IManifestHeler manifestHelper2 = new ManifestHelper();


                // hand off all the work to the TaskWorker object
                TaskWorker taskWorker = new TaskWorker(zzs, zzLog, manifestHelper2);
                taskWorker.DoWork();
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
    }
}
