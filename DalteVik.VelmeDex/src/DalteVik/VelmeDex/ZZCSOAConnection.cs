/*
 * Opens the ESOA link the same way as the plain connect routine, with the same terminal and GUID
 * lookup, but it uses the connect host IP and the CSOA port from configuration. It also attaches a
 * dynamic terminal built from the configured CSOA GUID. The isTransient flag is copied onto the
 * settings before connecting. Failures are written to the general log, a Debug trace and the CSOA
 * log, which also gets the stack trace for exceptions. Every failure path returns null.
 */
using DalteVik.Catapult;
using DalteVik.Helper;
using System;
using System.Diagnostics;

namespace DalteVik.VelmeDex
{
    /// <summary>
    /// /// This class is used to connect to the Catapult 'server'.
    /// </summary>
    public class ZZCSOAConnection
    {
        public static EagleTcp Connect(bool isTransient)
        {
            EagleTcp et = null;

            try
            {
                EagleConfiguration eCfg = new EagleConfiguration();

                EagleTcp tmpTcp = new EagleTcp();

                string status, errorFlag, zzHdr;

                int terminal = eCfg.GetDhcpTerminal();
                string guid = eCfg.GetDhcpGuid(terminal);

                tmpTcp.EagleServerConnectionSettings
                    = new EagleServerConnectionSettings(6, "ESOA Description", eCfg.GetEagleConnectHostIP(), eCfg.GetEagleCSOAPort(), terminal,
                    guid, false, false, false, false, "eConnect", "eConnect", "1.2.3.4");

                // The constructor call above takes neither value, so DynamicTerminal and Transient
                // are set on the settings object afterwards, before Connect runs.
                EsoaTerminal eSoa = new EsoaTerminal(eCfg.GetCsoaGuid());

                tmpTcp.EagleServerConnectionSettings.DynamicTerminal = eSoa;
                tmpTcp.EagleServerConnectionSettings.Transient = isTransient;

                if (tmpTcp.Connect(false, out status, out zzHdr, out errorFlag))
                {
                    et = tmpTcp;
                }
                else
                {
                    // Only a failure whose out values are Y and SA is shown as the current error;
                    // every failure is still logged below.
                    if (errorFlag == "Y" && zzHdr == "SA")
                        CurrentActionHelper.WriteCurrentError(status);


                    System.Diagnostics.Debug.WriteLine("Catapult Connection failed. Status = " + status);
                    EagleLog.Write("Catapult Connection failed. Status = " + status, EagleLog.LogEntryType.Information);
                    CSOALog.Write(String.Format("Catapult Connection failed. Status = " + status));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Catapult Connection failed with exception. " + ex.Message);
                CSOALog.Write(String.Format("Catapult Connection failed with exception. " + ex.Message));
                CSOALog.Write(String.Format("Stack Trace: {0}", ex.StackTrace));
                EagleLog.Write(ex);
            }


            return et;
        }
    }
}
