/*
 * Opens a connection through ZZCSOAConnection and sends a transmission over an IZZService, turning
 * exceptions into a false result. Both static methods are Synchronized, so they lock on the
 * CSOAConnectionHelper type and never run at the same time. It keeps no connection state and
 * accepts any non-empty response.
 */
using System;
using DalteVik.Catapult;
using System.Runtime.CompilerServices;

namespace DalteVik.VelmeDex
{
    public class CSOAConnectionHelper
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool Connect(out EagleTcp etcp, bool isTransient)
        {
            etcp = null;
            bool rc = false;
            try
            {
                // Success means only that a non-null EagleTcp came back; an exception is logged
                // and leaves etcp null and the result false.
                etcp = ZZCSOAConnection.Connect(isTransient);
                if (etcp != null)
                    rc = true;
            }
            catch (Exception ex)
            {
                DalteVik.Helper.EagleLog.Write(ex);
            }
            return rc;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool Transmit(IZZService zzs, string transmission, out string response, bool binary, AvailableCommands command, out string rawPreamble, out string errorMessage)
        {
            bool rc = false;
            response = null;
            rawPreamble = null;
            errorMessage = null;

            try
            {
                zzs.Transmit(transmission, out response, binary, command, out rawPreamble);
                // Any non-empty response counts as success with errorMessage left null; an
                // exception goes only to the console and also leaves errorMessage null.
                if (response == null || response.Length == 0)
                {
                    errorMessage = "Check Eagle server Application Error Log or Fatal File Error Log in SHOWLOG";
                    rc = false;
                }
                else
                    rc = true;

            }
            catch (Exception ex)
            {
                Console.WriteLine("CSOA: {0}", ex.Message);
            }
            return rc;
        }


    }
}
