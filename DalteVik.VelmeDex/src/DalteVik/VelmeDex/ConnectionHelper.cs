/*
 * Connects through ZZConnection and sends transmissions over an IZZService, keeping a static flag
 * that records whether the latest Connect or Transmit succeeded. The time of the last successful
 * connect is stored in the 3apps configuration under "eConnect", so the "unable to connect"
 * message can say how long the outage has lasted. Connect and Transmit are Synchronized on the
 * type, so calls from different threads run one at a time.
 */
using System;
using DalteVik.Catapult;
using DalteVik.Helper;
using System.Runtime.CompilerServices;

namespace DalteVik.VelmeDex
{
    public class ConnectionHelper
    {
        /// <summary>
        /// Starts true, so ConnectionOK reports success until the first Connect or Transmit result
        /// overwrites it.
        /// </summary>
        private static bool connectionOK = true;
        private static DateTime connectionDatetime;

        /// <summary>
        /// Round-trips through configuration text in "yyyy-MM-dd HH:mm:ss" form, dropping fractions
        /// of a second; with nothing stored the getter defaults to the current time, so the elapsed
        /// outage reads as zero.
        /// </summary>
        private static DateTime lastConnectionSuccessDateTime
        {
            get
            {
                EagleConfiguration eagleConfiguration = new EagleConfiguration();

                string last = eagleConfiguration.Get3appsValue("eConnect", "LastConnectionSuccessDateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                DateTime lastConnectionSuccessDateTime = DateTime.Parse(last);
                return lastConnectionSuccessDateTime;
            }
            set
            {
                EagleConfiguration eagleConfiguration = new EagleConfiguration();
                eagleConfiguration.Write3appsValue("eConnect", "LastConnectionSuccessDateTime", value.ToString("yyyy-MM-dd HH:mm:ss"));
                connectionDatetime = value;
            }
        }
        public static bool ConnectionOK()
        {
            return connectionOK;
        }

        private static void LogUnableToConnect()
        {
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - lastConnectionSuccessDateTime.Ticks);
            string msg = "Unable to connect to Eagle";
            // Whole seconds since the last success. Example: 150 s gives " for 2 minutes, 30
            // seconds."; 9000 s, past the 7200 s limit, gives " for 2 hours, 30 minutes."; under
            // 10 s only a period is added.
            int seconds = (int)(ts.Ticks / TimeSpan.TicksPerSecond);
            if (seconds < 10)
            {
                msg += ".";
            }
            else if (seconds < 120)
            {
                msg += " for " + seconds + " seconds.";
            }
            else if (seconds < (60 * 120))
            {
                msg += " for " + (seconds / 60) + " minutes, " + ts.Seconds + " seconds.";
            }
            else
            {
                msg += " for " + (seconds / 3600) + " hours, " + ts.Minutes + " minutes.";
            }
            EagleLog.Write(msg, EagleLog.LogEntryType.Exception);

        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool Connect(out EagleTcp etcp)
        {
            bool rc = false;
            etcp = null;
            try
            {

                etcp = ZZConnection.Connect();
                if (etcp != null)
                {
                    // Stored only on success, so later failures keep measuring from the last good
                    // connection.
                    lastConnectionSuccessDateTime = DateTime.Now;
                    rc = true;
                }
                else
                {
                    LogUnableToConnect();

                }
            }

            catch (Exception)
            {
            }
            // An exception skips LogUnableToConnect and is not logged; it only leaves the result
            // false.
            connectionOK = rc;
            return rc;
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool Transmit(IZZService zzs, string transmission, out string response, bool binary, AvailableCommands command, out string rawPreamble, out string errorMessage)
        {
            bool rc = false;
            response = null;
            rawPreamble = null;
            // This text stays in place on success, since only the failure branches replace it.
            errorMessage = "communication error";

            try
            {
                zzs.Transmit(transmission, out response, binary, command, out rawPreamble);
                if (response == null || response.Length == 0)
                {
                    errorMessage = "Check Eagle server Application Error Log or Fatal File Error Log in SHOWLOG";
                    rc = false;
                }
                else if (!response.StartsWith("01"))
                {
                    // A non-empty response must begin with "01" to count as success; otherwise the
                    // whole response text becomes the error message.
                    errorMessage = response;
                    rc = false;
                }
                else
                {
                    rc = true;
                }

            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            // Every Transmit outcome, including an exception, overwrites the shared flag, so one
            // failed transmission makes ConnectionOK false until a later call succeeds.
            connectionOK = rc;
            return rc;
        }


    }
}
