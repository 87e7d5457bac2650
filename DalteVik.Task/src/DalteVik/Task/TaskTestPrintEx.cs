/*
 * Handles an entry whose CustomAction is the test-page action: it asks a TCP/IP helper program to
 * print a test page on the printer named in the entry's test-print parameters. It builds a
 * separate task list entry holding the helper's command line and launches that entry through
 * TaskGenericCommandEx, so the launch result is stored there, not on this entry. Any other
 * CustomAction only updates the state. Either way the entry ends NonScheduled with a fresh run
 * time, because no DidWork call follows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DalteVik.BusinessObject;
using DalteVik.Helper;


namespace DalteVik.Task
{
    public class TaskTestPrintEx : BaseTaskProcess
    {
        public const string TaskName = "Print Test Page";

        public TaskTestPrintEx(boTaskListEntry bo)
            : base(bo)
        {
        }

        public override string GetDescription()
        {
            return TaskName + " - " + boTaskListEntry.CustomAction;
        }
        
        public override TaskListMessage DoWork()
        {
            TaskListMessage TaskMessage = AvoidWork(TaskName);
            if (TaskMessage != null)
                return TaskMessage;

            DalteVik.BusinessObject.boParamTestPrintEx po = new boParamTestPrintEx();
            po.FromString(boTaskListEntry.ParameterObjectString);

            // Print Test Page from eListener
            EagleLog.Write("eListener: Task test print has started", EagleLog.LogEntryType.Information);
            if (boTaskListEntry.CustomAction == "eListener Test Page")
            {
                EagleConfiguration config = new EagleConfiguration();

                // The helper name and directory come from settings; with defaults the path is
                // C:\3apps\Catapult\3lHelper.exe.
                string tcpHelperEXE = config.Get3appsValue("TCPIP", "Helper", "3lHelper.exe");
                string rootApps = config.Get3appsValue("Directories", "Applications", "C:\\3apps\\Catapult\\");
                String tcpHelperPath = System.IO.Path.Combine(rootApps, tcpHelperEXE);

                if (System.IO.File.Exists(tcpHelperPath))
                {
                    PrinterHelper.LegacyPrinterRegistration(po.Printer);

                    DalteVik.BusinessObject.boParamBaseTaskProcess po2 = new boParamBaseTaskProcess();
                    po2.FromString(boTaskListEntry.ParameterObjectString);
                    po2.FileName = tcpHelperPath;
                    // The printer name is escaped because it sits inside the quoted -m value. A
                    // printer \\srv\p\ becomes TestPage|\\srv\p\\ between the quotes.
                    po2.Arguments = "-e -s -m \"TestPage|" + EscapeQuotedArgument(po.Printer) + "\"";

                    // RunProcess reads only the parameter string, so this copy needs no task name;
                    // it takes this entry's schedule and state.
                    boTaskListEntry tle = new DalteVik.BusinessObject.boTaskListEntry();
                    tle.ParameterObjectString = po2.ToString();
                    tle.SetScheduleObject(boTaskListEntry.GetScheduleObject());
                    tle.SetStateObject(boTaskListEntry.GetStateObject());

                    if (po.Printer.StartsWith("\\\\"))
                    {
                        // The share's account is a setting of the station; without one the service's own credentials are used.
                        string shareUser = config.Get3appsValue("eConnect", "PrintShareUser", "");
                        string sharePassword = config.Get3appsValue("eConnect", "PrintSharePassword", "");
                        // Empty settings are passed as null rather than as empty strings.
                        NetworkShare share = new NetworkShare(po.Printer, shareUser == "" ? null : shareUser, sharePassword == "" ? null : sharePassword, false);
                    }

                    // Send Test Page using GenericCommand
                    TaskGenericCommandEx o = new TaskGenericCommandEx(tle);
                    o.RunProcess();

                    EagleLog.Write("eListener: Task test print has started", EagleLog.LogEntryType.Information);

                    boTaskListEntry.StatusString = "Test page request sent to eListener";

                    // Takes time to print Startup Page by eListener
                    // To avoid to start printing it twice, we sleep for a while
                    System.Threading.Thread.Sleep(5000);
                }
                else
                {
                    boTaskListEntry.StatusString = "eListener not found";
                    EagleLog.Write("eListener: lhelper not found.", EagleLog.LogEntryType.Exception);
                }
            }

            // Set even after a launch, so this path does not report the task as InProcess.
            boTaskListEntry.CurrentState = boTaskListEntry.CurrentStateEnum.NonScheduled;
            boTaskListEntry.LastRunDateTime = DateTime.Now;

            return new TaskListMessage(boTaskListEntry, "status");
        }

        // Escapes text placed inside a double-quoted command-line argument,
        // following the Windows command-line parsing rules.
        private static string EscapeQuotedArgument(string value)
        {
            // Backslashes are counted and written only once the next character is known. Before a
            // quote they are doubled and one more escapes the quote. Before any other character
            // they stay as they are. At the end they are doubled, so the closing quote that
            // follows is not escaped. For example, a"b becomes a\"b and a\"b becomes a\\\"b; null
            // or empty input comes back unchanged.
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder sb = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(c);
                }
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }
    }
}
