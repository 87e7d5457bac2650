using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace DalteVik.Helper
{
    /// <summary>
    /// Class used to access standard INI file structures.
    /// </summary>
    public class IniHelper
    {
        [DllImport("KERNEL32.DLL", CallingConvention = CallingConvention.StdCall, SetLastError = true, ExactSpelling = true, EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnString, int nSize, string lpFilename);

        /// <summary>
        /// Extracts a string value from an INI format config file with a specified section and key.
        /// </summary>
        public static string GetIniFileString(string iniFile, string category, string key, string defaultValue)
        {
            IniHelper obj = new IniHelper();
            return obj._GetIniFileString(iniFile, category, key, defaultValue);
        }

        [DllImport("KERNEL32.DLL", CallingConvention = CallingConvention.StdCall, SetLastError = true, ExactSpelling = true, EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        /// <summary>
        /// Remove a string value from an INI format config file by key: a null value removes the key.
        /// </summary>
        public static bool DeleteIniFileString(string iniFile, string category, string key)
        {
            IniHelper obj = new IniHelper();
            return (obj._WriteIniFileString(iniFile, category, key, null));
        }

        /// <summary>
        /// Updates a string value from an INI format config file with the specified section and key.
        /// </summary>
        public static bool WriteIniFileString(string iniFile, string category, string key, string value)
        {
            IniHelper obj = new IniHelper();
            return obj._WriteIniFileString(iniFile, category, key, value);
        }

        /// <summary>
        /// Extracts a string value from an INI format config file with a specified section and key.
        /// </summary>
        private string _GetIniFileString(string iniFile, string category, string key, string defaultValue)
        {
            StringBuilder returnString = new StringBuilder(1024);

            GetPrivateProfileString(category, key, defaultValue, returnString, 1024, iniFile);

            return returnString.ToString();
        }

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, int nSize, string lpFileName);

        /// <summary>
        /// Gets the key names of a section in an INI format config file.
        /// </summary>
        public static List<string> GetKeys(string iniFile, string category)
        {
            byte[] buffer = new byte[2048];

            GetPrivateProfileSection(category, buffer, 2048, iniFile);
            String[] tmp = Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');
            List<String> result = new List<String>();
            foreach(String entry in tmp)
            {
                if (entry.IndexOf("=") < 0) { continue; }
                result.Add(entry.Substring(0, entry.IndexOf("=")));
            }
            return result;

        }

        /// <summary>
        /// Updates a string value from an INI format config file with the specified section and key.
        /// </summary>
        private bool _WriteIniFileString(string iniFile, string category, string key, string value)
        {
            return WritePrivateProfileString(category, key, value, iniFile);
        }

    }
}
