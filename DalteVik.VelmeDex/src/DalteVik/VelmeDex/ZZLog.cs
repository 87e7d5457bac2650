using System;
using System.Linq;
using System.Text;
using DalteVik.Helper;

namespace DalteVik.VelmeDex
{
    public class ZZLog : IZZLog
    {
        private DalteVik.Catapult.EagleTcp etcp = null;
        DalteVik.Catapult.IZZService zzs = null;

        private ZZLog()
        {
        }

        public ZZLog(DalteVik.Catapult.IZZService zzservice)
        {
            this.zzs = zzservice;
        }

        private static void LogErrorResponseMessage(string requestAPI, string errorMessage)
        {
            EagleLog.Write("%%% No reponse calling " + requestAPI + ": " + errorMessage + " %%%", EagleLog.LogEntryType.Exception);
        }

        /// <summary>
        /// Send the log line to the audit log as a queued request.
        /// </summary>
        /// <param name="logLine"></param>
        public void AuditLog(string logLine)
        {
            try
            {
                // Log to audit log via API request.
                if (logLine.Contains('|'))
                {
                    // Request parameters are seperated by a pipe character.
                    // Any pipe characters in the submitted logLine will be converted to asterisk.
                    logLine = logLine.Replace('|', '*');
                }

                if (ConnectionHelper.Connect(out etcp))
                {
                    // Make the AUDIT log call.
                    string response;
                    string smessage = DalteVik.Helper.PathHelper.GetClientId().Substring(7);
                    StringBuilder sbm = new StringBuilder();
                    sbm.Append("system_id=");
                    sbm.Append(smessage);
                    sbm.Append("|request=LogAuditPUT|");
                    sbm.Append("log_message=");
                    sbm.Append(logLine);
                    EagleLog.Write("LogAuditPUT Request = " + sbm.ToString());

                    string rp_start;
                    string errorMessage;
                    bool sent = ConnectionHelper.Transmit(zzs, sbm.ToString(), out response, false, DalteVik.Catapult.AvailableCommands.Queue, out rp_start, out errorMessage);
                    if (sent)
                        EagleLog.Write("LogAuditPUT Response = " + response.ToString());
                    else
                        //show error message as log message
                        LogErrorResponseMessage("LogAuditPUT", errorMessage);
                }

            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            finally
            {
                // closes the connection.
                if (etcp != null)
                {
                    etcp.Disconnect();
                }
            }
        }

        public void ErrorLog(BaseResponse br)
        {
            if (br.error == true)
            {
                this.ErrorLog(br.error_code + " " + br.error_message);
            }
        }

        /// <summary>
        /// Send the log line to the error log as a queued request.
        /// </summary>
        /// <param name="logLine"></param>
        public void ErrorLog(string logLine)
        {
            DalteVik.Catapult.EagleTcp etcp = null;
            try
            {
                // Log to error log via API request.
                if (logLine.Contains('|'))
                {
                    // Request parameters are seperated by a pipe character.
                    // Any pipe characters in the submitted logLine will be converted to asterisk.
                    logLine = logLine.Replace('|', '*');
                }

                if (ConnectionHelper.Connect(out etcp))
                {
                    // Make the ERROR log call.
                    string response;
                    string smessage = DalteVik.Helper.PathHelper.GetClientId().Substring(7);


                    StringBuilder sbm = new StringBuilder();
                    sbm.Append("system_id=");
                    sbm.Append(smessage);
                    sbm.Append("|request=LogErrorPUT|");
                    sbm.Append("log_message=");
                    sbm.Append(logLine);

                    EagleLog.Write("LogErrorPUT Request = " + sbm.ToString());

                    string rp_start;
                    string errorMessage;
                    bool sent = ConnectionHelper.Transmit(zzs, sbm.ToString(), out response, false, DalteVik.Catapult.AvailableCommands.Queue, out rp_start, out errorMessage);

                    if (sent)
                        EagleLog.Write("LogErrorPUT Response = " + response.ToString());
                    else
                        //show error message as log message
                        LogErrorResponseMessage("LogErrorPUT", errorMessage);


                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            finally
            {
                // closes the connection.
                if (etcp != null)
                {
                    etcp.Disconnect();
                }
            }
        }

        public static void LogRequest(string type, string logLine)
        {
            DalteVik.Catapult.EagleTcp etcp = null;
            try
            {
                etcp = ZZConnection.Connect();
                DalteVik.Catapult.IZZService CatapultQService = DalteVik.Catapult.ServiceFactory.GetService(etcp);
                IZZLog log = new ZZLog(CatapultQService);

                if (type.ToLower() == "auditlog")
                {
                    log.AuditLog(logLine);
                }
                else if (type.ToLower() == "errorlog")
                {
                    log.ErrorLog(logLine);
                } 
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
            finally
            {
                // closes the connection.
                if (etcp != null)
                {
                    etcp.Disconnect();
                }
            }
        }
    }
}
