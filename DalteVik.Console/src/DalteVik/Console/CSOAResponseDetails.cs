/*
 * Holds process-wide static details of the latest remote request; SetResponse stores "OK" unless
 * HasError reports an error, then stores the message it filled in.
 */
using System;

namespace DalteVik.Console
{
    public static class CSOAResponseDetails
    {
        public static string Request;
        public static int NumberOfRequests = 0;
        public static string Response;
        public static DateTime RequestTime;
        public static void SetResponse(string response)
        {
            string message = string.Empty;
            if (!VelmeDex.CSOAServiceTranslator.HasError(response, out message))
                message = "OK";
            Response = message;
        }
    }
}
