/*
 * Relays CSOA service requests from the station to the server and counts them. SendCSOARequest is
 * the main path. It translates the request, makes sure a TCP link and an ESOA session exist, sends
 * the request, and then drops or keeps the link according to the Transient setting.
 * SendPersistCSOARequest and CloseCSOAConnection work on the same static link, so every caller in
 * the process shares one connection, one service object pair and one session flag.
 * ProcessTestConnectRequest opens its own short-lived link for a diagnostic session check. Each
 * counted request updates statistics in the 3apps configuration through RequestIncrement.
 */
using System;
using DalteVik.Catapult;
using DalteVik.BusinessObject;
using DalteVik.VelmeDex;
using zzz = DalteVik.VelmeDex;


namespace DalteVik.Task
{
    public class TaskZZCSOA : BaseTaskThread, IDisposable
    {
        /// <summary>
        /// Task Name
        /// </summary>
        public const string TaskName = "CSOA service request";

        /// <summary>
        /// Raw Transient text from the most recent IsTransient read.
        /// </summary>
        private static string _transient;

        /// <summary>
        /// True once an ESOA session has been opened on the current shared link and is being kept
        /// for reuse. A reconnect, a teardown or an error reply resets it to false, so the next
        /// request opens a fresh session.
        /// </summary>
        private static bool _isESOAConnected;

        private static bool isESOAConnected
        {
            get { return _isESOAConnected; }
            set { _isESOAConnected = value; }
        }

        /// <summary>
        /// this is only used for persistent connection. 
        /// </summary>
        private static EagleTcp etcp = null;

        /// <summary>
        /// Service and log objects that SetEagleConnection builds on top of etcp; they are replaced
        /// and cleared together with etcp.
        /// </summary>
        private static IZZService zzs = null;

        private static IZZLog zzLog = null;

        /// <summary>
        /// Is Transient Connection. Default is not transient
        /// </summary>
        private static bool IsTransient
        {
            // Reads the configuration on every access, so a change takes effect on the next
            // request without a restart. A value starting with f or 0 in any case, such as False
            // or 0, means persistent; anything else, such as True or 1, means transient.
            get
            {
                _transient = new Helper.EagleConfiguration().Get3appsValue("CSOA", "Transient", "False");

                if (_transient.ToLower().StartsWith("f") || _transient.ToLower().StartsWith("0")) return false;
                else return true;
            }
        }


        private bool disposed = false;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="bo"></param>
        public TaskZZCSOA(boTaskListEntry bo)
            : base(bo)
        {
        }

        /// <summary>
        /// get description
        /// </summary>
        /// <returns></returns>
        public override string GetDescription()
        {
            return TaskName;
        }

        /// <summary>
        /// do work
        /// </summary>
        /// <returns></returns>
        public override TaskListMessage DoWork()
        {
            // The scheduled entry point does nothing; all CSOA traffic goes through the static
            // methods, which callers invoke directly.
            return null;
        }

        /// <summary>
        /// is running
        /// </summary>
        /// <returns></returns>
        public override bool IsRunning()
        {
            return false;
        }

        /// <summary>
        /// cancel
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Set eagle connection
        /// </summary>
        /// <param name="etcp"></param>
        /// <param name="isTransient"></param>
        /// <returns></returns>
        private static bool SetEagleConnection(out EagleTcp etcp, bool isTransient)
        {
            // Opens a new link into the shared etcp and rebuilds zzs and zzLog on it only when
            // that succeeds, so all three refer to the same link.
            if (!CSOAConnectionHelper.Connect(out etcp, IsTransient))
            {
                return false;
            }

            zzs = ServiceFactory.GetZZServiceCSOA(etcp);
            zzLog = new ZZLog(zzs);

            return true;
        }

        /// <summary>
        /// set application name
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static string SetApplicationName(string request)
        {
            // A trailing NUL character marks a request from the client application. It is stripped
            // before sending, so "ABC\0" goes out as "ABC" under the CSOA Client name; text
            // without it is sent unchanged as a diagnostic. The name is static, so it applies to
            // every later call until set again.
            if (request.EndsWith("\0"))
            {
                zzz.ZZServiceCSOAProvider.ApplicationName = "CSOA Client";
                return request.Remove(request.Length - 1);
            }
            else
            {
                zzz.ZZServiceCSOAProvider.ApplicationName = "CSOA Diagnostic";
                return request;
            }
        }

        /// <summary>
        /// Set ESOA connection
        /// </summary>
        /// <returns></returns>
        private static string SetESOAConnection()
        {
            // Opens an ESOA session on the shared zzs and returns the raw server reply; callers
            // inspect it with CSOAServiceTranslator.HasError.
            ZZServiceCSOAProvider provider = new ZZServiceCSOAProvider();
            string esoaSessionConnect = ZZServiceCSOAProvider.GetESOASessionConnect();

            ZZServerResponse response = provider.ProcesssESOAConnection(zzs, zzLog, esoaSessionConnect);

            return response.response;
        }

        /// <summary>
        /// this is used for transient connection.
        /// </summary>
        /// <param name="serviceRequest"></param>
        /// <returns></returns>
        public static string SendCSOARequest(string serviceRequest)
        {
            // The translator marks a rejected request with the literal text INVALID, which is
            // turned into an error message before any connection is made.
            CSOAServiceTranslator translator = new CSOAServiceTranslator();
            serviceRequest = translator.TranslateTheRequest(serviceRequest);

            if (serviceRequest == "INVALID")
            {
                return "Request is not valid";
            }

            // Every failure inside, exceptions included, comes back as the result string, so
            // callers get error text through the same channel as server replies.
            try
            {
                if (etcp == null)
                {
                    if (!SetEagleConnection(out etcp, IsTransient)) return "Connection cann't be established.";
                }

                // A link that exists but has dropped is replaced. The new link carries no ESOA
                // session, so the flag is cleared to force a fresh handshake below.
                if (etcp != null && !etcp.Connected())
                {
                    Helper.CSOALog.Write("Existing connection is lost. Reconnecting...");

                    if (SetEagleConnection(out etcp, IsTransient))
                    {
                        Helper.CSOALog.Write("CSOA connection is established.");
                        isESOAConnected = false;
                    }
                    else
                    {
                        etcp = null;
                        isESOAConnected = false;
                        return "Connection cann't be established.";
                    }
                }

                ZZServiceCSOAProvider provider = new ZZServiceCSOAProvider();

                // This must run before sending, because it sets the static application name the
                // provider uses and strips the client marker.
                serviceRequest = SetApplicationName(serviceRequest);

                // The session handshake runs only when no session is being kept. A failed
                // handshake returns its error text and leaves the link in place.
                if (!isESOAConnected)
                {
                    string errorMessage = string.Empty;
                    //connecting ESOA session
                    if (CSOAServiceTranslator.HasError(SetESOAConnection(), out errorMessage)) return errorMessage;

                    // In transient mode the session is never remembered, so every request performs
                    // the handshake again.
                    if (IsTransient)
                    {
                        isESOAConnected = false;
                    }
                    else
                    {
                        isESOAConnected = true;
                    }
                }

                ZZServerResponse response;
                response = ZZServiceCSOAProvider.ProcessCSOARequest(zzs, zzLog, serviceRequest);

                //force to reconnect TCP connection after every CSOA service request to guarantee 
                //everytime to pick a correct outlet
                if (IsTransient || !isESOAConnected)
                {
                    // Drops the link and its service objects together and clears the session flag,
                    // so the next call starts from etcp == null and reconnects.
                    etcp.Disconnect();
                    etcp = null;
                    zzs = null;
                    zzLog = null;
                    isESOAConnected = false;
                }
                string errMsg=string.Empty;
                // In persistent mode an error reply invalidates the kept session, so the next call
                // repeats the handshake on the same link.
                if (isESOAConnected && CSOAServiceTranslator.HasError(response.response,out errMsg))
                {
                    isESOAConnected = false;
                }

                // Only requests that got a server reply are counted; the early returns above skip
                // the statistics.
                RequestIncrement(response.response);
                return response.response;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Process request
        /// </summary>
        /// <returns></returns>
        public static string ProcessTestConnectRequest()
        {
            // A local link that shadows the static etcp, so this check never disturbs a kept
            // persistent connection.
            EagleTcp etcp=null;

            ZZServiceCSOAProvider.ApplicationName = "CSOA Diagnostic";

            try
            {
                string esoaSessionConnect = ZZServiceCSOAProvider.GetESOASessionConnect();
                // Setting RequestName here makes RequestIncrement record the session-connect
                // request as the last request.
                CSOAServiceTranslator.RequestName = CSOAServiceTranslator.SessionConnectEsoa;

                if (!CSOAConnectionHelper.Connect(out etcp, IsTransient))
                {
                    return "Connection cannot be established";
                }

                IZZService zzs = ServiceFactory.GetZZServiceCSOA(etcp);
                IZZLog zzLog = new ZZLog(zzs);

                ZZServiceCSOAProvider provider = new ZZServiceCSOAProvider();

                // Only the logged copy is masked; the unmasked request is the one sent.
                string maskedSessionConnect = ZZServiceCSOAProvider.MaskSessionConnectRequest(esoaSessionConnect);

                Helper.CSOALog.Write(string.Format("Dx:Request = {0}", maskedSessionConnect));
                
                ZZServerResponse response = provider.ProcesssESOAConnection(zzs, zzLog, esoaSessionConnect);
                // The SESS0002 node value is replaced with @ only in the log line. The Replace
                // result is not stored, so the returned string and the one passed to
                // RequestIncrement stay unmasked.
                string token = CSOAServiceTranslator.GetNodeValue(response.response, "SESS0002");
                
                string maskedResponse = response.response;
                Helper.CSOALog.Write(string.Format("Dx:Response = {0}", maskedResponse.Replace(token,"@")));
                etcp.Disconnect();
                RequestIncrement(maskedResponse);
                return response.response;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
           
        }

        /// <summary>
        /// Send persist CSOA request
        /// </summary>
        /// <param name="query"></param>
        /// <param name="IsPeristent"></param>
        /// <returns></returns>
        public static string SendPersistCSOARequest(string query, bool IsPeristent)
        {
            CSOAServiceTranslator translator = new CSOAServiceTranslator();
            query = translator.TranslateTheRequest(query);

            if (query == "INVALID")
            {
                return "Request is not valid";
            }

            // The link and session are set up only when no shared link exists; later calls reuse
            // them as they are. A link this method drops takes its session with it.
            if (etcp == null)
            {
                etcp = new EagleTcp();
                try
                {
                    if (!CSOAConnectionHelper.Connect(out etcp, IsTransient)) return "Connection Cannot be established";
                    zzs = ServiceFactory.GetZZServiceCSOA(etcp);
                    zzLog = new ZZLog(zzs);

                    ZZServiceCSOAProvider provider = new ZZServiceCSOAProvider();

                    ZZServiceCSOAProvider.ApplicationName = "CSOA Diagnostic";
                    string esoaSessionConnect = ZZServiceCSOAProvider.GetESOASessionConnect();

                    ZZServerResponse response = provider.ProcesssESOAConnection(zzs, zzLog, esoaSessionConnect);
                    // A refused session is not kept: the link is dropped and the error returned.
                    string errorMessage;
                    if (CSOAServiceTranslator.HasError(response.response, out errorMessage))
                    {
                        etcp.Disconnect();
                        etcp = null;
                        zzLog = null;
                        zzs = null;
                        return errorMessage;
                    }
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            // A request that translates to an empty string is rejected here rather than sent.
            if (!string.IsNullOrEmpty(query))
            {
                ZZServerResponse response;
                // This call sits outside any try block, unlike the connection step, so its
                // exceptions reach the caller.
                response = ZZServiceCSOAProvider.ProcessCSOARequest(zzs, zzLog, query);

                // A one-off request closes and clears the shared link afterwards and is counted. A
                // persistent request keeps the link open for the next call and is not counted.
                if (!IsPeristent)
                {
                    etcp.Disconnect();
                    etcp = null;
                    zzLog = null;
                    zzs = null;
                    isESOAConnected = false;
                    RequestIncrement(response.response);
                }

                return response.response;
            }
            else return "request not valid";
        }

        /// <summary>
        /// close persistent connection
        /// </summary>
        /// <returns></returns>
        public static string CloseCSOAConnection()
        {
            try
            {
                // If the shared link exists but is already disconnected, it stays assigned and
                // Closed is still returned; SendCSOARequest then sees the lost link and reconnects
                // on its next call.
                if (etcp != null)
                {
                    Helper.CSOALog.Write("Closing current connection");
                    if (etcp.Connected())
                    {
                        etcp.Disconnect();
                        etcp = null;
                        isESOAConnected = false;

                        Helper.CSOALog.Write("Closed current connection.");
                    }
                }
                else
                {
                    Helper.CSOALog.Write("No connections active.");
                    return "Closed";
                }
                return "Closed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// this function just sets the configuraton from f10 diagnostic UI form 
        /// </summary>
        /// <param name="response"></param>
        private static void RequestIncrement(string response)
        {
            // Reads the ClientRequest counter from the 3apps CSOA section, adds one and writes it
            // back; a stored 41 becomes 42.
            DalteVik.Helper.EagleConfiguration eagleConfiguration = new Helper.EagleConfiguration();
            int requestCount = eagleConfiguration.GetCSOARequests();
            requestCount++;

            eagleConfiguration.Write3appsValue("CSOA", "ClientRequest", requestCount.ToString());
            // LastRequest takes whatever CSOAServiceTranslator.RequestName holds at this moment.
            eagleConfiguration.Write3appsValue("CSOA", "LastRequest", CSOAServiceTranslator.RequestName);

            string errorMessage = string.Empty;
            // LastResponse is OK for a reply without error, otherwise the error text HasError
            // extracted.
            if (!CSOAServiceTranslator.HasError(response, out errorMessage)) errorMessage = "OK";

            eagleConfiguration.Write3appsValue("CSOA", "LastResponse", errorMessage);
            // Local time, written as day, abbreviated month name, four-digit year and a 12-hour
            // clock with an AM or PM suffix.
            eagleConfiguration.Write3appsValue("CSOA", "LastRequestTime", DateTime.Now.ToString("dd-MMM-yyyy hh:mm:sstt"));
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The cleared fields are static, so disposing any one instance drops the link shared by
        /// the whole process. The link is only dereferenced here, not disconnected.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed resources here
                    etcp = null;
                    zzs = null;
                    zzLog = null;
                }
            }
            disposed = true;
        }

        #endregion
    }
}
