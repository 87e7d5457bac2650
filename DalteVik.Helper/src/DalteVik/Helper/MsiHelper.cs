/*
 * Reads version strings from installer packages and executables, and compares two version strings.
 * MSI properties come from a read-only query on the package's Property table through the Windows
 * Installer COM object. Executable versions come from the file's version resource. Failures are
 * caught and reported through the bool result rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using WindowsInstaller;

namespace DalteVik.Helper
{
    /// 
    /// Interop der zum Lesen eines Property in einer MSI-Datei verwendet wird.
    /// 
    public class MsiHelper
    {
        /// <summary>
        /// Any exception from the comparison is swallowed, and the default of 1 is returned.
        /// </summary>
        public static int CompareVersionStrings(string versionA, string versionB)
        {
            int result = 1;
            VersionHelper helper = new VersionHelper();
            try
            {
                result = helper.CompareVersions(versionA, versionB, -1);
            }
            catch (Exception)
            {
            }
            return result;
        }


        public bool GetMsiVersion(string msiFile, out string value)
        {
            return GetMsiProperty(msiFile, "ProductVersion", out value);
        }

        /// <summary>
        /// Joins the four file version parts with dots; for example, 10, 0, 19041 and 1 give
        /// "10.0.19041.1". On any exception the value stays empty and false is returned.
        /// </summary>
        public bool GetExeVersion(string exeFile, out string value)
        {
            bool result = true;
            value = "";
            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(exeFile);
                var ver = new System.Text.StringBuilder();
                ver.Append(fvi.FileMajorPart);
                ver.Append(".");
                ver.Append(fvi.FileMinorPart);
                ver.Append(".");
                ver.Append(fvi.FileBuildPart);
                ver.Append(".");
                ver.Append(fvi.FilePrivatePart);

                value = ver.ToString();

            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The property name is bound to the ? placeholder through field 1 of a one-field record. A
        /// missing property still returns true, with an empty value. On failure the value holds the
        /// exception message and false is returned.
        /// </summary>
        public bool GetMsiProperty(string msiFile, string property, out string value)
        {
            value = string.Empty;
            try
            {
                Type classType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
                object installerObj = Activator.CreateInstance(classType);
                Installer installer = installerObj as Installer;
                Database d = installer.OpenDatabase(msiFile, MsiDatabaseState.msiDatabaseStateReadOnly);

                string sql = "SELECT Value FROM Property WHERE Property=?";
                View v = d.OpenView(sql);

                Record param = installer.CreateRecord(1);
                param.set_StringData(1, property);
                v.Execute(param);

                Record row = v.Fetch();
                if (null != row)
                {
                    value = row.get_StringData(1);
                    Marshal.FinalReleaseComObject(row);
                }
                v.Close();

                // Each COM object is released with FinalReleaseComObject, so its references are
                // dropped at once rather than at garbage collection.
                Marshal.FinalReleaseComObject(param);
                Marshal.FinalReleaseComObject(v);
                Marshal.FinalReleaseComObject(d);
                return true;
            }
            catch (Exception e)
            {
                value = e.Message;
                return false;
            }
        }
    }
}
