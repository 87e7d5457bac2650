using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DalteVik.Helper;
using DalteVik.Catapult;
using DalteVik.VelmeDex;
using DalteVik.BusinessObject;
using ZZ = DalteVik.VelmeDex;

namespace DalteVik.Task
{
    public class TaskZZResetID : BaseTaskThread
    {
        public const string TaskName = "StationResetID";

        public TaskZZResetID(boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            return TaskName;
        }

        public static void ResetId()
        {
            EagleTcp tcp = null;

            try
            {
                tcp = ZZConnection.Connect();
                IZZService service = ServiceFactory.GetService(tcp);
                IZZLog log = new ZZLog(service);
                string sid;
                string guid = "";
                string oldCid = PathHelper.GetClientId();

                // Create the new system ID and, for DHCP stations, the DHCP GUID

                CreateSystemId(out sid);
                EagleLog.Write("Changing SystemID to " + sid);

                if (IsStationDHCP())
                {
                    CreateDHCPGuid(out guid);
                    EagleLog.Write("Changing DHCP GUID to " + guid);
                }

                ZZ.BaseResponse response = ZZServiceProvider.StationResetIdPost(service, log, guid, sid);

                if (response.error)
                {
                    EagleLog.Write("Unable to reset system ID. Message: " + response.error_message, EagleLog.LogEntryType.Exception);
                    MessageBox.Show(response.error_message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                EagleLog.Write("System ID changing to " + sid);

                if (IsStationDHCP())
                    EagleLog.Write("DHCP GUID changing to " + guid);

                // Reboot station to change systemID and DHCP GUID if needed

                EagleLog.Write("%%% Rebooting station to set new system ID %%%");
                log.AuditLog("%%% Rebooting station to set new system ID %%%");

                ChangeSystemId(sid);

                if (IsStationDHCP())
                {
                    ChangeDHCPGuid(guid);
                }

                // Move the job schedule to the new client ID before the station reboots

                RestoreTaskList(oldCid, PathHelper.GetClientId());
                if (tcp != null)
                    tcp.Disconnect();

                RebootStation();
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            finally
            {
                if (tcp != null)
                    tcp.Disconnect();
            }
        }

        public static bool IsStationDHCP()
        {
            EagleConfiguration config = new EagleConfiguration();
            int dhcp_guid = 0;
            string dhcp_guid_value = config.Get3appsValue("TCPIP", "DHCPTerminal", string.Empty);

            if (int.TryParse(dhcp_guid_value, out dhcp_guid))
                return true;

            return false;
        }

        private static void RebootStation()
        {
            System.Threading.Thread.Sleep(0);
            Org.Mentalis.Utilities.WindowsController.ExitWindows(Org.Mentalis.Utilities.RestartOptions.Reboot, true);
        }

        private static void ChangeDHCPGuid(string dhcp_guid)
        {
            EagleConfiguration config = new EagleConfiguration();
            config.Write3appsValue("TCPIP", "DHCPGuid", dhcp_guid);
        }

        private static void CreateDHCPGuid(out string DHCPguid)
        {
            string hostname = BitConverter.ToString(Encoding.Default.GetBytes(Environment.MachineName.ToUpper())).Replace("-", "").ToUpper();
            DHCPguid = hostname + "|" + Guid.NewGuid().ToString().ToUpper();
        }

        private static void ChangeSystemId(string guid)
        {
            string fileName = Path.Combine(PathHelper.GetProductDataPath(), "ComputerId.txt");

            if (File.Exists(fileName))
                File.Delete(fileName);

            System.IO.File.WriteAllText(fileName, guid);
        }

        private static void CreateSystemId(out string guid)
        {
            guid = Guid.NewGuid().ToString();
        }

        private static void RestoreTaskList(string oldClientId, string newClientId)
        {
            boTaskList oldTasks = new boTaskList();
            boTaskList newTasks = new boTaskList();

            oldTasks.Load("client", oldClientId);
            newTasks.Load("client", newClientId);

            foreach (boTaskListEntry entry in oldTasks.GetAll())
            {
                var task = TaskList.ResolveTask(entry);
                var e = task.boTaskListEntry;
                e.ParameterObjectString = e.ParameterObjectString.Replace(oldClientId, newClientId);
                newTasks.Add(e);
            }

            newTasks.Save("client", newClientId);
            PathHelper.DeleteClientId(oldClientId);
        }

        public override TaskListMessage DoWork()
        {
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
