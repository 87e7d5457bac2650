/*
 * Applies a patch folder to the installed system by reading a pipe-delimited command file from
 * that folder. Execute reads the file and parses the first line into header fields. ValidatePatch
 * then checks those fields against the clock and the installed product version. Each later line
 * goes to ProcessLine, which sends it to a handler that installs a file, deletes a file, or adds,
 * updates or deletes a configuration entry. Handlers turn folder tokens into directories through
 * TranslateToken and use IsInsideFolder to keep paths inside those folders. Every message goes out
 * through the LogEntry event, and the first failing line stops the run.
 */
using System;
using System.Linq;
using System.IO;
using DalteVik.Helper;

/*
 *  Command File Command Set
 *  NOP - NO OPERATION - Do not use
 *  RE  - Remark Entry - Do not use
 *  IN  - Install File - Copy a file from the patch to a location on the hard drive
 *  DE  - Delete File  - Delete a file on the local hard drive
 *  3A  - 3Apps Add    - Add an entry to the 3Apps file
  *  3D  - 3Apps Delete    - Delete an entry in the 3Apps file
 *  3U  - 3Apps Update - Modify and Existing entry to the 3Apps file (If entry does not exist, then add it)
 *   
 *  Request File Format - A request file provides a list of files to the eConnect loader
 *      PATCH_NUMBER|VERSION     |DESCRIPTION                  |AUTHOR |CREATE DATE|EXPIRE DATE|ECPCO|ESPCOS|ESPCOE
 *      P0000001    |v5.x.x.x    |Function Placeholder         |       | 20010101  | 21001010 | 4.x.x.x | 4.x.x.x | 4.x.x.x
 * 
 *      STEP|CMD|PARM1|PARM2|PARMX
 *      001 |NOP|
 *      002 |RE |UPDATE VERSION TO 4.67.0.0
 *      009 |IN |TRIAD|ELAPATCH.DLL|ELAPATCH.DLL|E,O|DAA3FA1E9E0199CC190CBFBD1C1F534D
 *      010 |RE |UPDATE 3APPS FILE ENTRY IN TRIAD/ELAPATCH.DLL - INDICATE OS SUPPORT BASED ON FILE USED
 *      015 |DE |TRIAD|ELAPATCH.DLL|
 *      020 |3A |ECONNECT|WINVER|==XP|
 *      020 |3A |ECONNECT|WINVER|>6.%|
 *      030 |3D |ECONNECT|WINVER|
 *      040 |3U |ECONNECT|WINVER|>6.%|
 *    
 *      RE  - Remark that a task is completed
 *      IN  - PARM1 TOKEN PATH
 *            PARM2 OUTFILE
 *            PARM3 INFILE
 *            PARM4 FLAGS [O, E]
 *            PARM5 FILE HASH (if relevent)
 *      DE  - PARM1 TOKEN PATH
 *            PARM2 FILE NAME
 *      3A  - PARM1 .3apps [SECTION]
 *            PARM2 .3apps [SECTION] KEY
 *            PARM3 .3apps [SECTION] KEY VALUE
 *      3D  - Delete the 3Apps entry
 *      3U  - PARM1 .3apps [SECTION]
 *            PARM2 .3apps [SECTION] KEY
 *            PARM3 .3apps [SECTION] KEY VALUE
 * 
 *      PARM1 Tokens
 *          3APPS
 *          CATALOG
 *          DATA
 *          DRIVERS
 *          E4W
 *          HTML
 *          IMAGE
 *          LANGUAGE
 *          LASERCAT
 *          NSERIES
 *          SERVICES
 *          SERVICESDATA
 *          SERVICESRUNTIME
 *          SOUND
 *          TEMP
 *
 *      IN FILE FLAGS
 *          O - OVERWRITE
 *          E - EXIST - Do not overwrite
 * 
 *      DATE FORMAT
 *          20110101 or 2011-01-01 
 */
namespace DalteVik.CommonLibrary
{
    /// <summary>
    /// One instance is tied to one patch folder. ProcessHeader fills the header fields, and
    /// ValidatePatch reads them afterwards, so both must run in that order on the same instance.
    /// </summary>
    public class PatchExecutor
    {
        /// <summary>
        /// Carries a single text message from Log to the LogEntry subscribers.
        /// </summary>
        public class LogEntryEventArgs : EventArgs
        {
            private string m_LogLine;
            public string LogLine
            {
                get { return m_LogLine; }
                set { m_LogLine = value; }
            }
        }

        /// <summary>
        /// This event is the only channel for messages. With no subscriber every message is
        /// dropped, but each method still returns its bool result.
        /// </summary>
        public event System.EventHandler<LogEntryEventArgs> LogEntry;
        protected virtual void OnLogEntry(LogEntryEventArgs e)
        {
            // Copying the delegate into a local keeps the null check and the call on the same
            // invocation list, so a handler removed between the two cannot cause a call on null.
            System.EventHandler<LogEntryEventArgs> handler = LogEntry;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The command file is expected directly in the patch folder. ValidateHeader and Execute
        /// both combine this name with patchPath.
        /// </summary>
        private const string commandFileName = "command.3ec";
        /// <summary>
        /// Root of the patch. Source files for IN are read relative to it and must resolve inside
        /// it.
        /// </summary>
        private string patchPath;

        /// <summary>
        /// Separator for both header and step lines. Split keeps empty fields, so "a||b" gives
        /// three parts.
        /// </summary>
        private char[] pipe = "|".ToCharArray();
        /// <summary>
        /// Header values are set by ProcessHeader in the order of the header's nine fields. They
        /// keep these defaults until a header has been read successfully.
        /// </summary>
        private string patchNumber = "";
        private string version = "";
        private string description = "";
        private string author = "";
        /// <summary>
        /// Both dates stay at MinValue until parsed. ValidatePatch compares them with the current
        /// time, so a header must be processed first.
        /// </summary>
        private DateTime dateCreated = DateTime.MinValue;
        private DateTime expirationDate = DateTime.MinValue;
        /// <summary>
        /// Filled from the seventh header field and compared by ValidatePatch with the installed
        /// product version. The two fields after it hold the eighth and ninth header fields.
        /// </summary>
        private string minimumEConnectPCO = "";
        private string startEagleServerPCO = "";
        private string endEagleServerPCO = "";

        /// <summary>
        /// Hidden so that every instance is created with a patch folder.
        /// </summary>
        private PatchExecutor()
        {
        }

        public PatchExecutor(string path)
        {
            this.patchPath = path;
        }

        /// <summary>
        /// Returns the header's second field. It is empty until ProcessHeader has stored it.
        /// </summary>
        public string Version
        {
            get { return this.version; }
        }

        /// <summary>
        /// Wraps the text in event args and raises LogEntry through OnLogEntry.
        /// </summary>
        private void Log(string logLine)
        {
            LogEntryEventArgs e = new LogEntryEventArgs();
            e.LogLine = logLine;
            OnLogEntry(e);
        }

        // This routine just checks the first line of the command file
        public bool ValidateHeader()
        {
            // Only reads the file and parses its first line. Dates and the product version are
            // checked by ValidatePatch, which only Execute runs.
            bool success = true;
            string[] file = null;
            string commandFileLocation = Path.Combine(this.patchPath, commandFileName);

            // A missing file or a read exception is logged and leaves success false, so the header
            // is never parsed.
            if (File.Exists(commandFileLocation))
            {
                try
                {
                    file = File.ReadAllLines(commandFileLocation);
                }
                catch (Exception ex)
                {
                    Log("Command File load failed, " + ex.Message);
                    success = false;
                }
            }
            else
            {
                Log("Command File does not exist");
                success = false;
            }

            if (success)
            {
                // ProcessHeader also stores the header fields on this instance as a side effect.
                success = ProcessHeader(file[0]);
            }

            return success;
        }

        /// <summary>
        /// Runs the full patch in stages: read, header, validation, then the steps in file order.
        /// Each stage runs only if every stage before it passed.
        /// </summary>
        public bool Execute()
        {
            bool success = true;

            string[] file = null;
            string commandFileLocation = Path.Combine(this.patchPath, commandFileName);

            if (File.Exists(commandFileLocation))
            {
                try
                {
                    file = File.ReadAllLines(commandFileLocation);
                }
                catch (Exception ex)
                {
                    Log("Command File load failed, " + ex.Message);
                    success = false;
                }
            }
            else
            {
                Log("Command File does not exist");
                success = false;
            }

            if (success && file.Length == 0)
            {
                Log("Command File is empty");
                success = false;
            }

            if (success)
            {
                success = ProcessHeader(file[0]);
            }

            if (success)
            {
                // Validate the patch
                success = ValidatePatch();
            }

            if (success)
            {
                for (int i = 1; i < file.Length; i++)
                {
                    // A line with no pipe, a blank line included, counts as a failure and stops
                    // the run. ProcessLine logs nothing for it.
                    success = ProcessLine(file[i]);

                    if (!success)
                    {
                        // Abort if we get a line that does not process.
                        break;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Maps a folder token to a directory from the "Directories" section of the configuration.
        /// An unknown token, or a configured value that is empty, returns false, and the callers
        /// then return false without logging.
        /// </summary>
        private bool TranslateToken(string token, out string outputPath)
        {
            bool success = true;
            // A new configuration object is created on each call, so every lookup is read fresh.
            EagleConfiguration patchConfig = new EagleConfiguration();
            outputPath = "";

            // Upper-casing makes token matching ignore case, so "data" and "DATA" resolve the same
            // way.
            switch (token.ToUpper())
            {
                case "3APPS":
                    outputPath = patchConfig.Get3appsValue("Directories", "Triad", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                case "CATALOG":
                    outputPath = patchConfig.Get3appsValue("Directories", "Catalog", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                case "DATA":
                    outputPath = patchConfig.Get3appsValue("Directories", "Data", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                // DRIVERS uses the Applications folder plus a Drivers subfolder. E4W, below, uses
                // the Applications folder itself.
                case "DRIVERS":
                    outputPath = patchConfig.Get3appsValue("Directories", "Applications", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    if (success)
                    {
                        outputPath = Path.Combine(outputPath, "Drivers");
                    }
                    break;
                case "E4W":
                    outputPath = patchConfig.Get3appsValue("Directories", "Applications", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                case "HTML":
                    outputPath = patchConfig.Get3appsValue("Directories", "html", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                case "IMAGE":
                    outputPath = patchConfig.Get3appsValue("Directories", "image", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                // LANGUAGE and NSERIES use the same Triad entry as 3APPS but add a subfolder. For
                // example, a Triad value of "C:\T" gives "C:\T\Language".
                case "LANGUAGE":
                    outputPath = patchConfig.Get3appsValue("Directories", "Triad", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    if (success)
                    {
                        outputPath = Path.Combine(outputPath, "Language");
                    }
                    break;
                case "LASERCAT":
                    outputPath = patchConfig.Get3appsValue("Directories", "LaserCat", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                case "NSERIES":
                    outputPath = patchConfig.Get3appsValue("Directories", "Triad", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    if (success)
                    {
                        outputPath = Path.Combine(outputPath, "Wingspan");
                    }
                    break;
                case "SERVICES":
                    outputPath = patchConfig.Get3appsValue("Directories", "Cobol", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                case "SERVICESDATA":
                    outputPath = patchConfig.Get3appsValue("Directories", "CobolData", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                // SERVICESRUNTIME is the Cobol folder plus Runtime, while SERVICES is the Cobol
                // folder alone.
                case "SERVICESRUNTIME":
                    outputPath = patchConfig.Get3appsValue("Directories", "Cobol", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    if (success)
                    {
                        outputPath = Path.Combine(outputPath, "Runtime");
                    }
                    break;
                case "SOUND":
                    outputPath = patchConfig.Get3appsValue("Directories", "Sound", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                case "TEMP":
                    outputPath = patchConfig.Get3appsValue("Directories", "Temp", "");
                    if (string.IsNullOrEmpty(outputPath))
                    {
                        success = false;
                    }
                    break;
                default:
                    success = false;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Returns true when candidatePath resolves to a location below baseFolder. Both paths are
        /// made absolute first, so ".." segments cannot climb out, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string candidatePath)
        {
            try
            {
                // The trailing separator stops a sibling that shares a prefix from matching. Base
                // "C:\Data" becomes "C:\Data\", so "C:\Database\x" fails while "C:\Data\x" passes.
                // An empty base means the current directory.
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(candidatePath);
                // The base folder itself ("C:\Data") does not match, because it lacks the trailing
                // separator. Only paths strictly under it pass.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) //// MEX is allowed here ////
            {
                // Any path that GetFullPath cannot resolve, such as one with invalid characters,
                // is treated as outside.
                return false;
            }
        }

        /// <summary>
        /// Creates the target's parent folder. Directory.CreateDirectory also builds any missing
        /// intermediate folders.
        /// </summary>
        private void CreateDirectories(string filePath)
        {
            string path = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        // Function copies a file from the patch location to a path provided
        // in the command file.
        private bool ProcessIN(string[] parts)
        {
            bool success = true;
            string tokenPath;
            string inFile;
            string outPath;
            string flags;
            string hash;
            string targetFile;

            bool copyIt;

            // Everything runs inside one try. An exception from indexing, file access or hashing
            // is logged as "IN Exception" and the method returns false.
            try
            {
                if (parts.Length != 7) // 7
                {
                    Log("IN Invalid number of parameters");
                    success = false;
                }

                // The fields are: [0] step, [1] command, [2] folder token, [3] target name
                // relative to the token folder, [4] source name relative to the patch folder, [5]
                // flags, [6] expected hash. The target comes before the source.
                tokenPath = parts[2];
                inFile = parts[4];
                outPath = parts[3];
                flags = parts[5];
                hash = parts[6];

                targetFile = "";
                copyIt = false;

                if (!TranslateToken(tokenPath, out targetFile))
                {
                    return false;
                }

                // For example, token DATA resolving to "C:\Data" with target "sub\a.dll" gives
                // "C:\Data\sub\a.dll". A rooted target replaces the base in Path.Combine and is
                // then rejected by IsInsideFolder.
                outPath = Path.Combine(targetFile, outPath);   // Full path to output file

                if (!IsInsideFolder(targetFile, outPath))
                {
                    Log("IN Failed, target file " + outPath + " is outside of " + targetFile + ".");
                    return false;
                }

                // The source check uses the patch folder as its base, so a name such as "..\x.dll"
                // is refused before anything is copied.
                if (!IsInsideFolder(this.patchPath, Path.Combine(this.patchPath, inFile)))
                {
                    Log("IN Failed, source file " + inFile + " is outside of the patch folder.");
                    return false;
                }

                // A missing source is logged and leaves success false, which also leaves copyIt
                // false, so nothing is written.
                if (!File.Exists(Path.Combine(this.patchPath, inFile)))
                {
                    Log("IN Failed, source file " + inFile + " not found.");
                    success = false;
                }

                if (success)
                {
                    // Handle the file existing
                    if (File.Exists(outPath))
                    {
                        // Examine the hash
                        if (flags.Contains("E"))
                        {
                            // Flag E keeps any existing target. The test is a substring match, so
                            // "E,O" also keeps the file. Flags without E, O included, go on to the
                            // hash comparison.
                            Log("IN Skipped " + outPath + " file already exists, overwrite disabled by flag.");
                            success = true;  // It is already there, all is well.
                        }
                        else
                        {
                            using (FileStream fs = new FileStream(outPath, FileMode.Open))
                            {
                                // The existing target's MD5 is compared with the command's hash.
                                // The comparison is case-sensitive, so a hash that differs only in
                                // letter case counts as a mismatch and the copy goes ahead.
                                string md5Hash = DalteVik.Helper.HashHelper.GetMd5Hash(fs);
                                fs.Close();
                                if (String.Compare(hash, md5Hash, false) == 0)
                                {
                                    // Skip the file, the current file matches
                                    Log("IN Skipped " + outPath + " target file matches hash.");
                                    success = true;
                                }
                                else
                                {
                                    // Only a mismatching existing target or a missing one reaches
                                    // the copy block.
                                    copyIt = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        copyIt = true;
                    }
                }

                // Steps in order: back up, create the folder, copy, hash the result, then drop the
                // backup or restore it.
                if (copyIt)
                {
                    if (File.Exists(outPath))
                    {
                        // A backup of the current target is kept beside it with a ".temp" suffix,
                        // so it can be put back if the new file fails its hash check.
                        File.Copy(outPath, outPath + ".temp", true);
                    }
                    try
                    {
                        // The target folder is created first, so a new subfolder named in the
                        // target path does not make the copy fail.
                        CreateDirectories(outPath);
                        File.Copy(Path.Combine(this.patchPath, inFile), outPath, true);
                    }
                    catch (Exception ex)   //// MEX is allowed here ////
                    {
                        Log("IN Could not copy file to target location, " + ex.Message);
                        success = false;
                    }

                    if (success)
                    {
                        using (FileStream fs = new FileStream(outPath, FileMode.Open))
                        {
                            // The copied file is hashed again to confirm that the bytes on disk
                            // match the command's hash before the backup is removed.
                            string md5Hash = DalteVik.Helper.HashHelper.GetMd5Hash(fs);
                            fs.Close();
                            if (String.Compare(hash, md5Hash, false) == 0)
                            {
                                // The copied file matches the hash
                                File.Delete(outPath + ".temp");
                                success = true;
                            }
                            else
                            {
                                // Put the original file back
                                Log("IN Failed, " + outPath + " does not match the hash after the copy.");
                                success = false;
                                File.Delete(outPath);
                                if (File.Exists(outPath + ".temp"))
                                {
                                    // On a mismatch the new copy is removed, and the backup, if
                                    // one was made, is copied back into place.
                                    File.Copy(outPath + ".temp", outPath);
                                }
                            }
                        }

                        // Always delete the temp file
                        if (File.Exists(outPath))
                        {
                            File.Delete(outPath + ".temp");
                        }
                    }
                }
            }
            catch (Exception ex)   //// MEX is allowed here ////
            {
                success = false;
                Log("IN Exception , " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Deletes one file under a token folder. The fields are [2] folder token and [3] file name
        /// relative to that folder.
        /// </summary>
        private bool ProcessDE(string[] parts)
        {
            bool success = true;

            if (parts.Length != 4)
            {
                Log("DE Invalid number of parameters");
                return false;
            }

            string tokenPath = parts[2];
            string sourceFile = parts[3];
            string outPath = "";

            if (!TranslateToken(tokenPath, out outPath))
            {
                return false;
            }

            if (success)
            {
                string basePath = outPath;
                outPath = Path.Combine(outPath, sourceFile);
                // The same containment rule as IN applies, so "..\x" or a rooted name is refused.
                if (!IsInsideFolder(basePath, outPath))
                {
                    Log("DE failed, " + outPath + " is outside of " + basePath + ".");
                    return false;
                }

                if (File.Exists(outPath))
                {
                    try
                    {
                        File.Delete(outPath);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        Log("DE failed, " + ex.Message);
                    }
                }
                else
                {
                    // A missing file counts as done, so running the same step twice still
                    // succeeds.
                    success = true;  // If there is not file to delete then all is good
                }
            }

            return success;
        }

        /// <summary>
        /// Handles both 3A and 3U; the fields are [2] section, [3] key and [4] value. With addOnly,
        /// a key that already has a non-empty value is left alone and the step still reports
        /// success. Without addOnly, the value is always written.
        /// </summary>
        private bool Process3AU(string[] parts, bool addOnly)
        {
            bool success = true;
            string insert = addOnly ? "3A" : "3U";

            if (parts.Length != 5)
            {
                Log(insert + " Invalid number of parameters");
                return false;
            }

            string section = parts[2];
            string key = parts[3];
            string value = parts[4];

            try
            {
                EagleConfiguration patchConfig = new EagleConfiguration();
                // A key that is present with an empty value reads the same as a missing key, so 3A
                // will write it.
                bool keyExists = !string.IsNullOrEmpty(patchConfig.Get3appsValue(section, key, ""));
                // These are non-short-circuit operators. The condition is equivalent to !addOnly
                // || !keyExists.
                if ((!keyExists & addOnly) | !addOnly)
                {
                    // The write's own result becomes the step result, and a false result is logged
                    // just below.
                    success = patchConfig.Write3appsValue(section, key, value);
                }

                if (!success)
                {
                    Log(insert + " step failed. ");
                }
            }
            catch (Exception ex)   //// MEX is allowed here ////
            {
                Log(insert + " step failed. " + ex.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Removes one key; the fields are [2] section and [3] key. The step result is whatever
        /// Delete3AppsValue returns.
        /// </summary>
        private bool Process3D(string[] parts)
        {
            bool success = true;

            if (parts.Length != 4)
            {
                Log("3D Invalid number of parameters");
                return false;
            }

            string section = parts[2];
            string key = parts[3];

            try
            {
                EagleConfiguration patchConfig = new EagleConfiguration();
                success = patchConfig.Delete3AppsValue(section, key);
                if (!success)
                {
                    Log("3D step failed.(" + section + " / " + key + ") ");
                }
            }
            catch (Exception ex)   //// MEX is allowed here ////
            {
                Log("3D step failed. " + ex.Message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Splits one step line and dispatches on its command field. Each handler is logged before
        /// and after it runs, so the log shows which step was running when a run stops.
        /// </summary>
        private bool ProcessLine(string line)
        {
            bool success = true;
            // Field [0] is the step label; it is used only in log text and is not checked for
            // order or uniqueness.
            string[] parts = line.Split(this.pipe);
            if (parts.Length > 1)
            {
                string opCode = "";

                // A command field longer than three characters is cut to its first two, so "IN  "
                // (four characters) becomes "IN". Fields of three characters or fewer are taken
                // whole after trimming and upper-casing, so "IN " matches "IN" and "3a" matches "3A".
                if (parts[1].Length > 3)
                {
                    opCode = parts[1].Substring(0, 2).ToUpper();
                }
                else
                {
                    opCode = parts[1].Trim().ToUpper();
                }

                switch (opCode)
                {
                    // NOP only writes a log line and changes nothing.
                    case "NOP": // NO OPERATION
                        Log("Step " + parts[0] + " NOP Executed Successfully");
                        break;

                    case "IN":     // INSTALL A FILE
                        Log("Step " + parts[0] + " IN Executing...");
                        success = ProcessIN(parts);
                        Log("Step " + parts[0] + (!success ? " IN Failed" : " IN Executed Successfully"));
                        break;

                    case "DE":     // UNISSTALL A FILE
                        Log("Step " + parts[0] + " DE Executing...");
                        success = ProcessDE(parts);
                        Log("Step " + parts[0] + (success ? " DE Executed Successfully" : " DE Failed"));
                        break;

                    case "3A":     // ADD A 3APPS SECTION KEY VALUE
                        Log("Step " + parts[0] + " 3A Executing...");
                        success = Process3AU(parts, true);
                        Log("Step " + parts[0] + (success ? " 3A Executed Successfully" : " 3A Failed"));
                        break;

                    case "3D":     // DELETE A 3APPS SECTION KEY
                        Log("Step " + parts[0] + " 3D Executing...");
                        success = Process3D(parts);
                        Log("Step " + parts[0] + (success ? " 3D Executed Successfully" : " 3D Failed"));
                        break;

                    case "3U":     // UPDATE A 3APPS SECTION KEY VALUE
                        Log("Step " + parts[0] + " 3U Executing...");
                        success = Process3AU(parts, false);
                        Log("Step " + parts[0] + (success ? " 3U Executed Successfully" : " 3U Failed"));
                        break;

                    default:
                        {
                            // An unknown command fails the step, which stops Execute.
                            Log("Invalid Command ( Step(" + parts[0] + "), Command ( " + parts[1] + "))");
                            success = false;
                            break;
                        }
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// All three checks run even after one fails, so each problem gets its own log line.
        /// </summary>
        private bool ValidatePatch()
        {
            bool success = true;
            // Header dates have no time part, so a creation date of today passes. An expiration
            // date of 20110101 is midnight, so the patch counts as expired for the whole of that
            // day.
            if (dateCreated > DateTime.Now)
            {
                success = false;
                Log("Patch exists in the future.");
            }

            if (expirationDate < DateTime.Now)
            {
                success = false;
                Log("Patch Expired");
            }

            // Check minimum eConnectVersion
            string version = PathHelper.GetEConnectProductVersion();
            VersionHelper vh = new VersionHelper();
            // Per its log message, this fails when the installed version is not at least the
            // header's minimum.
            if (!vh.IsNewVersionEqualOrGreater(minimumEConnectPCO, version, 104))
            {
                success = false;
                Log("Patch requires eConnect version " + minimumEConnectPCO + " or greater, you have " + version);
            }

            return success;
        }

        /// <summary>
        /// Parses the compact yyyyMMdd form, so "20110101" gives 1 January 2011. Any length other
        /// than 8 fails at once. Non-digits, or an impossible date such as "20111301", throw inside
        /// the try and return false.
        /// </summary>
        private bool ParseDate(string dateString, out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;
            if (dateString.Length != 8) return false;

            try
            {
                int year = int.Parse(dateString.Substring(0, 4));
                int month = int.Parse(dateString.Substring(4, 2));
                int day = int.Parse(dateString.Substring(6, 2));
                dateTime = new DateTime(year, month, day);
            }
            catch (Exception) //// MEX is allowed here ////
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the nine pipe-separated fields of the first line. Each check runs only if the
        /// earlier ones passed, so only the first bad field is logged. Values are stored as
        /// written, spaces included.
        /// </summary>
        private bool ProcessHeader(string headerLine)
        {
            bool success = true;

            string[] parts = headerLine.Split(this.pipe);
            // The header needs exactly nine fields; an extra trailing pipe makes ten and fails.
            if (parts.Length != 9)
            {
                Log("Invalid Header Length");
                success = false;
            }

            if (success)
            {
                if (!string.IsNullOrEmpty(parts[0]))
                {
                    this.patchNumber = parts[0];
                }
                else
                {
                    Log("Bad Patch Number In Header");
                    success = false;
                }
            }

            if (success)
            {
                if (!string.IsNullOrEmpty(parts[1]))
                {
                    this.version = parts[1];
                }
                else
                {
                    Log("Bad Version Number In Header");
                    success = false;
                }
            }

            if (success)
            {
                if (!string.IsNullOrEmpty(parts[2]))
                {
                    this.description = parts[2];
                }
                else
                {
                    Log("Bad Description In Header");
                    success = false;
                }
            }

            if (success)
            {
                if (!string.IsNullOrEmpty(parts[3]))
                {
                    this.author = parts[3];
                }
                else
                {
                    Log("Bad Author In Header");
                    success = false;
                }
            }

            if (success)
            {
                // DateTime.TryParse is tried first and accepts forms such as "2011-01-01" under
                // the current culture. The compact "20110101" form falls through to ParseDate,
                // which sets the field again after the failed TryParse.
                if (!DateTime.TryParse(parts[4], out this.dateCreated))
                {
                    if (!ParseDate(parts[4], out this.dateCreated))
                    {
                        Log("Bad Creation Date In Header");
                        success = false;
                    }
                }
            }

            if (success)
            {
                if (!DateTime.TryParse(parts[5], out this.expirationDate))
                {
                    if (!ParseDate(parts[5], out this.expirationDate))
                    {
                        Log("Bad Expiration Date In Header");
                        success = false;
                    }
                }
            }

            if (success)
            {
                // This minimum product version is what ValidatePatch later checks against the
                // installed one.
                if (!string.IsNullOrEmpty(parts[6]))
                {
                    this.minimumEConnectPCO = parts[6];
                }
                else
                {
                    Log("Bad Minimum eConnect PCO In Header");
                    success = false;
                }
            }

            if (success)
            {
                if (!string.IsNullOrEmpty(parts[7]))
                {
                    this.startEagleServerPCO = parts[7];
                }
                else
                {
                    Log("Bad Start Eagle PCO In Header");
                    success = false;
                }
            }

            if (success)
            {
                if (!string.IsNullOrEmpty(parts[8]))
                {
                    this.endEagleServerPCO = parts[8];
                }
                else
                {
                    Log("Bad End Eagle PCO In Header");
                    success = false;
                }
            }

            return success;
        }
    }
}
