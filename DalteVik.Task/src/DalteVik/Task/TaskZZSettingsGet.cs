/*
 * Fetches settings over a fresh ZZ connection. When the response carries no error flag, its
 * entries go to TaskWorker.ProcessSettingEntries tagged "SettingsGET". The connection is closed in
 * the finally block and exceptions are logged; DoWork always returns null.
 */
using System;

using System.Security.Cryptography;

using DalteVik.Catapult;
using DalteVik.Helper;
using DalteVik.BusinessObject;
using DalteVik.VelmeDex;
using System.Collections.Generic;

namespace DalteVik.Task
{
    public class TaskZZSettingsGet : BaseTaskThread
    {
        public new const string TaskName = "SettingsGet";

        public TaskZZSettingsGet(boTaskListEntry bo): base(bo){}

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
                SettingsGetResponse sgr = ZZServiceProvider.SettingsGet(zzs, zzLog);
                // An error response skips processing without logging anything here.
                if (!sgr.error)
                {
                    // The new dictionary is handed to ProcessSettingEntries and not read again
                    // here, so any effect comes from that call itself.
                    Dictionary<string, string> settings = new Dictionary<string, string>();
                    DalteVik.VelmeDex.TaskWorker.ProcessSettingEntries(sgr.setting_entries, settings, "SettingsGET");
                }
            }
            catch (Exception e)
            {
                EagleLog.Write(e);
            }
            finally
            {
                // Disconnecting in finally closes the connection on both success and failure.
                // eagleTcp stays null if Connect throws, and the null check avoids a second
                // exception.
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

        private void ProcessSettingsGetResponse(IZZService zzs, IZZLog zzLog)
        {
            try
            {
            }
            catch (Exception e)
            {
                EagleLog.Write(e);
            }

        }


    }
}
