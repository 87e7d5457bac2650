/*
 * Reads and writes INI file entries through the Windows private-profile functions. Each public
 * static method makes a throwaway instance and calls the matching private method, while GetKeys
 * reads a whole section and returns only the key names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;


namespace DalteVik.Helper
{
    public class IniHelper
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnString, int nSize, string lpFilename);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        [DllImport("kernel32.dll")]
        private static extern Int32 GetPrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, Int32 nSize, string lpFileName);


        /// <summary>
        /// Writes a null value, which removes the key, through the same path as WriteIniFileString.
        /// </summary>
        public static bool DeleteIniFileString(string iniFile, string category, string key)
        {
            IniHelper me = new IniHelper();
            return me._WriteIniFileString(iniFile, category, key, null);
        }

        public static string GetIniFileString(string iniFile, string category, string key, string defaultValue)
        {
            IniHelper me = new IniHelper();
            return me._GetIniFileString(iniFile, category, key, defaultValue);
        }

        public static bool WriteIniFileString(string iniFile, string category, string key, string value)
        {
            IniHelper me = new IniHelper();
            return me._WriteIniFileString(iniFile, category, key, value);
        }

        private string _GetIniFileString(string iniFile, string category, string key, string defaultValue)
        {
            // The API fills this 1024-character buffer, and writes the default when the key is
            // absent; the buffer's text ends at the null terminator.
            StringBuilder buffer = new StringBuilder(1024);
            GetPrivateProfileString(category, key, defaultValue, buffer, 1024, iniFile);

            return buffer.ToString();
        }

        public static List<string> GetKeys(string iniFile, string category)
        {

            // The section arrives as null-separated key=value pairs ending in two nulls, capped at
            // 2048 bytes. This import uses the default ANSI entry point, which is why the bytes
            // are decoded as ASCII.
            byte[] buffer = new byte[2048];

            GetPrivateProfileSection(category, buffer, 2048, iniFile);
            String[] tmp = Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');

            List<String> result = new List<string>();

            foreach (String entry in tmp)
            {
                // Only the text before the first '=' is kept, so "Port=5000" yields "Port";
                // entries with no '=' are skipped.
                int separator = entry.IndexOf("=");
                if (separator < 0)
                {
                    continue;
                }
                result.Add(entry.Substring(0, separator));
            }
            return result;
        }

        /// <summary>
        /// Returns whether the Win32 write call reported success.
        /// </summary>
        private bool _WriteIniFileString(string iniFile, string category, string key, string value)
        {
            return WritePrivateProfileString(category, key, value, iniFile);
        }
    }
}
