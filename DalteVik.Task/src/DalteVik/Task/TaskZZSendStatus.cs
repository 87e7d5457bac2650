/*
 * Sends this client's status once over a fresh ZZ connection, passing the SECONDSMAXINFOPUT and
 * IGNOREINFOPUT settings. The connection is closed in the finally block whether or not sending
 * succeeded. Errors are logged and DoWork returns null.
 */
using System;
using DalteVik.Catapult;
using DalteVik.VelmeDex;
using DalteVik.BusinessObject;
using DalteVik.Helper;


namespace DalteVik.Task
{
    public class TaskZZSendStatus : BaseTaskThread
    {
        public new const string TaskName = "SendStatus";

        public TaskZZSendStatus(boTaskListEntry bo): base(bo){}

        public override string GetDescription()
        {
            return TaskName;
        }

        public override TaskListMessage DoWork()
        {
            EagleTcp eagleTcp = null;
            try
            {
                eagleTcp = ZZConnection.Connect();
                IZZService zzs = ServiceFactory.GetService(eagleTcp);
                IZZLog zzLog = new ZZLog(zzs);
                // Int32.Parse throws if SECONDSMAXINFOPUT is missing or not a whole number; the
                // catch logs it and no status is sent.
                ZZServiceProvider.SendStatus(zzs, zzLog, false, Int32.Parse(GetSettingsValue("SECONDSMAXINFOPUT")), GetSettingsValue("IGNOREINFOPUT"));
            }
            catch (Exception e)
            {
                EagleLog.Write(e);
            }
            finally
            {
                if (eagleTcp != null) eagleTcp.Disconnect();
            }
            return null;
        }

        public override bool IsRunning()
        {
            return false;
        }

        public override void Cancel()
        {
            // no one would call this
            return;
        }

        public static string GetSettingsValue(string name)
        {
            string value = "";
            string responseCode, responseText, details;

            // The response code, text and details from TaskWorker are discarded; only the value is
            // returned.
            value = TaskWorker.GetSettingsValue(name, out responseCode, out responseText, out details);
            return value;
        }
    }
}
