using System;

namespace DalteVik.CommonLibrary
{
    public static class PEDSHelper
    {
        /// <summary>
        /// The version of the installed PEDS, empty when it is not installed.
        /// </summary>
        public static string GetInstalledPEDSVersion()
        {
            try
            {
                return InstalledPrograms.Find("PEDS").GetValue("DisplayVersion", "").ToString();
            }
            catch (InvalidOperationException)
            {
                return string.Empty;
            }
        }
    }
}
