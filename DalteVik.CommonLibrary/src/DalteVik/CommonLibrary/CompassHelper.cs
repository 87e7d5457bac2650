using System;
using DalteVik.Helper;
using Microsoft.Win32;

namespace DalteVik.CommonLibrary
{
    /// <summary>
    /// What the client status reports of Compass: its install entry among the installed programs,
    /// and the database settings it is configured with in 3apps.ini.
    /// </summary>
    public static class CompassHelper
    {
        /// <summary>
        /// Throws when Compass is not installed.
        /// </summary>
        public static string GetInstalledCompassVersion()
        {
            return InstalledPrograms.Find("Compass").GetValue("DisplayVersion", "").ToString();
        }

        public static string GetInstalledCompassDate()
        {
            return InstalledPrograms.Find("Compass").GetValue("InstallDate", "").ToString();
        }

        /// <summary>
        /// The scheduler is configured when Compass has its profile database host.
        /// </summary>
        public static string GetCompassSchedulerConfigured()
        {
            return (!string.IsNullOrEmpty(new EagleConfiguration().GetCompassHost())).ToString();
        }

        public static void GetCompassDBInfo(out string profileIP, out string profilePort, out string profileDB,
            out string dataIP, out string dataPort, out string dataDB)
        {
            EagleConfiguration config = new EagleConfiguration();
            profileIP = config.GetCompassHost();
            profilePort = config.GetCompassPort();
            profileDB = EagleConfiguration.GetEconnectEffectiveValue("CompassProfileDB");
            dataIP = config.GetDWHost();
            dataPort = config.GetDWPort();
            dataDB = EagleConfiguration.GetEconnectEffectiveValue("CompassDWDB");
        }
    }

    /// <summary>
    /// The programs that Windows lists as installed (the Uninstall keys of the local machine).
    /// </summary>
    static class InstalledPrograms
    {
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The first entry whose display name starts with the product name; throws when none does.
        /// </summary>
        public static RegistryKey Find(string productName)
        {
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (uninstall != null)
                {
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        RegistryKey entry = uninstall.OpenSubKey(name);
                        if (entry != null && entry.GetValue("DisplayName", "").ToString().StartsWith(productName, StringComparison.OrdinalIgnoreCase))
                            return entry;
                    }
                }
            }
            throw new InvalidOperationException(productName + " is not installed");
        }
    }
}
