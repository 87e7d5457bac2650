/*
 * Keeps an INI-style product manifest file in step with what is installed: sections in square
 * brackets named by product ID, each holding key=value lines. UpdateInstalledManifest rewrites the
 * file from a product set response with placeholder entries, then UpdateInstalledManifestFile
 * reloads it, asks DiscoverManifestInformation for each section's version, software-folder
 * versions and note, applies them through UpdateVersion and UpdateNote, and writes the file back.
 * GetProductVersion and GenerateInstalledProductNameValueList read the same file. Configuration
 * values come from a new EagleConfiguration on each check, and the manifest is reloaded from disk
 * on every call that needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DalteVik.Helper;
using System.IO;
using DalteVik.BusinessObject;
using Newtonsoft.Json;
using System.Threading;

namespace DalteVik.VelmeDex
{
    public class ManifestHelper : IManifestHeler
    {
        /// <summary>
        /// Every read and write uses this one path; the parameterless constructor points it at
        /// installedManifest.txt under the product base path.
        /// </summary>
        private string _defaultManifestPath;

        public ManifestHelper(string defaultManifestPath)
        {
            _defaultManifestPath = defaultManifestPath;
        }

        public ManifestHelper()
        {
            _defaultManifestPath = Path.Combine(PathHelper.GetProductBasePath(), "installedManifest.txt");
        }

        public string GetProductVersion(string productId)
        {
            // Product "104" takes its version from PathHelper rather than the manifest; any other
            // ID returns the section's Version entry, or "N/A" when the file, the section or the
            // entry is missing.
            string version = "N/A";
            Manifest curManifest = GetDefaultManifest();
            switch (productId)
            {
                case "104":
                    version = PathHelper.GetEConnectProductVersion();
                    break;
                default:
                    if (curManifest != null && curManifest.ContainsKey(productId) && curManifest[productId].ContainsKey("Version")) version = curManifest[productId]["Version"];
                    break;
            }

            return version;
        }

        /// <summary>
        /// Sets or adds Version, CursoftVersion and NewsoftVersion for one section, which must
        /// already exist in m.
        /// </summary>
        private void UpdateVersion(Manifest m, string key, string version, string curSoftVersion, string newSoftVersion)
        {
            //Either update or add Version, CursoftVersion, NewsoftVerion
            if (m[key].ContainsKey("Version"))
            {
                m[key]["Version"] = version;
            }
            else
            {
                m[key].Add("Version", version);
            }
            if (m[key].ContainsKey("CursoftVersion"))
            {
                m[key]["CursoftVersion"] = curSoftVersion;
            }
            else
            {
                m[key].Add("CursoftVersion", curSoftVersion);
            }
            if (m[key].ContainsKey("NewsoftVersion"))
            {
                m[key]["NewsoftVersion"] = newSoftVersion;
            }
            else
            {
                m[key].Add("NewsoftVersion", newSoftVersion);
            }

            if (string.IsNullOrEmpty(m[key]["Version"]) | m[key]["Version"] == "0.0.0.0")
            {
                m[key].Remove("Version");
            }
        }

        private void UpdateNote(Manifest m, string key, string note)
        {
            if (m[key].ContainsKey("Notes"))
            {
                m[key]["Notes"] = note;
            }
            else
            {
                m[key].Add("Notes", note);
            }
            // An empty note is dropped the same way, so only sections with a non-empty note carry
            // a Notes line.
            if (string.IsNullOrEmpty(m[key]["Notes"]))
            {
                m[key].Remove("Notes");
            }
        }

        private string GetEagleServerPCO()
        {
            EagleConfiguration cfg = new EagleConfiguration();
            return cfg.Get3appsValue("PCO", "EaglePCO", "");
        }

        private bool IsThinClient()
        {
            bool rc = false;
            EagleConfiguration cfg = new EagleConfiguration();
            // Any non-empty DirectoryFor3Thin.ini setting marks a thin client.
            if (cfg.Get3appsValue("ThinClient", "DirectoryFor3Thin.ini", "") != "") rc = true;
            return rc;
        }

        private string GetNetMaster()
        {
            string s = "";
            EagleConfiguration cfg = new EagleConfiguration();
            s = cfg.Get3appsValue("Setup", "Netsetup", "");
            return s;
        }

        private string GetSKULinePartMode()
        {
            string s = "";
            EagleConfiguration cfg = new EagleConfiguration();
            s = cfg.Get3appsValue("Preferences", "SkuLinePart_Mode", "");
            return s;
        }

        private string GetCustIdLongMode()
        {
            string s = "";
            EagleConfiguration cfg = new EagleConfiguration();
            s = cfg.Get3appsValue("Preferences", "CustIdLong_Mode", "");
            return s;
        }

        private string GenerateEConnectNote()
        {
            string note = "";
            return note;
        }

        private string GenerateEagleClientNote()
        {
            // Later checks override earlier ones, so the N Series label wins over Auto, which wins
            // over SSE. Example: SmallStoreEdition TRUE with SkuLinePart_Mode "3" gives "Eagle
            // Auto"; adding Netsetup "M" and CustIdLong_Mode "true" yields "Eagle Auto, Network
            // Master, Mode 3 (line/part), Long Customer".
            string note = "Eagle for Windows";
            if (IsSmallBusiness()) note = "Eagle SSE";
            if (!IsRetail()) note = "Eagle Auto";
            if (NSeriesOnSystem()) note = "Eagle N Series";
            // A thin client skips the network role; otherwise an unknown or empty Netsetup counts
            // as stand-alone.
            if (IsThinClient())
            {
                note += ", Thin Client";
            }
            else
            {
                switch (GetNetMaster())
                {
                    case "M":
                        note += ", Network Master";
                        break;
                    case "Y":
                        note += ", Network Client";
                        break;
                    case "N":
                        note += ", Network Client (disabled)";
                        break;
                    default:
                        note += ", Stand Alone";
                        break;
                }
            }
            // Other mode values add nothing.
            switch (GetSKULinePartMode())
            {
                case "3":
                    note += ", Mode 3 (line/part)";
                    break;
                case "2":
                    note += ", Mode 3 (long part)";
                    break;
            }
            // Compared after upper-casing, so "true" and "True" both match.
            if (GetCustIdLongMode().ToUpper() == "TRUE")
            {
                note += ", Long Customer";
            }
            return note;
        }

        /// <summary>
        /// Builds a "prodNNN=version" list of the installed products, separated by '|'.
        /// </summary>
        /// <returns></returns>
        public string GenerateInstalledProductNameValueList()
        {
            StringBuilder sb = new StringBuilder();
            string productValueList = "";

            try
            {
                // Example: sections 200 with Version 1.2 and 300 with Version 5 build
                // "prod200=1.2|prod300=5|", and the trailing separator is cut below.
                Manifest curManifest = GetDefaultManifest();


                if (curManifest != null)
                {
                    foreach (string key in curManifest.Keys)
                    {
                        if (curManifest[key].ContainsKey("Version"))
                        {
                            sb.Append("prod");
                            sb.Append(key);
                            sb.Append("=");
                            sb.Append(curManifest[key]["Version"]);
                            sb.Append("|");
                        }

                    }

                    // Drops the final '|'. With no versioned section, or a missing file, Substring
                    // or the loop throws and the catch leaves the result as an empty string.
                    productValueList = sb.ToString().Substring(0, sb.Length - 1);
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }

            return productValueList;
        }

        /// <summary>
        /// Finds the newest file starting with filePattern in the current and the new software
        /// folders and takes the text after the prefix, minus extension, as each version.
        /// </summary>
        private void GetSoftVersiontsForProduct(string filePattern, out string newSoftVersion, out string curSoftVersion)
        {
            newSoftVersion = "N/A";
            curSoftVersion = "N/A";
            if (string.IsNullOrEmpty(filePattern))
            {
                newSoftVersion = "No File Pattern";
                curSoftVersion = "No File Pattern";
            }
            else
            {
                try
                {
                    // Keyed by LastWriteTime, so the last entry is the newest file; two matching
                    // files with the same timestamp make Add throw, and the catch leaves both
                    // versions at "N/A".
                    SortedList<DateTime, FileInfo> curEntries = new SortedList<DateTime, FileInfo>();
                    SortedList<DateTime, FileInfo> newEntries = new SortedList<DateTime, FileInfo>();
                    FileInfo f;
                    // The pattern plus "*" matches by prefix, so "localhelp-" does not pick up
                    // "localhelpn-" files, while "compass-" serves both 340 and 344.
                    foreach (FileInfo fi in new DirectoryInfo(PathHelper.GetCurSoftPath()).EnumerateFiles(filePattern + "*"))
                    {
                        f = fi;
                        curEntries.Add(f.LastWriteTime, f);
                    }
                    foreach (FileInfo fi in new DirectoryInfo(PathHelper.GetNewSoftPath()).EnumerateFiles(filePattern + "*"))
                    {
                        f = fi;
                        newEntries.Add(f.LastWriteTime, f);
                    }
                    if (curEntries.Count > 0)
                    {
                        string cursoftFilename = Path.GetFileNameWithoutExtension(curEntries.ElementAt(curEntries.Count - 1).Value.Name);
                        // Example: pattern "eagleclient-" and newest file "eagleclient-5.2.1.zip"
                        // give "eagleclient-5.2.1" without the extension, then "5.2.1" after the
                        // prefix.
                        curSoftVersion = cursoftFilename.Substring(filePattern.Length, cursoftFilename.Length - filePattern.Length);
                    }
                    if (newEntries.Count > 0)
                    {
                        string newsoftFilename = Path.GetFileNameWithoutExtension(newEntries.ElementAt(newEntries.Count - 1).Value.Name);
                        newSoftVersion = newsoftFilename.Substring(filePattern.Length, newsoftFilename.Length - filePattern.Length);
                    }
                }
                catch (Exception ex)
                {

                    EagleLog.Write(ex);
                }
            }
        }

        public void UpdateInstalledManifest(ProductSetGetResponse psgr)
        {
            try
            {
                // Up to three delete attempts, waiting one second after each failure; the loop
                // exits as soon as the file is gone. If it still exists, File.CreateText below
                // either truncates it or throws into the outer catch.
                for (int i = 0; i < 3; i++)
                {
                    if (File.Exists(_defaultManifestPath))
                    {
                        try { File.Delete(_defaultManifestPath); }
                        catch
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    else
                        break;
                }
                // One section per product with description, on-system flag and empty software
                // versions but no Version; the following UpdateInstalledManifestFile call fills
                // these in from discovery.
                StreamWriter sw = File.CreateText(_defaultManifestPath);
                foreach (ProductSetGetResponse.Product_Entry p in psgr.product_set)
                {
                    sw.WriteLine("[" + p.product_id + "]");
                    sw.WriteLine("Description=" + p.product_description);
                    sw.WriteLine("OnSystem=" + p.on_system.ToString());
                    sw.WriteLine("CursoftVersion=");
                    sw.WriteLine("NewsoftVersion=");
                }
                sw.Close();
                // Runs after the writer is closed, because it reloads the same file from disk.
                UpdateInstalledManifestFile();
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
        }

        private bool HelpFileInCloud()
        {
            bool rc = false;
            EagleConfiguration cfg = new EagleConfiguration();
            // Default "False"; only a case-insensitive "true" turns it on.
            string i = cfg.Get3appsValue("Mode", "HelpFileInCloud", "False").ToUpper();
            if (i == "TRUE") rc = true;
            return rc;
        }

        private bool IsRetail()
        {
            bool rc = true;
            EagleConfiguration cfg = new EagleConfiguration();
            string i = cfg.Get3appsValue("Preferences", "SkuLinePart_Mode", "");
            // Only SkuLinePart_Mode "3" marks a non-retail setup; any other or missing value
            // counts as retail.
            if (i == "3") rc = false;
            return rc;
        }

        private bool IsSmallBusiness()
        {
            bool rc = false;
            EagleConfiguration cfg = new EagleConfiguration();
            string i = cfg.Get3appsValue("Preferences", "SmallStoreEdition", "False").ToUpper();
            if (i == "TRUE") rc = true;
            return rc;
        }

        private bool NSeriesOnSystem()
        {
            bool rc = false;
            EagleConfiguration cfg = new EagleConfiguration();
            // The default "F" never matches; only a case-insensitive "Y" counts as present.
            string i = cfg.Get3appsValue("NSeries", "OnSystem", "F").ToUpper();
            if (i == "Y") rc = true;
            return rc;
        }

        #region Manifest file methods

        /// <summary>
        /// Replaces the whole file with "[key]" followed by "subKey=value" lines, the same layout
        /// LoadManifest parses.
        /// </summary>
        private void WriteInstalledManifest(Manifest installedManifest)
        {
            try
            {
                if (File.Exists(_defaultManifestPath))
                {
                    File.Delete(_defaultManifestPath);
                }
                StreamWriter sw = File.CreateText(_defaultManifestPath);
                foreach (string key in installedManifest.Keys)
                {
                    sw.WriteLine("[" + key + "]");
                    foreach (string subKey in installedManifest[key].Keys)
                    {
                        sw.WriteLine(subKey + "=" + installedManifest[key][subKey]);
                    }
                }
                sw.Close();
            }
            catch(Exception ex)
            {
                EagleLog.Write(ex);
            }
        }

        private Manifest LoadManifest(string path)
        {
            Manifest m = new Manifest(); ;
            // A missing file is logged as a warning and yields null instead of an empty manifest,
            // so callers must handle null.
            if (!File.Exists(path))
            {
                EagleLog.Write("File not found " + path, EagleLog.LogEntryType.Warning);
                return null;
            }
            else
            {
                string[] lines = File.ReadAllLines(path);
                Dictionary<string, string> a = null;
                bool getKey = false;
                string sKey;
                string[] split;
                foreach (string s in lines)
                {
                    // Blank lines and lines starting with ';' are skipped; a line starting with
                    // '[' opens a new section named by the text between '[' and the first ']'.
                    if (string.IsNullOrEmpty(s)) continue;
                    if (s.StartsWith(";")) continue;
                    if (s.StartsWith("[")) { getKey = true; }
                    if (getKey)
                    {
                        a = new Dictionary<string, string>();
                        sKey = s.Substring(1, s.IndexOf("]") - 1);
                        // A repeated section name makes Add throw, as does a repeated key within
                        // one section below; nothing here catches it, so the exception reaches the
                        // caller.
                        m.Add(sKey, a);
                        getKey = false;
                    }
                    else
                    {
                        // Key lines must follow a section header, because a stays null until one
                        // is read; lines without '=' are ignored.
                        if (s.Contains('='))
                        {
                            // Only the first = ends the key; the value may hold more.
                            split = s.Split(new char[] { '=' }, 2);
                            a.Add(split[0], split[1]);
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                return m;
            }
        }

        public Manifest GetDefaultManifest()
        {
            return LoadManifest(_defaultManifestPath);
        }

        public void UpdateInstalledManifestFile()
        {
            try
            {
                // Only the inner per-section dictionaries change inside the loop, so enumerating
                // the outer keys stays valid. A missing file makes curManifest null, the loop
                // throws, and the catch logs it without rewriting the file.
                Manifest curManifest = GetDefaultManifest();

                boClientStatus clientStatus = new boClientStatus();
                clientStatus.Load("client", PathHelper.GetClientId());

                foreach (string key in curManifest.Keys)
                {
                    string version = "";
                    string cursoftVersion = "";
                    string newsoftVersion = "";
                    string note = "";
                    // Discovery runs only for sections already in the file; no product is added
                    // here.
                    DiscoverManifestInformation(key, out version, out cursoftVersion, out newsoftVersion, out note);
                    UpdateVersion(curManifest, key, version, cursoftVersion, newsoftVersion);
                    UpdateNote(curManifest, key, note);
                }

                //Persist
                WriteInstalledManifest(curManifest);

            }
            catch (Exception ex)
            {
                EagleLog.Write(ex);
            }
        }

        /// <summary>
        /// Each case picks the file prefix for the software-folder lookup and the source of the
        /// installed version; an unknown product ID leaves all four outputs empty, so the section
        /// loses Version and Notes but keeps empty CursoftVersion and NewsoftVersion.
        /// </summary>
        private void DiscoverManifestInformation(string prodId, out string version, out string cursoftVersion, out string newsoftVersion, out string note)
        {
            boClientStatus clientStatus = new boClientStatus();
            clientStatus.Load("client", PathHelper.GetClientId());
            version = "";
            cursoftVersion = "";
            newsoftVersion = "";
            note = "";
            string filePattern = "";
            switch (prodId)
            {
                case "104":
                    filePattern = "econnect-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    //Add econnect information
                    version = clientStatus.BeakVersion;
                    // Always empty, so UpdateNote removes any Notes line for product 104.
                    note = GenerateEConnectNote();
                    break;
                case "200":
                    filePattern = "eagleserver-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    //Add eserver information
                    version = GetEagleServerPCO();
                    break;
                case "300":
                    filePattern = "eagleclient-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    //Add eeagleclient information
                    version = clientStatus.EagleClientPco;
                    note = GenerateEagleClientNote();
                    break;
                // 340 and 344 share the Compass version: 340 reports it only on retail setups, 344
                // only on non-retail ones, and the other gets an empty version that UpdateVersion
                // removes.
                case "340":
                    filePattern = "compass-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    //Add compass information
                    if (IsRetail())
                    {
                        version = clientStatus.CompassVersion;
                    }
                    else
                    {
                        version = "";
                    }
                    break;
                case "344":
                    filePattern = "compass-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    //Add compass information
                    if (IsRetail())
                    {
                        version = "";
                    }
                    else
                    {
                        version = clientStatus.CompassVersion;
                    }
                    break;
                case "360":
                    filePattern = "lasercat-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    //Add lasercats
                    version = clientStatus.CatVersion;
                    break;
                case "380":
                    //Add PEDS
                    version = clientStatus.PEDSVersion;
                    break;
                case "600":
                    //Add Help
                    filePattern = "localhelp-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    // Product 600 gets a version only for local help on a retail, non-SSE system
                    // without N Series; 602 covers the same case with N Series. If e4local.chm is
                    // absent from the Windows Help folder the version is "N/A", which is kept,
                    // unlike an empty one.
                    if (!HelpFileInCloud())
                    {
                        if (IsRetail() && !IsSmallBusiness() && !NSeriesOnSystem())
                        {
                            string helpPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), "Help");
                            string helpFile = Path.Combine(helpPath, "e4local.chm");
                            string helpVersion = "N/A";
                            if (File.Exists(helpFile))
                            {
                                helpVersion = new EagleConfiguration().Get3appsValue("PCO", "HelpFilePCO", "N/A");
                            }
                            version = helpVersion;
                        }
                    }

                    break;
                case "602":
                    //Add Help
                    filePattern = "localhelpn-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    if (!HelpFileInCloud())
                    {
                        if (IsRetail() && !IsSmallBusiness() && NSeriesOnSystem())
                        {
                            string helpPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), "Help");
                            string helpFile = Path.Combine(helpPath, "e4local.chm");
                            string helpVersion = "N/A";
                            if (File.Exists(helpFile))
                            {
                                helpVersion = new EagleConfiguration().Get3appsValue("PCO", "HelpFilePCO", "N/A");
                            }
                            version = helpVersion;
                        }
                    }
                    break;
                case "604":
                    //Add Help
                    filePattern = "localhelp-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    if (!HelpFileInCloud() && !IsRetail())
                    {
                        version = "1.0.0.0";
                    }
                    else
                    {
                        version = "";
                    }
                    break;
                case "606":
                    //Add Help
                    filePattern = "localhelp-";
                    GetSoftVersiontsForProduct(filePattern, out newsoftVersion, out cursoftVersion);
                    if (!HelpFileInCloud() && IsRetail() && IsSmallBusiness())
                    {
                        version = "1.0.0.0";
                    }
                    else
                    {
                        version = "";
                    }
                    break;
            }

        }

        #endregion Manifest file methods
    }
}
