/*
 * Opens one connection to the store server using the terminal number, GUID, host and port read
 * from configuration, and returns the connected object or null. A failed connect is logged as a
 * warning, and when the out values come back as Y with SA the status is also written as the
 * current error. Any exception is logged and also yields null, so callers only need a null check.
 */
using DalteVik.Catapult;
using DalteVik.Helper;
using System;


namespace DalteVik.VelmeDex
{
    /// <summary>
    ///  This class is used to connect to the Catapult 'server'.
    /// </summary>
    public class ZZConnection
    {
        public static EagleTcp Connect()
        {
            EagleTcp et = null;

            try
            {
                EagleConfiguration eCfg = new EagleConfiguration();

                EagleTcp tmpTcp = new EagleTcp();

                string status, errorFlag, zzHdr;

                int terminal = eCfg.GetDhcpTerminal();
                // The GUID is looked up for the same terminal number that goes into the settings,
                // so the two always match.
                string guid = eCfg.GetDhcpGuid(terminal);

                // The settings are assigned before Connect is called.
                tmpTcp.EagleServerConnectionSettings
                    = new EagleServerConnectionSettings(6, "description", eCfg.GetEagleHost(), eCfg.GetEaglePort(), terminal,
                    guid, false, false, false, false, "eConnect", "eConnect", "4.x");

                if (tmpTcp.Connect(false, out status, out zzHdr, out errorFlag))
                {
                    et = tmpTcp;
                }
                else
                {
                    if (errorFlag == "Y" && zzHdr == "SA")
                        CurrentActionHelper.WriteCurrentError(status);

         
                    System.Diagnostics.Debug.WriteLine("Catapult Connection failed. Status = " + status);
                    EagleLog.Write("Catapult Connection failed. Status = " + status, EagleLog.LogEntryType.Information);
              
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Catapult Connection failed with exception. " + ex.Message);
                EagleLog.Write(ex);
            }


            return et;
        }
    }
}
