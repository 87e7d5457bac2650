using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
namespace DalteVik.Helper
{
    public static class EagleLog
    {
        const string appName = "eConnect";
        static string logFile = string.Empty;
        static string debugLogFile = string.Empty;
        static string productName = string.Empty;
        static string productNameShort = string.Empty;
        static string productVersion = String.Empty;
        static bool initialized = false;
        static bool logDebug = false;
        static bool logInfo = false;
        static long ftpAttempts = 0;
        static long ftpFailures = 0;
        static string lastFTPFailure = "";

        static Dictionary<string, DateTime> exceptionsLoggedByNameDT = new Dictionary<string, DateTime>();
        static Dictionary<string, int> exceptionsLoggedByNameCount = new Dictionary<string, int>();
        static int exceptionLogTimeout = 5;
        public enum LogEntryType
        {
            Debug,
            Information,
            Warning,
            Exception,
            Note,
            Trace
        }
        public static long FtpAttempts
        {
            get { return ftpAttempts; }
            set { ftpAttempts = value; }
        }

        public static long FtpFailures
        {
            get { return ftpFailures; }
            set { ftpFailures = value; }
        }

        public static string LastFTPFailure
        {
            get { return lastFTPFailure; }
            set { lastFTPFailure = value; }
        }

        private static void Initialize()
        {
            EagleConfiguration configuration = new EagleConfiguration();

            logFile = configuration.Get3logFile();
#if DEBUG
            debugLogFile = Path.Combine(PathHelper.GetProductDataPath(), "ec4audit_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
#endif


            bool.TryParse(configuration.Get3appsValue(appName, "LogDebug", bool.FalseString), out logDebug);
            bool.TryParse(configuration.Get3appsValue(appName, "LogInfo", bool.TrueString), out logInfo);
            productName = Assembly.GetEntryAssembly().GetName().Name;
            switch (productName)
            {
                case "eConnectConsole":
                    productNameShort = "Console";
                    break;
                case "eConnectTaskService":
                    productNameShort = "Service";
                    break;
                case "eConnectTray":
                    productNameShort = "Tray";
                    break;
            }
            productVersion = PathHelper.GetEConnectProductVersion();
            initialized = true;

            exceptionLogTimeout = configuration.GetBeakExceptionLogTimeout();

        }

        public static void Write(Exception ex)
        {
            bool doLog = false;

            // Threads that log at the same time take turns with the counts.
            lock (exceptionsLoggedByNameDT)
            {
                if (exceptionsLoggedByNameDT.ContainsKey(ex.GetType().Name))
                {
                    DateTime lastLoggedTime = exceptionsLoggedByNameDT[ex.GetType().Name];
                    TimeSpan span = DateTime.Now - lastLoggedTime;
                    if (span.TotalMinutes > exceptionLogTimeout)
                    {
                        doLog = true;
                        exceptionsLoggedByNameDT[ex.GetType().Name] = DateTime.Now;
                    }
                    else
                    {
                        int cnt = exceptionsLoggedByNameCount[ex.GetType().Name];
                        cnt++;
                        exceptionsLoggedByNameCount[ex.GetType().Name] = cnt;
                    }
                }
                else
                {
                    exceptionsLoggedByNameDT.Add(ex.GetType().Name, DateTime.Now);
                    exceptionsLoggedByNameCount.Add(ex.GetType().Name, 1);
                    doLog = true;
                }


                if (doLog)
                {
                    EagleLog.Write("(" + exceptionsLoggedByNameCount[ex.GetType().Name].ToString() + ") " + ex.ToString(), LogEntryType.Exception);
                    exceptionsLoggedByNameCount[ex.GetType().Name] = 1;
                }
            }

        }

        public static void Write(string Message)
        {
            Write(Message, LogEntryType.Note);
        }

        public static void Write(string Message, LogEntryType Type)
        {
            try
            {
                EagleConfiguration configuration = new EagleConfiguration();
                string strTrace = configuration.Get3appsValue(appName, "Trace", bool.FalseString);
                bool trace = false;
                bool.TryParse(strTrace, out trace);

                if (Type == LogEntryType.Trace && !trace) return;
                if (Type == LogEntryType.Debug) Type = LogEntryType.Note;

                if (!initialized)
                    Initialize();
                Message = Message.Replace("\r\n", "\n");
                Message = Message.Replace("\r", "\n");
                Message = Message.Replace("\n", "\r\neConnect:                     ");
                string logEntry = (string.IsNullOrEmpty(Thread.CurrentThread.Name)) ?
                    string.Format("{0}: {1:MM/dd/yy HH:mm:ss} - {2} - {3} - {4} - {5}\r\n", appName, DateTime.Now, Type.ToString().PadRight(11), productNameShort, Message, productVersion)
                    : string.Format("{0}: {1:MM/dd/yy HH:mm:ss} - {2} - {3} - {4} - {5} - {6}\r\n", appName, DateTime.Now, Type.ToString().PadRight(11), productNameShort, Message, productVersion, Thread.CurrentThread.Name);
                string fullLogText = "{0:MM/dd/yy HH:mm:ss} - {1} - {2} {3}\r\n";
                string logText = (string.IsNullOrEmpty(Thread.CurrentThread.Name)) ? ((trace) ? "{0:MM/dd/yy HH:mm:ss} - {1} - {2} {3} - {4}\r\n" : fullLogText) : ((trace) ? "{0:MM/dd/yy HH:mm:ss} - {1} - {2} {3} - {4} - {5}\r\n" : fullLogText);
                string eventLogEntry = (string.IsNullOrEmpty(Thread.CurrentThread.Name)) ?
                     string.Format(logText, DateTime.Now, Type.ToString().PadRight(11), Message, productVersion, productName)
                    : ((trace) ?
                     string.Format(logText, DateTime.Now, Type.ToString().PadRight(11), Message, productVersion, Thread.CurrentThread.Name, productName)
                     : string.Format(logText, DateTime.Now, Type.ToString().PadRight(11), Message, productVersion, Thread.CurrentThread.Name));
                Debug.Write(logEntry);
                bool writeToFile = false;
                switch (Type)
                {
                    case LogEntryType.Information:
                        writeToFile = true;
                        break;
                    case LogEntryType.Exception:
                        writeToFile = true;
                        break;
                }

#if DEBUG
                debugLogFile = Path.Combine(PathHelper.GetProductDataPath(), "ec4audit_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                try
                {
                    File.AppendAllText(debugLogFile, eventLogEntry, Encoding.Default);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
#endif
                if (writeToFile)
                {
                    File.AppendAllText(logFile, logEntry, Encoding.Default);
                    if (Type == LogEntryType.Exception)
                    {
                        Write("Extended Exception Information. Last FTP Error = '" + LastFTPFailure + "' Attempts = " + ftpAttempts.ToString() + " Failures= " + ftpFailures.ToString(), LogEntryType.Information);

                    }
                }
            }
            catch { }
        }
        public static void TrimDebugLog()
        {

            try
            {
                EagleConfiguration configuration = new EagleConfiguration();
                int auditLogDays = int.Parse(configuration.Get3appsValue(appName, "AUDITLOGDAYS", configuration.Get3appsValue(appName,"ZZAUDITLOGDAYS", "7")));
                SortedDictionary<DateTime, string> dict = new SortedDictionary<DateTime, string>();
                DirectoryInfo di = new DirectoryInfo(PathHelper.GetProductDataPath());
                foreach (System.IO.FileInfo fileInfo in di.EnumerateFiles("ec4audit_*"))
                {
                    dict.Add(fileInfo.CreationTime, fileInfo.FullName);
                }

                int cnt = dict.Count - auditLogDays;
                if (cnt > 0)
                {
                    int counter = 0;
                    foreach (var kvp in dict)
                    {
                        counter++;
                        try
                        {
                            File.Delete(kvp.Value);
                        }
                        catch (Exception)
                        {
                           
                        }

                        if (counter == cnt) break;
                    }
                    
                }
            }
            catch (Exception)
            {
                
            }


        }
    }
}
