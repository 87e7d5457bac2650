/*
 * Lists audit files in a folder by the date encoded in each name, and parses one audit file line
 * by line into time, category and message entries. GetFileList derives the display date, weekday
 * and size from each file's name and length. GetLogList splits each line on " - ", keeps six known
 * categories folded into four, and rebuilds the message differently when IsTraceLog matches. It
 * can also hide text following "system_id=".
 */
using System.Collections.Generic;
using System.IO;

namespace DalteVik.Console
{
    class ViewAuditLog
    {
        public static List<LogFileInfo> GetFileList(string folder)
        {
            List<LogFileInfo> lstLogFiles = new List<LogFileInfo>();

            DirectoryInfo logDir = new DirectoryInfo(folder);
            // Only names starting with "ec4audit_" are listed, in file-system order with no
            // sorting.
            foreach (FileInfo file in logDir.EnumerateFiles("ec4audit_*"))
            {
                string name = file.Name;
                // Takes the text between the first underscore and the next dot, expected as eight
                // digits yyyyMMdd; shorter text makes Substring throw, and nothing here catches
                // it, so the whole listing stops.
                string strDate = name.Split('_')[1].Split('.')[0];
                // Inserting slashes gives yyyy/MM/dd, which DateTime.Parse reads in year-month-day
                // order.
                strDate = strDate.Substring(0, 4) + '/' + strDate.Substring(4, 2) + '/' + strDate.Substring(6, 2);
                System.DateTime dtDate = System.DateTime.Parse(strDate);

                lstLogFiles.Add(new LogFileInfo()
                {
                    Name = file.Name,
                    Date = dtDate.ToString("dd-MMM-yyy"),
                    Day = dtDate.DayOfWeek.ToString(),
                    Size= (file.Length/1024).ToString()+" KB"
                });
            }

            return lstLogFiles;
        }

        /// <summary>
        /// GetLogList uses a match here to drop the last two segments of a line when building its
        /// message.
        /// </summary>
        public static bool IsTraceLog(string log)
        {
            //eConnectTray is added for legacy trace logs.
            if (log.Contains(" - eConnectConsole") || log.Contains(" - eConnectTaskService")  || log.Contains(" - eConnectTray"))
                return true;
            else
                return false;
        }

        public static List<AuditLogInfo> GetLogList(string path, bool mask)
        {
            List<AuditLogInfo> lstAuditLog = new List<AuditLogInfo>();

            if (File.Exists(path))
            {
                using (StreamReader sr = new System.IO.StreamReader(path))
                {
                    while (!sr.EndOfStream)
                    {
                        // The appended newline lands on the last segment and is removed by the
                        // Trim calls below.
                        string log = sr.ReadLine() + System.Environment.NewLine;

                        // After the "eConnect: " prefix is removed, segment 0 is the timestamp,
                        // segment 1 the category and the rest message parts; empty segments are
                        // dropped.
                        string[] logarr = log.Replace("eConnect: ", "").Split(new string[] { " - " }, System.StringSplitOptions.RemoveEmptyEntries);

                        if (logarr.Length <= 2)
                            continue;

                        string category = logarr[1].Trim();

                        if (!(category == "Debug" || category == "Information" || category == "Exception" || category == "Warning" || category == "Note" || category == "Trace"))
                            continue;

                        try
                        {
                            // Warning is shown as Exception and Debug as Note, so entries only
                            // carry Note, Information, Trace or Exception.
                            if (category == "Warning")
                                category = "Exception";

                            if (category == "Debug")
                                category = "Note";

                            // Only the time of day is kept; an unparsable timestamp throws into
                            // the catch and the line is silently skipped.
                            System.TimeSpan timeSpan = System.DateTime.Parse(logarr[0].Trim()).TimeOfDay;
                            string message = "";

                            if (IsTraceLog(log))
                            {
                                // Example: six segments [time, category, a, b, source, x] give "a
                                // - b"; with five or fewer, only segment 2 is used.
                                if (logarr.Length > 5)
                                {
                                    for (int index = 2; index < logarr.Length - 2; index++)
                                        message += logarr[index].Trim() + " - ";

                                    // Trim then TrimEnd remove the final separator's dash, leaving
                                    // one trailing space.
                                    message = message.Trim().TrimEnd('-');
                                }
                                else
                                {
                                    message = logarr[2].Trim();
                                }
                            }
                            else
                            {
                                if (logarr.Length > 3)
                                {
                                    for (int index = 2; index < logarr.Length; index++)
                                        message += logarr[index].Trim() + " - ";

                                    message = message.Trim().TrimEnd('-');
                                }
                                else
                                {
                                    message = logarr[2].Trim();
                                }
                            }

                            // With mask set, the 43 characters from "system_id=" are replaced
                            // wherever they occur; fewer remaining characters make Substring
                            // throw, dropping the line.
                            if (message.IndexOf("system_id=") >= 0 && mask)
                                message = message.Replace(message.Substring(message.IndexOf("system_id="), 43), "system_id=...");

                            lstAuditLog.Add(new AuditLogInfo()
                            {
                                Time = timeSpan.ToString(),
                                Category = category,
                                Message = message
                            });
                        }
                        catch
                        {
                            ;
                        }
                    }
                }
            }

            return lstAuditLog;
        }
    }

    /// <summary>
    /// ToString joins time, category and message with single spaces.
    /// </summary>
    public class AuditLogInfo
    {
        public string Time { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
        public override string ToString()
        {
            return Time + " " + Category + " " + Message;
        }
    }

    public class AuditFullLog : AuditLogInfo
    {
        public string Date { get; set; }
    }
    
    public class LogFileInfo
    {
        public string Name { get; set; }
        public string Date { get; set; }
        public string Day { get; set; }
        public string Size { get; set; }

        /// <summary>
        /// Shows only date and weekday, not name or size.
        /// </summary>
        public override string ToString()
        {
            return Date + " " + Day;
        }
    }
}
