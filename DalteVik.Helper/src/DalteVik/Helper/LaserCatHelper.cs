using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using DalteVik.Helper;
using System.Windows.Forms;


namespace DalteVik.Helper
{
    /// <summary>
    /// A helper class for LaserCat
    /// </summary>
    public class LaserCatHelper
    {
        /// <summary>
        /// Gets the cat version.
        /// </summary>
        /// <param name="pathToBinaries">The path to binaries.</param>
        /// <returns>version of catversion.exe</returns>
        public static String GetCatVersion(String pathToBinaries)
        {
            String catVersion = "0.0.0.0";
            try
            {
                if (String.IsNullOrEmpty(pathToBinaries) == false)
                {
                    String catfile = System.IO.Path.Combine(pathToBinaries, "catversion.exe");
                    if (System.IO.File.Exists(catfile))
                    {
                        catVersion = FileVersionInfo.GetVersionInfo(catfile).FileVersion.Replace(", ", ".");
                    }
                }
            }
            catch
            {
                catVersion = "0.0.0.0";
            }

            return catVersion;
        }

        /// <summary>
        /// Gets the date of cat.
        /// </summary>
        /// <param name="pathToBinaries">The path to binaries.</param>
        /// <returns></returns>
        public static String GetCatDate(String pathToBinaries)
        {
            String catDate = "";
            try
            {
                // An empty path would name catversion.exe in the working folder: it has no date.
                String catfile = System.IO.Path.Combine(pathToBinaries, "catversion.exe");
                if (!String.IsNullOrEmpty(pathToBinaries) && System.IO.File.Exists(catfile))
                {
                    // Local last-write time in a sortable 24-hour format, the same format the OCX
                    // date method uses.
                    catDate = System.IO.File.GetLastWriteTime(catfile).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            catch
            {
                catDate = "";
            }

            return catDate;
        }
        /// <summary>
        /// Gets the LaserCat OCX version.
        /// </summary>
        /// <returns></returns>
        public static String GetLaserCatOCXVersion()
        {
            // Neither OCX method catches exceptions, so a failing folder lookup or version read
            // reaches the caller.
            String sysfolder = WindowHelper.GetSpecialFolderPath(WindowHelper.CSIDL.CSIDL_SYSTEMX86);
            String ocxfile = Path.Combine(sysfolder, @"LaserCat.ocx");
            String ocxVersion = "0.0.0.0";
            if (File.Exists(ocxfile))
            {
                ocxVersion = FileVersionInfo.GetVersionInfo(ocxfile).FileVersion.Replace(", ", ".");
            }

            return ocxVersion;
        }
        /// <summary>
        /// Gets the LaserCat ocx installed date time.
        /// </summary>
        /// <returns></returns>
        public static String GetLaserCatOCXInstalledDateTime()
        {
            String sysfolder = WindowHelper.GetSpecialFolderPath(WindowHelper.CSIDL.CSIDL_SYSTEMX86);
            String ocxfile = Path.Combine(sysfolder, @"LaserCat.ocx");
            String retDate = "";
            if (File.Exists(ocxfile))
            {
                retDate = File.GetLastWriteTime(ocxfile).ToString("yyyy-MM-dd HH:mm:ss");
            }

            return retDate;
        }
        /// <summary>
        /// Gets the WebCat installation path.
        /// </summary>
        /// <returns></returns>
        private static String GetWebCatPath()
        {
            String webpath = "";
            try
            {
                // Reads the default value of the ProgID's CLSID key; GetValue gives null when the
                // key is missing, and the "" default when the value is missing.
                object _clsid = Registry.GetValue(@"HKEY_CLASSES_ROOT\Webcat.paw\CLSID", "", "");
                if (_clsid != null && !String.IsNullOrEmpty(_clsid.ToString()))
                {
                    object _loc = Registry.GetValue(@"HKEY_CLASSES_ROOT\CLSID\" + _clsid.ToString() + @"\LocalServer32", "", "");
                    if (_loc == null || String.IsNullOrEmpty(_loc.ToString()))
                    {
                       
                        // Retries in the 32-bit registry view, where a 32-bit server's
                        // LocalServer32 entry can be registered.
                        _loc = Registry.GetValue(@"HKEY_CLASSES_ROOT\Wow6432Node\CLSID\" + _clsid.ToString() + @"\LocalServer32", "", "");
                    }
                    if (!String.IsNullOrEmpty(_loc.ToString()))
                    {
                        String _path = _loc.ToString();
                        // A quoted executable path is taken from between its quotes, so arguments
                        // after it are left out; an unquoted one is taken whole. GetDirectoryName
                        // then reduces it to its folder.
                        String _execFile = _path.StartsWith("\"") ? _path.Substring(1, _path.IndexOf('"', 1) - 1) : _path;
                        _execFile = Path.GetDirectoryName(_execFile);
                        webpath = _execFile;
                    }
                }
            }
            catch (Exception)
            {

            }
            // Any exception here, such as a null from the fallback lookup reaching ToString,
            // leaves the empty string.
            return webpath;
        }
        public static String GetWebCatDate()
        {
            String path = GetWebCatPath();

            // Assumes catversion.exe sits in the same folder as the registered web server
            // executable.
            return GetCatDate(path);

        }

        public static String GetWebCatVersion()
        {
            String path = GetWebCatPath();

            return GetCatVersion(path);

        }



    }
}
