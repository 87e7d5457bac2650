/*
 * Gives the station a new system identity registered with the server, then reboots it. ResetId
 * connects, creates a new GUID and, on DHCP stations, a new DHCP identifier, and posts both to the
 * server. Only when the server accepts them does it write the new id to ComputerId.txt and the
 * DHCP value to the configuration, carry the scheduled tasks from the old client id to the new
 * one, and restart Windows. The task-list methods are empty; ResetId is called directly.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Threading;

using DalteVik.Catapult;
using DalteVik.BusinessObject;
using DalteVik.CommonLibrary;
using DalteVik.Helper;
using DalteVik.VelmeDex;
using Org.Mentalis.Utilities;

namespace DalteVik.Task
{
    public class TaskZZResetID : BaseTaskThread
    {
        public const string TaskName = "StationResetID";

        public TaskZZResetID(boTaskListEntry bo) : base(bo)
        {
        }

        public override string GetDescription()
        {
            return TaskName;
        }

        public static void  ResetId()
        {
            EagleTcp		etcp	= null;

            try
            {
                // connect to server
                etcp = ZZConnection.Connect();

                IZZService zzs = ServiceFactory.GetService(etcp);
                IZZLog zzLog = new ZZLog(zzs);

                string shutdownRequest;                            
                string newSystemId = "";

                // Captured before ChangeSystemId rewrites ComputerId.txt. The second
                // PathHelper.GetClientId call, in the RestoreTaskList arguments, happens
                // afterwards, so the two calls bracket the change.
                string oldClientId = PathHelper.GetClientId();

                // shutdownRequest receives a fresh GUID, which is posted as the new system id and
                // later written to ComputerId.txt.
                CreateSystemId(out shutdownRequest);

                EagleLog.Write("Changing SystemID to " + shutdownRequest);
                if (IsStationDHCP())
                {
                    CreateDHCPGuid(out newSystemId);
                    EagleLog.Write("Changing DHCP GUID to " + newSystemId);
                }
                
                // newSystemId is filled only on DHCP stations.
                BaseResponse response = ZZServiceProvider.StationResetIdPost(zzs, zzLog, newSystemId, shutdownRequest);

                // On rejection nothing on the station changes: the error is logged and shown in a
                // dialog, and the old id stays in place.
                if (response.error)
                {
                    EagleLog.Write("Unable to reset system ID. Message: " + response.error_message, EagleLog.LogEntryType.Exception);
                    MessageBox.Show(response.error_message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    EagleLog.Write("System ID changing to " + shutdownRequest);
                    if (IsStationDHCP())
                    {
                        EagleLog.Write("DHCP GUID changing to " + newSystemId);
                    }
                    EagleLog.Write("%%% Rebooting station to set new system ID %%%");
                    zzLog.AuditLog("%%% Rebooting station to set new system ID %%%");

                    // Order matters here. The id file is rewritten before the new client id is
                    // read for RestoreTaskList, and the link is closed before the reboot.
                    ChangeSystemId(shutdownRequest);
                    if (IsStationDHCP())
                    {
                        ChangeDHCPGuid(newSystemId);
                    }          
                    
                    RestoreTaskList(oldClientId, PathHelper.GetClientId());

                    if (etcp != null) etcp.Disconnect();
                    RebootStation();                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown.
                EagleLog.Write(ex);

            }
            finally
            {
                if (etcp != null) etcp.Disconnect();
            }
        }

        /// <summary>
        /// A station counts as DHCP when DHCPTerminal in the TCPIP section parses as an integer.
        /// For example, 12 or 0 gives true, while text such as abc gives false.
        /// </summary>
        public static bool IsStationDHCP()
        {
            EagleConfiguration eagleConfiguration = new EagleConfiguration();
            int terminalID = 0;
            string terminalID_string = eagleConfiguration.Get3appsValue("TCPIP", "DHCPTerminal", string.Empty);

            if (Int32.TryParse(terminalID_string, out terminalID))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        private static void RebootStation()
        {
            // Sleep(0) only yields the rest of the current time slice before the restart is
            // requested.
            Thread.Sleep(0);
            WindowsController.ExitWindows(RestartOptions.Reboot, true);
        }
        
        private static void ChangeDHCPGuid(string dhcp_guid)
        {
            EagleConfiguration eagleConfiguration = new EagleConfiguration();			
			eagleConfiguration.Write3appsValue("TCPIP", "DHCPGuid", dhcp_guid);
        }

        private static void CreateDHCPGuid(out string DHCPguid)
        {
            // Builds the identifier from the upper-cased machine name's bytes in hex, plus a new
            // upper-cased GUID. For example, a machine named ab gives 4142| followed by the GUID.
            string sysGuid = BitConverter.ToString(Encoding.Default.GetBytes(Environment.MachineName.ToUpper())).Replace("-","").ToUpper();
            DHCPguid = sysGuid + "|" + Guid.NewGuid().ToString().ToUpper();
        }

        private static void ChangeSystemId(string guid)
        {
            string newClientIdFilename = Path.Combine(PathHelper.GetProductDataPath(), "ComputerId.txt");
            // Afterwards the file holds only the bare GUID text.
            if (File.Exists(newClientIdFilename)) File.Delete(newClientIdFilename);
            File.WriteAllText(newClientIdFilename, guid);
        }

        private static void CreateSystemId(out string guid)
        {
            guid = Guid.NewGuid().ToString();
        }

        private static void RestoreTaskList(string oldClientId, string newClientId)
        {
            boTaskList oldTaskList = new boTaskList();
            boTaskList newTaskList = new boTaskList();
 
            oldTaskList.Load("client", oldClientId);
            newTaskList.Load("client", newClientId);

            // Each old entry passes through TaskList.ResolveTask and is re-added with every
            // occurrence of the old client id in its parameter string replaced by the new one.
            // Entries already in the new list are kept, and the old client's data is deleted only
            // after the new list is saved.
            foreach (boTaskListEntry b in oldTaskList.GetAll())
            {
                boTaskListEntry newEntry = TaskList.ResolveTask(b).boTaskListEntry;
                newEntry.ParameterObjectString = newEntry.ParameterObjectString.Replace(oldClientId, newClientId);
                newTaskList.Add(newEntry);
            }

            newTaskList.Save("client", newClientId);
            PathHelper.DeleteClientId(oldClientId);
        }

        #region Abstract Implements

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
        #endregion
    }
}
