/*
 * Fetches the server's program error reports on demand. ProgramErrorGET opens a short-lived link,
 * hands it to ZZServiceProvider.ProgramErrorGet and always releases the link in the finally block.
 * A failed connection returns silently and exceptions are logged rather than thrown. The task-list
 * methods are empty.
 */
using System;
using DalteVik.Catapult;
using DalteVik.BusinessObject;
using DalteVik.CommonLibrary;
using DalteVik.Helper;
using DalteVik.VelmeDex;

namespace DalteVik.Task
{
    public class TaskZZServerDiagnosis : BaseTaskThread
    {
        public const string TaskName = "ServerDiagnosis";

        public TaskZZServerDiagnosis(boTaskListEntry bo)
            : base(bo)
        {
        }

        #region abstract implementation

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
        #endregion

        public static void ProgramErrorGET()
        {
            EagleTcp etcp = null;

            try
            {
                // connect to server
                if (!ConnectionHelper.Connect(out etcp))
                {
                    return;
                }
                IZZService zzs = ServiceFactory.GetService(etcp);
                IZZLog zzLog = new ZZLog(zzs);

                // The retrieved reports are handled inside ZZServiceProvider; nothing is returned
                // to the caller.
                ZZServiceProvider.ProgramErrorGet(zzs, zzLog);

                etcp.Disconnect();
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            finally
            {
                if (etcp != null) etcp.Disconnect();
            }
        }
    }


}
