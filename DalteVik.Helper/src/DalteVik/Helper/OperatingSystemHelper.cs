/*
 * Collects fixed machine facts once, when the class is first used, and exposes them as read-only
 * static properties. The static constructor queries WMI for the OS caption, service pack, boot
 * time, processor address width and physical memory, and reads the server comment from the
 * registry. The boot time is then refined from the uptime performance counter. If WMI keeps
 * failing, it falls back to Environment values, leaving memory at 0 and the description unset. A
 * separate call reports Terminal Server mode through shlwapi's IsOS.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;

namespace DalteVik.Helper
{
    public static class OperatingSystemHelper
    {
        /// <summary>
        /// Takes one of the OS_ constants below and returns whether that condition holds on this
        /// machine.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        static extern bool IsOS(int os);

        public const int OS_ANYSERVER = 29;

        public const int OS_TERMINALSERVER = 24;

        static string _operatingSystemName;
        static string _operatingSystemRevision;
        static string _operatingSystemArchitecture;
        static long _totalPhysicalMemory;
        static DateTime _lastRebootDateTime;
        static int _logicalProcessorCount;
        static string _computerDescription;

        public static string OperatingSystemName
        {
            get { return _operatingSystemName; }
            private set { _operatingSystemName = value; }
        }

        public static string OperatingSystemRevision
        {
            get { return _operatingSystemRevision; }
            private set { _operatingSystemRevision = value; }
        }

        public static string OperatingSystemArchitecture
        {
            get { return _operatingSystemArchitecture; }
            private set { _operatingSystemArchitecture = value; }
        }

        public static long TotalPhysicalMemory
        {
            get { return _totalPhysicalMemory; }
            private set { _totalPhysicalMemory = value; }
        }

        public static DateTime LastRebootDateTime
        {
            get { return _lastRebootDateTime; }
            private set { _lastRebootDateTime = value; }
        }

        public static int LogicalProcessorCount
        {
            get { return _logicalProcessorCount; }
            private set { _logicalProcessorCount = value; }
        }

        public static string ComputerDescription
        {
            get { return _computerDescription; }
            private set { _computerDescription = value; }
        }

        /// <summary>
        /// Runs once per process on first access, so the first caller may wait through the retries.
        /// There are up to four WMI attempts, with a 10-second sleep after each of the first three
        /// failures, about 30 seconds in the worst case. A successful pass returns early; only
        /// after the fourth failure is the exception logged and the fallback below used.
        /// </summary>
        static OperatingSystemHelper()
        {
            TotalPhysicalMemory = 0;

            for (int loopCounter = 0; loopCounter < 4; loopCounter++)
            {
                try
                {
                    // Only the first matching OS object is used; the loop breaks after it.
                    SelectQuery q = new SelectQuery("SELECT Caption, CSDVersion, LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'");
                    ManagementObjectSearcher s = new ManagementObjectSearcher(q);
                    foreach (ManagementObject mo in s.Get())
                    {
                        if (mo.Properties["Caption"].Value != null)
                        {
                            OperatingSystemName = mo.Properties["Caption"].Value.ToString();
                            // Strips any vendor prefix before "Windows", so "Microsoft Windows 10
                            // Pro" becomes "Windows 10 Pro". A caption that already starts with
                            // "Windows" has index 0 and is left as is.
                            if (OperatingSystemName.IndexOf("Windows") > 0)
                            {
                                OperatingSystemName = OperatingSystemName.Substring(OperatingSystemName.IndexOf("Windows"));
                            }
                            OperatingSystemName = OperatingSystemName.Trim();
                        }
                        else
                        {
                            OperatingSystemName = "Unknown OS";
                        }

                        if (mo.Properties["CSDVersion"].Value != null)
                        {
                            OperatingSystemRevision = mo.Properties["CSDVersion"].Value.ToString();
                        }
                        else
                        {
                            OperatingSystemRevision = string.Empty;
                        }

                        // The WMI boot time is only a default: DetermineLastBootTime prefers the
                        // uptime counter and returns this value only when the counter fails.
                        DateTime lastBootTime = DateTime.MinValue;
                        if (mo.Properties["LastBootUpTime"].Value != null)
                        {
                            lastBootTime = ManagementDateTimeConverter.ToDateTime(mo.Properties["LastBootUpTime"].Value.ToString());
                        }
                        else
                        {
                            lastBootTime = DateTime.MinValue;
                        }

                        LastRebootDateTime = DetermineLastBootTime(lastBootTime);
                        break;
                    }

                    // Only the first processor's address width is used; a width of 64 gives
                    // "64-bit".
                    q = new SelectQuery("SELECT AddressWidth FROM Win32_Processor");
                    s = new ManagementObjectSearcher(q);
                    foreach (ManagementObject mo in s.Get())
                    {
                        if (mo.Properties["AddressWidth"].Value != null)
                        {
                            int result = 32;
                            Int32.TryParse(mo.Properties["AddressWidth"].Value.ToString(), out result);
                            OperatingSystemArchitecture = result + "-bit";
                        }
                        break;
                    }

                    q = new SelectQuery("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                    s = new ManagementObjectSearcher(q);
                    foreach (ManagementObject mo in s.Get())
                    {
                        if (mo.Properties["TotalPhysicalMemory"].Value != null)
                        {
                            // Win32_ComputerSystem reports memory in bytes, and only the first
                            // instance is read.
                            long result = 0;
                            Int64.TryParse(mo.Properties["TotalPhysicalMemory"].Value.ToString(), out result);
                            TotalPhysicalMemory = result;
                        }
                        break;
                    }

                    // A missing key or value leaves ComputerDescription null. Read errors are
                    // caught here so that they cannot trigger a WMI retry.
                    try
                    {
                        string sKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\lanmanserver\parameters";
                        ComputerDescription = (string)Microsoft.Win32.Registry.GetValue(sKeyPath, "srvcomment", null);
                    }
                    catch
                    {
                    }

                    LogicalProcessorCount = Environment.ProcessorCount;
                    return;
                }
                catch (Exception e)
                {
                    if (loopCounter < 3)
                    {
                        System.Threading.Thread.Sleep(10000);
                    }
                    else
                    {
                        EagleLog.Write(e.ToString(), EagleLog.LogEntryType.Exception);
                    }
                    continue;
                }
            }

            // This fallback is reached only after all four WMI attempts failed. The name comes
            // from Environment.OSVersion with the same cut at "Windows", and no service pack is
            // reported.
            OperatingSystemName = Environment.OSVersion.VersionString;
            if (OperatingSystemName.IndexOf("Windows") > 0)
            {
                OperatingSystemName = OperatingSystemName.Substring(OperatingSystemName.IndexOf("Windows"));
            }
            OperatingSystemName = OperatingSystemName.Trim();
            OperatingSystemRevision = string.Empty;

            string sProcessoArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

            // An empty variable, or one whose first three characters match "x86" ignoring case,
            // means 32-bit; any other value, such as AMD64, means 64-bit.
            if (string.IsNullOrEmpty(sProcessoArchitecture) || string.Compare(sProcessoArchitecture, 0, "x86", 0, 3, true) == 0)
            {
                OperatingSystemArchitecture = "32-bit";
            }
            else
            {
                OperatingSystemArchitecture = "64-bit";
            }
            LogicalProcessorCount = Environment.ProcessorCount;

            // TickCount is milliseconds since boot and turns negative after about 24.9 days.
            // Masking with Int32.MaxValue clears the sign bit, so the value stays non-negative but
            // restarts from 0 after that span. For example, a tick count of 3,600,000 gives a boot
            // time one hour ago.
            LastRebootDateTime = System.DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 0, Environment.TickCount & Int32.MaxValue));
        }

        /// <summary>
        /// Computes the boot time as now minus the "System Up Time" counter. The first NextValue
        /// reading is discarded, and the second, in seconds, is used. Any failure, such as a
        /// missing counter or an access error, returns DefaultBootTime.
        /// </summary>
        private static DateTime DetermineLastBootTime(DateTime DefaultBootTime)
        {
            try
            {
                PerformanceCounter pcUptime = new PerformanceCounter("System", "System Up Time");
                pcUptime.BeginInit();
                pcUptime.NextValue();
                TimeSpan ts = TimeSpan.FromSeconds(pcUptime.NextValue());
                pcUptime.Dispose();
                DateTime bootTime = System.DateTime.Now.Subtract(ts);
                return bootTime;
            }
            catch
            {
                return DefaultBootTime;
            }
        }

        /// <summary>
        /// Passes OS_TERMINALSERVER to IsOS and returns its answer unchanged.
        /// </summary>
        public static bool IsTerminalServer()
        {
            return IsOS(OS_TERMINALSERVER);
        }
    }


}
