/*
 * Closes other running processes recognised by their version information or by loading
 * msvbvm60.dll, and logs the window tree of the calling thread's desktop. The scan walks every
 * process except the current one. It matches first on a description or product-name prefix, then
 * on the loaded module list, and raises a flag when a first-rule match has pos.exe as its main
 * module. The close method stops before touching anything when that flag is set and killPos is
 * false. Otherwise each match goes through TerminateProcess, which asks the main window to close,
 * waits, then kills the process and reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Threading;

namespace DalteVik.Helper
{
    /// <summary>
    /// Outcome for one process. type is "module" when name holds the full path of the main module,
    /// and "process" when that module could not be read and name holds the process name.
    /// </summary>
    public class ProcessKillResult
    {
        public string type;
        public string name;
        /// <summary>
        /// False for the current process, which is never closed; true once Kill and Close have
        /// returned for any other process.
        /// </summary>
        public bool isKilled;
    }

    public class ProcessKiller
    {
        /// <summary>
        /// Returns one result for each process TerminateProcess handled; the list is empty when
        /// nothing matched or when the pos.exe rule below stops the run.
        /// </summary>
        public List<ProcessKillResult> CloseEagleApps(bool killPos)
        {
            List<ProcessKillResult> pkrs = new List<ProcessKillResult>();

            bool posDetected;
            List<Process> eagleProcesses = GetRunningEagleApps(out posDetected);

            // A single pos.exe match protects every other match as well, since nothing at all is
            // closed in that case.
            if (posDetected == true && killPos == false)
                return pkrs;	//we would never kill POS...

            EagleLog.Write("CloseEagleApps, Eagle Process Count = " + eagleProcesses.Count.ToString());

            // Processes are closed one after another, and each one can add a five-second wait, so
            // the call can take several seconds per match.
            foreach (Process process in eagleProcesses)
            {
                ProcessKillResult pkr = TerminateProcess(process);

                if (pkr != null)
                    pkrs.Add(pkr);
            }

            return pkrs;
        }

        /// <summary>
        /// PosDetected is set only when a process matched by the version-info rule has a main
        /// module named pos.exe, compared case-insensitively; matches from the module rule never
        /// set it.
        /// </summary>
        public List<Process> GetRunningEagleApps(out bool PosDetected)
        {
            PosDetected = false;
            List<Process> returnVal = new List<Process>();
            // Processes are compared by Id so that the running helper never lists itself.
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcesses();

            EagleLog.Write("GetRunningEagleApps, Running Processes = " + processes.Length.ToString());

            foreach (Process process in processes)
            {
                if (process.Id != currentProcess.Id)
                {
                    bool detectProcess = false;
                    ProcessModule processMainModule = null;

                    // MainModule throws for processes this one cannot open, such as system or
                    // other-bitness processes; for those processMainModule stays null and the
                    // first rule is skipped.
                    try
                    {
                        processMainModule = process.MainModule;
                    }
                    catch
                    { }

                    //1) Look for E4W Main App (V3.0+)
                    FileVersionInfo fileVersionInfo = null;

                    if (processMainModule != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(processMainModule.FileName))
                            {
                                // FileVersionInfo is only read when the module's file still exists
                                // on disk.
                                if (File.Exists(processMainModule.FileName))
                                    fileVersionInfo = processMainModule.FileVersionInfo;
                            }
                        }
                        catch
                        {
                            EagleLog.Write("GetRunningEagleApps, File Version Info Fail: " + process.ToString());
                        }

                        if (fileVersionInfo != null)
                        {
                            // Either field may match. Both are trimmed and upper-cased, so a
                            // description of " e4w tool" matches the "E4W" prefix.
                            if ((!string.IsNullOrEmpty(fileVersionInfo.FileDescription)
                                    && fileVersionInfo.FileDescription.Trim().ToUpper().StartsWith("E4W"))
                                || (!string.IsNullOrEmpty(fileVersionInfo.ProductName)
                                    && fileVersionInfo.ProductName.Trim().ToUpper().StartsWith("E4W")))
                            {
                                // Marks the process so that the module rule below cannot add it to
                                // the list a second time.
                                detectProcess = true;

                                if (!string.IsNullOrEmpty(fileVersionInfo.FileDescription))
                                    EagleLog.Write("GetRunningEagleApps, Detected E4W, FileDescription = " + fileVersionInfo.FileDescription);
                                else
                                    EagleLog.Write("GetRunningEagleApps, Detected E4W, ProductName = " + fileVersionInfo.ProductName);

                                // Only the module name is compared with pos.exe, not its full
                                // path.
                                if (!string.IsNullOrEmpty(processMainModule.ModuleName) && processMainModule.ModuleName.ToLower() == "pos.exe")
                                {
                                    EagleLog.Write("GetRunningEagleApps, Detected POS Running!");
                                    PosDetected = true;
                                }

                                returnVal.Add(process);
                            }
                        }
                    }

                    //2) Look for using msvbvm60.dll
                    if (!detectProcess)
                    {
                        // Enumerating Modules can throw for processes that are inaccessible or
                        // have exited; such a process is left out of the list.
                        try
                        {
                            foreach (ProcessModule module in process.Modules)
                            {
                                if (!string.IsNullOrEmpty(module.ModuleName) && module.ModuleName.ToLower().Contains("msvbvm60.dll"))
                                {
                                    returnVal.Add(process);
                                    EagleLog.Write("GetRunningEagleApps, Detected msvbvm60.dll, ProcessName = " + process.ProcessName);
                                    // Stops after the first hit, so a process is added at most
                                    // once by this rule.
                                    break;
                                }
                            }
                        }
                        catch
                        {
                            // what can we do?
                        }
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Returns null only for a null process. The name in the result falls back from the main
        /// module path to the process name when the module cannot be read.
        /// </summary>
        public ProcessKillResult TerminateProcess(Process process)
        {
            ProcessKillResult pkr = new ProcessKillResult();

            string type = null, name = null;
            bool isKilled = false;

            if (process == null)
                return null;

            try
            {
                string fileName = process.MainModule.FileName;

                type = "module";
                name = fileName;
            }
            catch
            {
                string fileName = process.ProcessName;

                type = "process";
                name = fileName;
            }

            Process currentProcess = Process.GetCurrentProcess();

            // The current process is reported with isKilled false and left running.
            if (process.Id == currentProcess.Id)
            {
                isKilled = false;
            }
            else
            {
                // The graceful step comes first. CloseMainWindow sends a close request only when
                // the process has a main window, and the process then gets five seconds to exit if
                // it has not done so already; this wait also applies to windowless processes.
                try
                {
                    if (process.MainWindowHandle != IntPtr.Zero)
                    {
                        process.CloseMainWindow();
                        process.Refresh();
                    }

                    if (!process.HasExited)
                    {
                        Thread.Sleep(5000);
                        process.Refresh();
                    }
                }
                catch
                { }

                // Errors from the graceful step are swallowed, but HasExited, Kill and Close here
                // are outside any try, so a failure in them throws to the caller.
                if (!process.HasExited)
                {
                    process.Kill();
                }

                // Close releases the resources of this Process object; it does not stop the
                // process.
                process.Close();
                isKilled = true;
            }

            ProcessKillResult result = new ProcessKillResult();
            result.type = type;
            result.name = name;
            result.isKilled = isKilled;

            return result;
        }

        /// <summary>
        /// Logs the window tree of the calling thread's desktop. The thread's desktop handle gives
        /// the desktop name, which is reopened with enumerate access. Each top-level window is then
        /// walked, with its owning process id and module appended to its line, and everything goes
        /// into one log entry.
        /// </summary>
        public void LogDesktopWindows()
        {
            IntPtr hDeskThread = WindowHelper.GetThreadDesktop(WindowHelper.GetCurrentThreadId());
            String sDesktopName = GetDesktopName(hDeskThread);

            IntPtr hDesk = WindowHelper.OpenDesktop(sDesktopName, 0, false, WindowHelper.ACCESS_MASK.DESKTOP_ENUMERATE);
            List<IntPtr> listDWindows = WindowHelper.GetDesktopWindows(hDesk);

            // With no windows, only a short notice is logged.
            if (listDWindows.Count > 0)
            {
                StringBuilder sbWindow = new StringBuilder();
                sbWindow.Append("Desktop Windows:\r\n");

                foreach (IntPtr ptr in listDWindows)
                {
                    SubNumerateDesktopWindows(ptr, sbWindow, 0, GetProcessDescription(ptr));
                }

                EagleLog.Write(sbWindow.ToString());
            }
            else
                EagleLog.Write("No Desktops Windows Available");

            // The desktop opened above is closed after both branches.
            WindowHelper.CloseDesktop(hDesk);
        }

        /// <summary>
        /// Writes ptr at a tab indent of depth, after first recursing into its enabled popup, then
        /// recurses into its children. A window without text is not written and does not deepen the
        /// indent for its children, so only titled windows add a level. For example, a titled top
        /// window at depth 0 puts its titled child at one tab and that child's titled child at two;
        /// desc appears only on depth-0 lines.
        /// </summary>
        private void SubNumerateDesktopWindows(IntPtr ptr, StringBuilder sb, int depth, string desc)
        {
            IntPtr iLastActivePopup = WindowHelper.GetWindow(ptr, 6);   //6 = GW_ENABLEDPOPUP

            // Without an enabled popup the window itself comes back.
            if (iLastActivePopup.ToInt32() != 0 && iLastActivePopup != ptr)
            {
                // The popup is listed under a "Active Dialog:" line at the current depth and
                // walked one level deeper.
                sb.Append(string.Format("{0}{1}, {2}\r\n", (new string('\t', depth)), iLastActivePopup, "Active Dialog:"));
                SubNumerateDesktopWindows(iLastActivePopup, sb, depth + 1, desc);
            }

            if (ptr.ToInt32() != 0)
            {
                int nextDepth = depth;
                StringBuilder sbWindowText = new StringBuilder(256);
                // Titles are read into a 256-character buffer, so longer titles are cut short.
                WindowHelper.GetWindowText(ptr.ToInt32(), sbWindowText, 256);

                if (sbWindowText.ToString().Trim().Length > 0)
                {
                    nextDepth++;

                    if (depth == 0)
                        sb.Append(string.Format("{0}{1}, {2}{3}\r\n", (new string('\t', depth)), ptr, sbWindowText.ToString().Trim(), desc));
                    else
                        sb.Append(string.Format("{0}{1}, {2}\r\n", (new string('\t', depth)), ptr, sbWindowText.ToString().Trim()));
                }

                List<IntPtr> listChildWindows = WindowHelper.GetChildWindows(ptr);

                if (listChildWindows.Count > 0)
                {
                    foreach (IntPtr wPtr in listChildWindows)
                    {
                        SubNumerateDesktopWindows(wPtr, sb, nextDepth, desc);
                    }
                }
                else
                { }
            }
        }

        /// <summary>
        /// Returns text such as " [(1234) app.exe]" for the process that owns the window, or an
        /// empty string when no process id comes back.
        /// </summary>
        private string GetProcessDescription(IntPtr hWindow)
        {
            string sDesc = string.Empty;

            uint pid = 0;
            WindowHelper.GetWindowThreadProcessId(hWindow, out pid);

            if (pid != 0)
            {
                Process p = Process.GetProcessById((int)pid);
                String sModule = string.Empty;

                // A system or other-bitness process refuses its main module.
                try
                {
                    if (p.MainModule.ModuleName != null)
                        sModule = p.MainModule.ModuleName;
                    else
                        sModule = p.ProcessName;
                }
                catch (Exception)
                {
                    // Falls back to the process name when the main module cannot be read.
                    sModule = p.ProcessName;
                }

                sDesc = " [(" + p.Id.ToString() + ") " + sModule + "]";
            }

            return sDesc;
        }

        /// <summary>
        /// Uses a two-call pattern. The first call, with no buffer, only reports the needed byte
        /// count in lengthNeeded; the second call fills a buffer of that size with the desktop
        /// name.
        /// </summary>
        private String GetDesktopName(IntPtr desktopHandle)
        {
            if (desktopHandle == IntPtr.Zero)
                return null;

            int lengthNeeded = 0;
            String sDesktopName = String.Empty;
            WindowHelper.GetUserObjectInformation(desktopHandle, WindowHelper.UOI_NAME, IntPtr.Zero, 0, ref lengthNeeded);
            IntPtr pNeeded = Marshal.AllocHGlobal(lengthNeeded);
            Boolean success = WindowHelper.GetUserObjectInformation(desktopHandle, WindowHelper.UOI_NAME, pNeeded, lengthNeeded, ref lengthNeeded);

            // The name is copied as ANSI before the buffer is freed, even when the call failed;
            // null is returned in that case.
            sDesktopName = Marshal.PtrToStringAnsi(pNeeded);

            Marshal.FreeHGlobal(pNeeded);

            if (!success)
                return null;

            return sDesktopName;
        }



    }
}
