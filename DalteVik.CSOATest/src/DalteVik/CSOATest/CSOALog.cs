/*
 * Appends lines to a daily file named csoa_ plus yyyyMMdd plus .log in the product data folder and
 * echoes them to debug output. The file name is rebuilt on every call, so writes after midnight go
 * to the next day's file. A failed append is reported only to debug output.
 */
namespace DalteVik.CSOATest
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    public class CSOALog
    {
        public static void Write(string msg)
        {

            string fileName = "csoa_";

            // Resolving the path on each call also recreates the data folders if they have been
            // removed.
            string logPath = Path.Combine(CSOAHelper.GetProductDataPath(), fileName + DateTime.Now.ToString("yyyyMMdd") + ".log");
            string logMsg = string.Format("{0:MM/dd/yy HH:mm:ss} - {1}\r\n", DateTime.Now, msg);

            Debug.WriteLine(logMsg);
            
            try{
            File.AppendAllText(logPath, logMsg,Encoding.Default);
            }catch(Exception e){
                Debug.WriteLine(e);
            }
            
        }

        /// <summary>
        /// Writes the text exactly as given, with no timestamp or line break added, so callers
        /// supply their own formatting.
        /// </summary>
        public static void WriteSummary(string summary)
        {

            string fileName = "csoa_";

            string logPath = Path.Combine(CSOAHelper.GetProductDataPath(), fileName + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Debug.WriteLine(summary);
            try{
                File.AppendAllText(logPath, summary,Encoding.Default);
            }catch(Exception e){
                Debug.WriteLine(e);
            }
            
        }
    }
}
