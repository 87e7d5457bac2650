/*
 * Writes a timestamped line to a per-day csoa_ log file in the product data folder and echoes it
 * to debug output. A failed file write is only reported to debug output and never thrown.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace DalteVik.Helper
{
    public class CSOALog
    {

        public static void Write(string msg)
        {
            const string appFileName = "csoa_";

            string logFile = Path.Combine(PathHelper.GetProductDataPath(), appFileName + DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The date in the line is month first with a two-digit year. The line ends in CRLF so
            // each append adds exactly one line.
            string logEntry = string.Format("{0:MM/dd/yy HH:mm:ss} - {1}\r\n", DateTime.Now, msg);

            Debug.WriteLine(logEntry);
            try
            {
                File.AppendAllText(logFile, logEntry, Encoding.Default);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }
    }
}
