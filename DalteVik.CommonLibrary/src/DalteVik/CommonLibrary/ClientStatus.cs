/*
 * Collects a snapshot of this client machine's state into a boClientStatus record, then ships the
 * client's logs to remote storage. Generate loads the previously saved record for the client and
 * passes that same record through a series of private Get...Info methods. Those methods overwrite
 * its fields from the OS, installed helpers, the registry and 3apps configuration values. Generate
 * then saves the record and calls SendLogs. Fields a gatherer does not assign keep whatever Load
 * brought in. SendLogs is throttled by configuration, builds a log bundle in a temporary folder,
 * keeps a bounded set of bundles locally and mirrors that set to the remote log directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using DalteVik.BusinessObject;
using DalteVik.Helper;

namespace DalteVik.CommonLibrary
{
    /// <summary>
    /// Holds no fields; each method creates its own EagleConfiguration or business objects where it
    /// needs them, so nothing carries over between calls on one instance.
    /// </summary>
    public class ClientStatus
    {
        //  Generate the status on the client
        public bool Generate(string ClientId)
        {
            // Returns true once the record has gone through Save, even if Save reports failure
            // (that is only logged) or the log upload fails, because SendLogs catches its own
            // exceptions. Returns false only when an exception escapes a step first, such as Load
            // or a gatherer without its own try block; then nothing is saved and no logs are sent.
            try
            {
                EagleLog.TrimDebugLog();
                boClientStatus bocs = new boClientStatus();
                // Loading first means any field the gatherers below skip, or leave untouched after
                // an inner catch, is carried over from the last saved status rather than blanked.
                bocs.Load("client", ClientId);

                //  client information
                bocs.ClientId = ClientId;
                bocs.ClientDescription = OperatingSystemHelper.ComputerDescription;

                try
                {
                    bocs.ClientMachineName = Environment.MachineName;
                }
                catch (Exception exMachineName)
                {
                    // Failures are written into the field itself as "Error: " plus the message, so
                    // the saved status still carries a readable value; the same pattern recurs
                    // throughout the gatherers.
                    bocs.ClientMachineName = "Error: " + exMachineName.Message;
                }

                // Cleared on every run rather than left with the loaded value.
                bocs.ClientUpdateTimestamp = string.Empty;
                bocs.IPAddresses = string.Empty;
                try
                {
                    string hostName = Dns.GetHostName();//Get host LAN name
                    IPHostEntry IPs = Dns.GetHostEntry(hostName);
                    foreach (System.Net.IPAddress ip in IPs.AddressList)
                    {
                        // Only IPv4 addresses are kept; other address families from the host
                        // lookup are skipped. Each address is followed by a space, so two
                        // addresses give "A B " with a trailing space, and none leaves the empty
                        // string.
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            bocs.IPAddresses += ip.ToString() + " ";
                        }
                    }
                }
                catch (Exception exIp)
                {
                    // An exception here replaces any addresses already appended with the error
                    // text.
                    bocs.IPAddresses = "Error: " + exIp.Message;
                }


                // The gatherers write disjoint fields of the shared record, so their order among
                // themselves does not change the result; all of them must run before Save so their
                // values are persisted.
                GetSystemInfo(bocs);

                GetBarcodeInfo(bocs);
                GetCashDrawerInfo(bocs);
                GetConfigurationInfo(bocs);
                GetDisplayInfo(bocs);
                GetPinPadInfo(bocs);
                GetHandheldInfo(bocs);
                GetInterfaceInfo(bocs);
                GetMagstripeInfo(bocs);
                GetReceiptInfo(bocs);
                GetScaleInfo(bocs);
                GetSignatureInfo(bocs);
                GetSoundInfo(bocs);
                // Only this gatherer needs the client id, to load the stored Windows update status
                // for the same client.
                GetWindowsUpdateInfo(bocs, ClientId);
                GetThinClientInfo(bocs);
                GetTCPIPInfo(bocs);
                GetScheduleTaskInfo(bocs);

                // Save runs before SendLogs so the status is persisted even if the log upload is
                // slow or fails.
                if (!bocs.Save("client", ClientId))
                {
                    EagleLog.Write("Failed to save updated client status");
                }

                SendLogs(ClientId);

                return true;
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Copies the stored Windows update status for the client into the record, converting the
        /// status code name to a three-digit number and deriving the important-update count from
        /// two stored counts.
        /// </summary>
        private void GetWindowsUpdateInfo(boClientStatus bocs, string ClientId)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            //  Windows update status
            boWindowsUpdateStatus bowu = new boWindowsUpdateStatus();
            bowu.Load("client", ClientId);
            boWindowsUpdateStatus.WindowsUpdateStatusCode updateCode;
            // If StatusCode is neither a name nor a number of the enum, TryParse leaves updateCode
            // at its default of 0, so the state becomes "000".
            Enum.TryParse<boWindowsUpdateStatus.WindowsUpdateStatusCode>(bowu.StatusCode, out updateCode);

            // Zero-pads the numeric code to three characters: a code of 7 becomes "007"; a value
            // already three or more digits long is unchanged.
            bocs.WindowsUpdateState = ((int)updateCode).ToString().PadLeft(3, '0');
            bocs.WindowsUpdateDescription = bowu.StatusDescription;
            bocs.WindowsUpdateCheckDate = bowu.UpdateTime;
            int imp = 0;
            int dl = 0;
            // Unparseable or empty counts become 0, so "3" mandatory and "" downloaded give an
            // important count of "3", while "3" and "2" give "5".
            int.TryParse(bowu.MandatoryUpdates, out imp);
            int.TryParse(bowu.DownloadedUpdates, out dl);
            bocs.WindowsUpdatesImportant = (imp + dl).ToString();
            // Recommended reuses the raw mandatory string, not a parsed number, so it can differ
            // from the important count.
            bocs.WindowsUpdatesRecommended = bowu.MandatoryUpdates;
            bocs.WindowsUpdatesOptional = bowu.OptionalUpdates;
            bocs.WindowsUpdatesHidden = bowu.HiddenUpdates;
            bocs.WindowsUpdatesDownloaded = bowu.DownloadedUpdates;
            DateTime dateRes;
            string pretendDate = "";
            // The pretend expiry is reported only when the configured value parses to a moment
            // after DateTime.MinValue; it is then reformatted to yyyy-MM-dd HH:mm:ss. A missing,
            // unparseable or minimum value stores an empty string.
            if (DateTime.TryParse(ieConfig.Get3appsValue("eConnect", "PretendExpiryDateTime", ""), out dateRes))
            {
                if (dateRes > DateTime.MinValue)
                {
                    pretendDate = dateRes.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            bocs.WindowsUpdatePretendDateTime = pretendDate;
        }
        /// <summary>
        /// Decides from the SendLogs setting whether to run, builds a new log bundle, copies it
        /// into the client's local folder, trims that folder to the configured maximum, then makes
        /// the remote logs directory match the local set. Any exception is logged and swallowed.
        /// Because lastsendlog is written only at the very end, a failed run is retried on the next
        /// call without waiting for the interval.
        /// </summary>
        private void SendLogs(string clientId)
        {
            try
            {
                EagleConfiguration ieConfig = new EagleConfiguration();

                // This flag only controls whether the interval check below runs. FALSE exits at
                // once and ALWAYS skips the check. TRUE, an empty value or anything unrecognised
                // keeps the check. Matching ignores case through ToUpper.
                bool sendlogsEnabled = true;
                //If sendlogs is not set, then logs are sent, defaults to true
                string scope;
                string product;
                string setting;
                string sendlogsValue = EagleConfiguration.GetEconnectEffectiveValue("SendLogs", out scope, out product, out setting);
                switch (sendlogsValue.ToUpper())
                {
                    case "FALSE":
                        return;
                    case "TRUE":
                        sendlogsEnabled = true;
                        break;
                    case "ALWAYS":
                        //Do not check for last send time
                        sendlogsEnabled = false;
                        break;
                    default:
                        break;
                }

                if (sendlogsEnabled)
                {
                    //Check last sendlog time. If not specified, send logs
                    DateTime lastSendLog;
                    // When lastsendlog is missing, the default is DateTime.MinValue as text, which
                    // parses back in the same culture. lastSendLogSet is then true but the elapsed
                    // time is enormous, so the send proceeds. Text that fails to parse makes it
                    // false, which also sends.
                    bool lastSendLogSet = DateTime.TryParse(ieConfig.Get3appsValue("eConnect", "lastsendlog", DateTime.MinValue.ToString()), out lastSendLog);

                    int sendlogInterval = 1440; //1 day
                    string sendlogIntervalValue = EagleConfiguration.GetEconnectEffectiveValue("SendLogInterval", out scope, out product, out setting);
                    // int.TryParse sets the out value to 0 on failure, so the 1440-minute default
                    // has to be restored explicitly. With interval 1440, a last send 600 minutes
                    // ago returns early and one 1500 minutes ago proceeds. An interval of 0 or
                    // less never returns early.
                    if (!int.TryParse(sendlogIntervalValue, out sendlogInterval)) sendlogInterval = 1440;

                    //If the datetime has been set AND:
                    // the last send of logs was less than the interval specified.
                    //   => dont do anything, exit out of this method.
                    //otherwise, continue the send logs processing.
                    if (lastSendLogSet && (DateTime.Now - lastSendLog).TotalMinutes < sendlogInterval)
                        return;
                }

                //  Create new log items file
                string fileLogs = null;
                //Force Full Logs
                //Should clear this value after one use.
                bool sendLogForceFull = false;
                // Only a value equal to TRUE, ignoring case, forces a full send; anything else,
                // including a missing key, uses the per-client list file.
                string sendLogForceFullStr = ieConfig.Get3appsValue("eConnect", "SendLogForceFull", "False").ToUpper();
                switch (sendLogForceFullStr)
                {
                    case "TRUE":
                        sendLogForceFull = true;
                        break;
                    default:
                        sendLogForceFull = false;
                        break;
                }

                if (sendLogForceFull)
                {
                    // The force flag is turned back off before gathering, so it applies to one
                    // run, even if the gather below then throws. fileLogs stays null here, so
                    // GatherLogs receives no list file path.
                    ieConfig.Write3appsValue("eConnect", "sendlogforcefull", "False");
                }
                else
                {
                    // Otherwise the per-client logList-<clientId>.3el file in the product data
                    // folder is handed to GatherLogs.
                    fileLogs = Path.Combine(PathHelper.GetProductDataPath(), "logList-" + clientId + ".3el");
                }

                //Create a Temp Directory, with a non-conflicting name
                string tempPath = Path.Combine(PathHelper.GetProductTempPath(), Path.GetRandomFileName());

                //Gather the client logs together
                LogExporter le = new LogExporter();
                // The temp folder name comes from Path.GetRandomFileName, so each run works in its
                // own folder under the product temp path. The returned bundle path lives inside
                // it.
                string cabFilePath = le.GatherLogs(clientId, tempPath, fileLogs);

                //Move export file to Logs upload directory, and clean up temp
                string localPath = Path.Combine(PathHelper.GetProductSubFolderPath("client"), clientId);
                string cabFileLocalName = Path.GetFileName(cabFilePath);
                string cabFileLocalPath = Path.Combine(localPath, cabFileLocalName);
                // File.Copy without the overwrite flag throws if a file of the same name already
                // exists in the client folder. The outer catch then logs it and the run ends
                // before lastsendlog is updated. The bundle is copied rather than moved, and the
                // temp folder is then deleted recursively.
                File.Copy(cabFilePath, cabFileLocalPath);

                //Clean up temp folder
                Directory.Delete(tempPath, true);

                //Remove old Local Logs to maintain up to max count
                SortedDictionary<DateTime, string> localLogFiles = new SortedDictionary<DateTime, string>();
                // The number of files kept locally comes from SendLogMaxFiles, falling back to 5
                // when it is missing or not an integer.
                int localLogFileCount = 5;
                string localLogFileMaxString = EagleConfiguration.GetEconnectEffectiveValue("SendLogMaxFiles", out scope, out product, out setting);
                if (!int.TryParse(localLogFileMaxString, out localLogFileCount)) localLogFileCount = 5;

                //  1. Enumerate files
                foreach (string logFile in Directory.EnumerateFiles(localPath, "*logFiles-*"))
                {
                    // Keys are last-write times, so the sorted dictionary orders files oldest
                    // first. Two files with the same last-write time make Add throw, which ends
                    // the run through the outer catch.
                    localLogFiles.Add(File.GetLastWriteTime(logFile), logFile);
                }

                // With 7 matching files and a maximum of 5, quantityToDelete is 2, and indexes 0
                // and 1 of the ascending arrays are the two oldest files. A maximum of 0 removes
                // every matching file.
                if (localLogFiles.Count > localLogFileCount)
                {
                    //2. Determine if they should be deleted
                    int quantityToDelete = localLogFiles.Count - localLogFileCount;

                    //3. Convert to delete from local
                    string[] valuesArr = new string[localLogFiles.Count];
                    // Keys and values are copied to arrays because entries are removed from the
                    // dictionary inside the loop. Both arrays share the sorted order, so index i
                    // names the same entry in each.
                    DateTime[] keyArr = new DateTime[localLogFiles.Count];
                    localLogFiles.Values.CopyTo(valuesArr, 0);
                    localLogFiles.Keys.CopyTo(keyArr, 0);

                    //4. Delete 
                    for (int i = 0; i < quantityToDelete; i++)
                    {
                        string filePath = valuesArr[i];
                        File.Delete(filePath);
                        // Removing the entry keeps localLogFiles equal to the set that stays on
                        // disk, which drives the upload and the remote cleanup below.
                        localLogFiles.Remove(keyArr[i]);
                    }
                }

                //Transfer logs to cloud
                IFileTransfer ioft = FileTransferFactory.GetFileTransferObject();
                ioft.Connect();

                string directory = clientId + "/" + "logs";
                string destinationPath = null;
                // The remote folder is clientId/logs, built with forward slashes regardless of the
                // local path separator. MakeDirectory is called on every run before listing.
                ioft.MakeDirectory(directory);

                //Get list of files from remote server
                List<string> logs = null;
                // The listing is taken once, before uploads, so files uploaded in this run are
                // absent from it and cannot be picked for deletion below. If it comes back null,
                // every kept local file is uploaded and remote cleanup is skipped.
                ioft.ListDirectories(directory, out logs);

                // Comparison is by file name only; a file already present remotely under the same
                // name is never uploaded again.
                foreach (KeyValuePair<DateTime, string> fileProp in localLogFiles)
                {
                    // 1. Compare files remote versus local
                    if (logs != null && logs.Contains(Path.GetFileName(fileProp.Value)))
                        continue;

                    destinationPath = directory + "/" + Path.GetFileName(fileProp.Value);
                    // 2. upload the files that do not already exist remotely
                    ioft.UploadFile(destinationPath, fileProp.Value);
                }

                //Delete Remote Files to maintain max log count
                if (logs != null)
                {
                    // Each remote name is checked against the kept local set. A name missing
                    // locally, such as a file just pruned above, is deleted remotely, so the
                    // remote folder ends up with the same names as the local one. The lookup is a
                    // linear scan per remote name.
                    foreach (string log in logs)
                    {
                        //Iterate remote files that no longer exist locally.
                        bool localExists = false;
                        foreach (KeyValuePair<DateTime, string> fileProp in localLogFiles)
                        {
                            if (Path.GetFileName(fileProp.Value) == log)
                            {
                                localExists = true;
                                break;
                            }
                        }

                        //If the file exists remotely but not locally, clean up.
                        if (!localExists)
                        {
                            //3. delete old logs remote
                            ioft.DeleteFile(directory + "/" + log);
                        }
                    }
                }

                // Stored with DateTime.Now.ToString() in the current culture's format, which the
                // TryParse at the top reads back on the next run.
                ieConfig.Write3appsValue("eConnect", "lastsendlog", DateTime.Now.ToString());
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is not rethrown, so Generate's
                // result is unaffected by a failed send.
                EagleLog.Write("SendLogs Failed. " + ex.Message, EagleLog.LogEntryType.Exception);
            }
        }
        /// <summary>
        /// Each device gatherer reads 3apps entries with an empty-string default. A device that is
        /// not configured therefore ends with empty fields rather than keeping loaded values. The
        /// pipe-separated keys are passed to Get3appsValue as they stand.
        /// </summary>
        private void GetBarcodeInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();

            //  Barcode 1
            bocs.Barcode1_Port = ieConfig.Get3appsValue("Devices", "Barcode1|z.com.port|s.com.port", "");
            bocs.Barcode1_ShortName = ieConfig.Get3appsValue("Devices", "Barcode1|ShortName", "");

            //  Barcode 2
            bocs.Barcode2_Port = ieConfig.Get3appsValue("Devices", "Barcode2|z.com.port|s.com.port", "");
            bocs.Barcode2_ShortName = ieConfig.Get3appsValue("Devices", "Barcode2|ShortName", "");
        }
        /// <summary>
        /// Same pattern for two cash drawers. Each drawer's USB HID name, TCP/IP address and port,
        /// serial port and short name are all read, whichever connection is actually configured.
        /// </summary>
        private void GetCashDrawerInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();

            //  Cash Drawer 1
            bocs.CashDrawer1_HidDeviceName = ieConfig.Get3appsValue("Devices", "CashDrawer1|z.usb|s.hid.device.name", "");
            bocs.CashDrawer1_IpAddress = ieConfig.Get3appsValue("Devices", "CashDrawer1|z.tcpip|s.ip.address", "");
            bocs.CashDrawer1_IpPort = ieConfig.Get3appsValue("Devices", "CashDrawer1|z.tcpip|s.port", "");
            bocs.CashDrawer1_Port = ieConfig.Get3appsValue("Devices", "CashDrawer1|z.com.port|s.com.port", "");
            bocs.CashDrawer1_ShortName = ieConfig.Get3appsValue("Devices", "CashDrawer1|ShortName", "");

            //  Cash Drawer 2
            bocs.CashDrawer2_HidDeviceName = ieConfig.Get3appsValue("Devices", "CashDrawer2|z.usb|s.hid.device.name", "");
            bocs.CashDrawer2_IpAddress = ieConfig.Get3appsValue("Devices", "CashDrawer2|z.tcpip|s.ip.address", "");
            bocs.CashDrawer2_IpPort = ieConfig.Get3appsValue("Devices", "CashDrawer2|z.tcpip|s.port", "");
            bocs.CashDrawer2_Port = ieConfig.Get3appsValue("Devices", "CashDrawer2|z.com.port|s.com.port", "");
            bocs.CashDrawer2_ShortName = ieConfig.Get3appsValue("Devices", "CashDrawer2|ShortName", "");
        }
        /// <summary>
        /// Only one value is read here; the PAC logging value, which also goes into a
        /// Configuration_ field, is filled by GetInterfaceInfo.
        /// </summary>
        private void GetConfigurationInfo(boClientStatus bocs)
        {

            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.Configuration_Level = ieConfig.Get3appsValue("Devices", "RetailLevel", "");
        }
        private void GetDisplayInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.CustomerDisplay_Port = ieConfig.Get3appsValue("Devices", "CustDisp|z.com.port|s.com.port", "");
            bocs.CustomerDisplay_ShortName = ieConfig.Get3appsValue("Devices", "CustDisp|ShortName", "");
        }
        /// <summary>
        /// Reads from two sections: identity and version values under Devices with the DebitPad|
        /// prefix, and behaviour switches such as the skip-check flags under Preferences.
        /// ISC250UpdateStatus sits directly under Devices without the prefix.
        /// </summary>
        private void GetPinPadInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            
            bocs.DebitPad_ApplicationVersion = ieConfig.Get3appsValue("Devices", "DebitPad|ApplicationVersion", "");
            bocs.DebitPad_ConsumerDisplay = ieConfig.Get3appsValue("Devices", "DebitPad|b.consumer.display", "");
            bocs.DebitPad_DeviceId = ieConfig.Get3appsValue("Devices", "DebitPad|DeviceId", "");
            bocs.DebitPad_DigitizerVersion = ieConfig.Get3appsValue("Devices", "DebitPad|DigitizerVersion", "");
            bocs.DebitPad_EftlVersion = ieConfig.Get3appsValue("Devices", "DebitPad|EftlVersion", "");
            bocs.DebitPad_EftpVersion = ieConfig.Get3appsValue("Devices", "DebitPad|EftpVersion", "");
            bocs.DebitPad_EmvEnabled = ieConfig.Get3appsValue("Devices", "DebitPad|b.emv.enabled", "");
            bocs.DebitPad_FlashSize = ieConfig.Get3appsValue("Devices", "DebitPad|FlashSize", "");
            bocs.DebitPad_IdleScreenFileName = ieConfig.Get3appsValue("Devices", "DebitPad|s.idle.screen.file.name", "");
            bocs.DebitPad_LogoFileName = ieConfig.Get3appsValue("Devices", "DebitPad|s.logo.file.name", "");
            bocs.DebitPad_Logos = ieConfig.Get3appsValue("Devices", "DebitPad|b.logos", "");
            bocs.DebitPad_ManufactureId = ieConfig.Get3appsValue("Devices", "DebitPad|ManufactureId", "");
            bocs.DebitPad_OsVersion = ieConfig.Get3appsValue("Devices", "DebitPad|OsVersion", "");
            bocs.DebitPad_P2peEnabled = ieConfig.Get3appsValue("Devices", "DebitPad|b.p2pe.enabled", "");
            bocs.DebitPad_ParameterLevel = ieConfig.Get3appsValue("Devices", "DebitPad|s.parameter.level", "");
            bocs.DebitPad_PinPadOriginalProtocol = ieConfig.Get3appsValue("Preferences", "PinPadOriginalProtocol", "");
            bocs.DebitPad_Port = ieConfig.Get3appsValue("Devices", "DebitPad|z.com.port|s.com.port", "");
            bocs.DebitPad_RamSize = ieConfig.Get3appsValue("Devices", "DebitPad|RamSize", "");
            bocs.DebitPad_SecurityModuleVersion = ieConfig.Get3appsValue("Devices", "DebitPad|SecurityModuleVersion", "");
            bocs.DebitPad_SerialNumber = ieConfig.Get3appsValue("Devices", "DebitPad|SerialNumber", "");
            bocs.DebitPad_ShortName = ieConfig.Get3appsValue("Devices", "DebitPad|ShortName", "");
            bocs.DebitPad_SkipDeviceIdCheck = ieConfig.Get3appsValue("Preferences", "PinPadSkipDeviceIdCheck", "");
            bocs.DebitPad_SkipVersionCheck = ieConfig.Get3appsValue("Preferences", "PinPadSkipVersionCheck", "");
            bocs.DebitPad_Smid = ieConfig.Get3appsValue("Devices", "DebitPad|Smid", "");
            bocs.DebitPad_TossDuplicateBalanceMsgs = ieConfig.Get3appsValue("Preferences", "TossDuplicateBalanceMsgs", "");
            bocs.DebitPad_ISC250UpdateStatus = ieConfig.Get3appsValue("Devices", "ISC250UpdateStatus", ""); //this is for the ISC250 comms tracker
            bocs.DebitPad_ManufactureDate = ieConfig.Get3appsValue("Devices", "DebitPad|ManufactureDate", ""); // this is for the ISC250 date of manufacturing
            bocs.DebitPad_UniqueId = ieConfig.Get3appsValue("Devices", "DebitPad|UniqueId", ""); // this is for the ISC250 unique ids
        }
        private void GetHandheldInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.Handheld_Port = ieConfig.Get3appsValue("Devices", "Handheld|z.com.port|s.com.port", "");
            bocs.Handheld_ShortName = ieConfig.Get3appsValue("Devices", "Handheld|ShortName", "");
        }
        /// <summary>
        /// Mixes Devices and Preferences entries; Configuration_PacLogging is set here, not in
        /// GetConfigurationInfo.
        /// </summary>
        private void GetInterfaceInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.Interface_CmdPort = ieConfig.Get3appsValue("Devices", "Custom|z.command.port|s.com.port", "");
            bocs.Interface_DataPort = ieConfig.Get3appsValue("Devices", "Custom|z.data.port|s.com.port", "");
            bocs.Interface_PacMultipleSelects = ieConfig.Get3appsValue("Preferences", "PacMultipleSelects", "");
            bocs.Interface_ShortName = ieConfig.Get3appsValue("Devices", "Custom|ShortName", "");
            bocs.Interface_PacYCableOption = ieConfig.Get3appsValue("Preferences", "PacYCableOption", "");
            bocs.Configuration_PacLogging = ieConfig.Get3appsValue("Preferences", "PacLogging", "");
        }
        private void GetMagstripeInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.Magstripe_Port = ieConfig.Get3appsValue("Devices", "Magstripe1|z.com.port|s.com.port", "");
            bocs.Magstripe_ShortName = ieConfig.Get3appsValue("Devices", "Magstripe1|ShortName", "");
        }
        /// <summary>
        /// LPT and COM ports are read as separate keys, alongside several Preferences switches for
        /// receipt tracing and TCP monitoring.
        /// </summary>
        private void GetReceiptInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.ReceiptPrinter_LptPort = ieConfig.Get3appsValue("Devices", "RecPtr|z.lpt.port|s.lpt.port", "");
            bocs.ReceiptPrinter_MscoomFlowSim = ieConfig.Get3appsValue("Preferences", "MscoomFlowSim", "");
            bocs.ReceiptPrinter_Port = ieConfig.Get3appsValue("Devices", "RecPtr|z.com.port|s.com.port", "");
            bocs.ReceiptPrinter_ReceiptTrace = ieConfig.Get3appsValue("Preferences", "ReceiptTrace", "");
            bocs.ReceiptPrinter_ShortName = ieConfig.Get3appsValue("Devices", "RecPtr|ShortName", "");
            bocs.ReceiptPrinter_SigSuppress = ieConfig.Get3appsValue("Preferences", "SigSuppress", "");
            bocs.ReceiptPrinter_TcpRecMon = ieConfig.Get3appsValue("Preferences", "TcpRecMon", "");
            bocs.ReceiptPrinter_TcpRecMonHost = ieConfig.Get3appsValue("Preferences", "TcpRecMonHost", "");
            bocs.ReceiptPrinter_TcpRecMonPort = ieConfig.Get3appsValue("Preferences", "TcpRecMonPort", "");
        }
        private void GetScaleInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.Scale_Port = ieConfig.Get3appsValue("Devices", "Scale|z.com.port|s.com.port", "");
            bocs.Scale_ShortName = ieConfig.Get3appsValue("Devices", "Scale|ShortName", "");
        }
        /// <summary>
        /// The first signature device uses the unnumbered Signature| prefix while the second uses
        /// Signature2|, unlike the barcode and cash drawer keys, which number both devices.
        /// </summary>
        private void GetSignatureInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();

            //Signature 1
            bocs.Signature1_IfTermsAndCondHipaaName = ieConfig.Get3appsValue("Devices", "Signature|s.terms.and.cond.hipaa.name", "");
            bocs.Signature1_IfTermsAndCondLongHipaa = ieConfig.Get3appsValue("Devices", "Signature|b.if.terms.and.cond.long.hipaa", "");
            bocs.Signature1_IfTermsAndCondLongPickup = ieConfig.Get3appsValue("Devices", "Signature|b.if.terms.and.cond.long.pickup", "");
            bocs.Signature1_Port = ieConfig.Get3appsValue("Devices", "Signature|z.com.port|s.com.port", "");
            bocs.Signature1_ShortName = ieConfig.Get3appsValue("Devices", "Signature|ShortName", "");

            //Signature 2
            bocs.Signature2_IfTermsAndCondHipaaName = ieConfig.Get3appsValue("Devices", "Signature2|s.terms.and.cond.hipaa.name", "");
            bocs.Signature2_IfTermsAndCondLongHipaa = ieConfig.Get3appsValue("Devices", "Signature2|b.if.terms.and.cond.long.hipaa", "");
            bocs.Signature2_IfTermsAndCondLongPickup = ieConfig.Get3appsValue("Devices", "Signature2|b.if.terms.and.cond.long.pickup", "");
            bocs.Signature2_Port = ieConfig.Get3appsValue("Devices", "Signature2|z.com.port|s.com.port", "");
            bocs.Signature2_ShortName = ieConfig.Get3appsValue("Devices", "Signature2|ShortName", "");
        }
        private void GetSoundInfo(boClientStatus bocs)
        {
            //  Sound card
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.Sound_ShortName = ieConfig.Get3appsValue("Devices", "SoundDevice|ShortName", "");
        }
        /// <summary>
        /// Fills OS, hardware, runtime and installed-product fields. Most probes sit in their own
        /// try block, so one failure writes an error text or leaves a field as loaded while the
        /// rest still run. An exception from the unguarded calls, such as the OS name,
        /// architecture, memory or PEDS lookups, escapes to Generate and aborts the whole status.
        /// </summary>
        private void GetSystemInfo(boClientStatus bocs)
        {
            // Local system information
            string localOS = OperatingSystemHelper.OperatingSystemName;
                
            // Remove extraneous characters and information from this string
            localOS = localOS.Replace(",", String.Empty);
            // Replacements run in order on the friendly name. For "Microsoft Windows NT 6.1.7601
            // Service Pack 1", "Microsoft " and " Service Pack 1" are removed, then "NT 6.1.7601"
            // becomes "7", leaving "Windows 7". Service pack text is stripped here and reported
            // separately as the revision.
            localOS = localOS.Replace("(R)", String.Empty);
            localOS = localOS.Replace("®", String.Empty);
            localOS = localOS.Replace("©", String.Empty);
            localOS = localOS.Replace("™", String.Empty);
            localOS = localOS.Replace("Microsoft ", String.Empty);
            localOS = localOS.Replace(" Service Pack 1", String.Empty);
            localOS = localOS.Replace(" Service Pack 2", String.Empty);
            localOS = localOS.Replace(" Service Pack 3", String.Empty);
            localOS = localOS.Replace(" Service Pack 4", String.Empty);
            // Build-number patterns are mapped to product names; both 6.1.7600.0 and 6.1.7601 map
            // to "7".
            localOS = localOS.Replace("NT 5.0.2195", "2000 Professional");
            localOS = localOS.Replace("NT 5.1.2600", "XP Professional");
            localOS = localOS.Replace("NT 6.1.7600.0", "7");
            localOS = localOS.Replace("NT 6.1.7601", "7");
            localOS = localOS.Trim();

            bocs.OperatingSystem = localOS;
            bocs.ThinClientTerminalServer = OperatingSystemHelper.IsTerminalServer() ? "Yes" : "No";

            // These checks use the raw OperatingSystemName, since the service pack text has
            // already been stripped from localOS. The first if stands apart from the chain below,
            // so SP1 can be set and then overwritten if a later pack matches. When nothing
            // matches, OperatingSystemRevision keeps the loaded value.
            if (OperatingSystemHelper.OperatingSystemName.Contains("Service Pack 1") ||
                OperatingSystemHelper.OperatingSystemName.Contains("6.1.7601"))
            {
                bocs.OperatingSystemRevision = "Service Pack 1";
            }
            if (OperatingSystemHelper.OperatingSystemName.Contains("Service Pack 2"))
            {
                bocs.OperatingSystemRevision = "Service Pack 2";
            }
            else if (OperatingSystemHelper.OperatingSystemName.Contains("Service Pack 3") ||
                OperatingSystemHelper.OperatingSystemRevision == "Service Pack 3, v.3205") // Vista SP1
            {
                bocs.OperatingSystemRevision = "Service Pack 3";
            }
            else if (OperatingSystemHelper.OperatingSystemName.Contains("Service Pack 4"))
            {
                bocs.OperatingSystemRevision = "Service Pack 4";
            }



            bocs.OperatingSystemArchitecture = OperatingSystemHelper.OperatingSystemArchitecture;

            // A memory value of zero or less is reported as "Unknown" rather than formatted.
            if (OperatingSystemHelper.TotalPhysicalMemory > 0)
            {
                bocs.TotalPhysicalMemory = PathHelper.FormatBytes(OperatingSystemHelper.TotalPhysicalMemory);
            }
            else
            {
                bocs.TotalPhysicalMemory = "Unknown";
            }

            bocs.LogicalProcessorCount = OperatingSystemHelper.LogicalProcessorCount;

            try
            {
                bocs.BeakVersion = PathHelper.GetEConnectProductVersion();
            }
            catch (Exception ex)
            {
                bocs.BeakVersion = "Error: " + ex.Message;
            }

            bocs.PEDSVersion = PEDSHelper.GetInstalledPEDSVersion();

            try
            {
                // Free space is always taken from drive C.
                DriveInfo di = new DriveInfo("C");
                bocs.SystemDriveFreeSpace = PathHelper.FormatBytes(di.AvailableFreeSpace);
            }
            catch (Exception ex)
            {
                bocs.SystemDriveFreeSpace = "Error: " + ex.Message;
            }

            try
            {
                // TimeSinceLastBoot returns the reboot timestamp, not an elapsed duration.
                bocs.TimeSinceLastReboot = TimeSinceLastBoot();
            }
            catch (Exception ex)
            {
                bocs.TimeSinceLastReboot = "Error: " + ex.Message;
            }

            try
            {
                // Environment.Version reports the version of the runtime executing this code.
                bocs.DotNetFrameworkVersion = System.Environment.Version.ToString();
            }
            catch (Exception ex)
            {
                bocs.DotNetFrameworkVersion = "Error: " + ex.Message;
            }

            //  Compass 2014
            try
            {
                // An exception in this block leaves any Compass fields not yet assigned with their
                // loaded values, while fields assigned before the throw keep the new ones.
                bocs.CompassVersion = CompassHelper.GetInstalledCompassVersion();
                bocs.CompassInstallDateTime = CompassHelper.GetInstalledCompassDate();
                bocs.CompassSchedulerConfigured = CompassHelper.GetCompassSchedulerConfigured();
                string profileIP;
                string profilePort;
                string profileDB;
                string dataIP;
                string dataPort;
                string dataDB;
                CompassHelper.GetCompassDBInfo(out profileIP, out profilePort, out profileDB, out dataIP, out dataPort, out dataDB);
                bocs.CompassProfileIP = profileIP;
                bocs.CompassProfilePort = profilePort;
                bocs.CompassProfileDatabase = profileDB;
                bocs.CompassDataIP = dataIP;
                bocs.CompassDataPort = dataPort;
                bocs.CompassDataDatabase = dataDB;
            }
            catch
            {
                //  No compass installed.
            }

            // Everything below depends on 3apps configuration. The try blocks for Secure Access,
            // LaserCat, the OCX and WebCat are nested inside this one, so an exception in the
            // earlier configuration reads skips them and their fields keep loaded values.
            try
            {
                EagleConfiguration config = new EagleConfiguration();
                string pcoLevel = config.Get3appsValue("PCO", "BuildVersion", "");
                bocs.EagleClientPco = pcoLevel;
                // An empty PCO build version is reported as not installed and clears the install
                // path, but the remaining reads below still run.
                if (string.IsNullOrEmpty(pcoLevel))
                {
                    bocs.EagleClientType = "Not Installed";
                    bocs.EagleInstallPath = string.Empty;
                }
                else
                {
                    string configurationNetSetup = config.Get3appsValue("Setup", "NetSetup", string.Empty).ToUpper();
                    // NetSetup M selects Net Master, Y selects Net Client, and anything else,
                    // including empty, selects Stand Alone. Only Net Client has a non-empty
                    // default install path when the Install key is missing.
                    switch (configurationNetSetup)
                    {
                        case "M":
                            bocs.EagleClientType = "Net Master";
                            bocs.EagleInstallPath = config.Get3appsValue("Directories", "Install", string.Empty);
                            break;
                        case "Y":
                            bocs.EagleClientType = "Net Client";
                            bocs.EagleInstallPath = config.Get3appsValue("Directories", "Install", @"C:\3apps\Install");
                            break;
                        default:
                            bocs.EagleClientType = "Stand Alone"; // Typically, stand-alone
                            bocs.EagleInstallPath = config.Get3appsValue("Directories", "Install", string.Empty);
                            break;
                    }
                }

                bocs.EagleOfflineMasterPath = config.Get3appsValue("TCPIP", "GetOffNet", string.Empty);
                bocs.EagleClientDhcpTerminal = config.Get3appsValue("TCPIP", "DHCPTerminal", string.Empty);
                bocs.EagleClientInstallDateTime = config.Get3appsValue("Setup", "SetupDate", string.Empty);
                if (!string.IsNullOrEmpty(bocs.EagleClientInstallDateTime))
                {
                    DateTime parsedDate;
                    // Parseable dates are normalised to yyyy-MM-dd HH:mm:ss; unparseable text is
                    // stored unchanged. The ZetupDate handling below follows the same rule.
                    if (DateTime.TryParse(bocs.EagleClientInstallDateTime, out parsedDate))
                    {
                        bocs.EagleClientInstallDateTime = parsedDate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                bocs.EagleClientOfflineTerminal = config.Get3appsValue("TCPIP", "Terminal", string.Empty);
                bocs.EagleClientOfflineDateTime = config.Get3appsValue("Offline", "POSLevel", string.Empty);
                if (!string.IsNullOrEmpty(bocs.EagleClientOfflineDateTime))
                {
                    //For whatever reason, sometimes this value is in the format MM/dd/yyyy HH:mm:ss
                    //Should standardize to int yyyy-MM-dd HH:mm:ss
                    DateTime dateTimeOfflineTime;
                    if (DateTime.TryParse(bocs.EagleClientOfflineDateTime, out dateTimeOfflineTime))
                    {
                        bocs.EagleClientOfflineDateTime = dateTimeOfflineTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else
                    {
                        // Fallback for values DateTime cannot parse directly: characters 4–6, 7–9,
                        // 23–27 and 10–18 are concatenated in that order and parsed again. The
                        // value needs at least 28 characters; a shorter one makes Substring throw,
                        // the catch swallows it and the raw text is kept. The raw text also
                        // remains if the rebuilt string still fails to parse.
                        try
                        {
                            StringBuilder sbFormattedOffline = new StringBuilder();
                            sbFormattedOffline.Append(bocs.EagleClientOfflineDateTime.Substring(4, 3));
                            sbFormattedOffline.Append(bocs.EagleClientOfflineDateTime.Substring(7, 3));
                            sbFormattedOffline.Append(bocs.EagleClientOfflineDateTime.Substring(23, 5));
                            sbFormattedOffline.Append(bocs.EagleClientOfflineDateTime.Substring(10, 9));

                            if (DateTime.TryParse(sbFormattedOffline.ToString(), out dateTimeOfflineTime))
                            {
                                bocs.EagleClientOfflineDateTime = dateTimeOfflineTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }
                        catch
                        {
                            //  some old POSLevel files didn't have the correct string format.
                        }
                    }
                }
                bocs.ZetupPco = config.Get3appsValue("Setup", "ZetupPCO", string.Empty);
                bocs.ZetupDateTime = config.Get3appsValue("Setup", "ZetupDate", string.Empty);
                if (!string.IsNullOrEmpty(bocs.ZetupDateTime))
                {
                    DateTime parsedDate;
                    if (DateTime.TryParse(bocs.ZetupDateTime, out parsedDate))
                    {
                        bocs.ZetupDateTime = parsedDate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                //  Secure Access
                bocs.SecureAccessVersion = string.Empty;
                bocs.SecureAccessDateTime = string.Empty;

                try
                {
                    string keyName;
                    // The Wow6432Node branch of HKLM is chosen only when the architecture string
                    // equals "64-bit" exactly.
                    if (OperatingSystemHelper.OperatingSystemArchitecture == "64-bit")
                    {
                        keyName = @"SOFTWARE\Wow6432Node\Pelsalor\SecureAccess";
                    }
                    else
                    {
                        keyName = @"SOFTWARE\Pelsalor\SecureAccess";
                    }

                    Microsoft.Win32.RegistryKey appKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
                    if (appKey != null)
                    {
                        // Version and time are filled only when the key, its ProgramFilePath
                        // folder and the executable all exist and the file has a non-empty
                        // FileVersion; otherwise both stay empty from the reset above. The time is
                        // the file's last-write time.
                        string path = appKey.GetValue("ProgramFilePath", string.Empty).ToString();
                        appKey.Close();
                        if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                        {
                            string saFile = Path.Combine(path, "Pelsalor.SecureAccess.exe");
                            if (File.Exists(saFile))
                            {
                                System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(saFile);
                                if (!string.IsNullOrEmpty(fileInfo.FileVersion))
                                {
                                    bocs.SecureAccessVersion = fileInfo.FileVersion;
                                    bocs.SecureAccessDateTime = File.GetLastWriteTime(saFile).ToString("yyyy-MM-dd HH:mm:ss");
                                }
                            }
                        }
                    }
                }
                catch
                {
                    //  secure access registry value not found
                }

                //  LaserCat
                bocs.CatVersion = string.Empty;
                try
                {
                    string catDir = config.Get3appsValue("Directories", "LaserCat", "");
                    // An empty LaserCat directory setting skips the lookup and leaves CatVersion
                    // empty.
                    if (!string.IsNullOrEmpty(catDir))
                    {

                        bocs.CatVersion = LaserCatHelper.GetCatVersion(catDir);
                    }
                }
                catch
                {
                }

                //  LaserCat OCX
                bocs.LaserCatOcxVersion = string.Empty;
                bocs.LaserCatOcxDateTime = string.Empty;
                try
                {

                    // If the version call succeeds but the date call throws, the version is kept
                    // and the date stays empty; the WebCat pair below behaves the same way.
                    bocs.LaserCatOcxVersion = LaserCatHelper.GetLaserCatOCXVersion();
                    bocs.LaserCatOcxDateTime = LaserCatHelper.GetLaserCatOCXInstalledDateTime();
                }
                catch
                {
                    // ocx not installed
                }

                //  WebCat
                bocs.WebCatVersion = string.Empty;
                bocs.WebCatInstallDateTime = string.Empty;
                try
                {
                    bocs.WebCatVersion = LaserCatHelper.GetWebCatVersion();
                    bocs.WebCatInstallDateTime = LaserCatHelper.GetWebCatDate();
                }
                catch
                {
                    // webcat not installed
                }

            }
            catch
            {
                //  No PCO
            }
        }

        /// <summary>
        /// Reads thin-client overrides plus one Mode setting; the terminal-server flag itself is
        /// set in GetSystemInfo.
        /// </summary>
        private void GetThinClientInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.DirectoryFor3ThinIni = ieConfig.Get3appsValue("ThinClient", "DirectoryFor3thin.ini", "");
            bocs.OverrideRemoteSession = ieConfig.Get3appsValue("ThinClient", "OverrideRemoteSession", "");
            bocs.OverrideUser = ieConfig.Get3appsValue("ThinClient", "OverrideUser", "");
            bocs.HelpFileInCloud = ieConfig.Get3appsValue("Mode", "HelpFileInCloud", "");
        }
        /// <summary>
        /// Server connection settings are copied as stored, without validation.
        /// </summary>
        private void GetTCPIPInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            bocs.EagleServerTCPIPAddress = ieConfig.Get3appsValue("TCPIP", "HostIP", "");
            bocs.EagleServerTCPIPPort = ieConfig.Get3appsValue("TCPIP", "Port", "");
            bocs.EagleServerTCPIPCompression = ieConfig.Get3appsValue("TCPIP", "Compress", "");
            bocs.EagleServerTCPIPEncryption = ieConfig.Get3appsValue("TCPIP", "Encrypt", "");
        }
        /// <summary>
        /// Encodes each scheduled task as HH:mm+delay@days and stores it in one of three fields
        /// chosen by exact task name.
        /// </summary>
        private void GetScheduleTaskInfo(boClientStatus bocs)
        {
            EagleConfiguration ieConfig = new EagleConfiguration();
            try
            {
                bocs.TakeoverSchedulerTasks = ieConfig.Get3appsValue("eConnect", "TakeoverScheduler", "");
                // Cleared before the loop so a task missing from the list shows as empty instead
                // of keeping the loaded schedule.
                bocs.ScheduleReboot = "";
                bocs.ScheduleOfflineIncremental = "";
                bocs.ScheduleOfflineFullRefresh = "";
                boTaskList tl = new boTaskList();
                // The task list is loaded for PathHelper.GetClientId(), not for the id passed to
                // Generate.
                tl.Load("client", PathHelper.GetClientId());

                foreach (boTaskListEntry entry in tl.GetAll())
                {
                    string scheduleString = ""; // ex. 12:45+60@Mo,Tu,Fr,Su
                    List<string> days = new List<string>();
                    boTaskListSchedule sched = entry.GetScheduleObject();
                    scheduleString = sched.StartTime.ToString("HH:mm");

                    // With a start of 06:30, random delay disabled and all seven days enabled, the
                    // string is "06:30+0@Daily". With only Saturday and Sunday enabled, it is
                    // "06:30+0@Sa,Su".
                    if (sched.RandomDelayEnabled)
                    {
                        scheduleString = scheduleString + "+" + sched.RandomDelayValue.ToString();
                    }
                    else
                    {
                        scheduleString += "+0";
                    }

                    if (sched.RunOnDayMonEnabled) days.Add("Mo");
                    if (sched.RunOnDayTueEnabled) days.Add("Tu");
                    if (sched.RunOnDayWedEnabled) days.Add("We");
                    if (sched.RunOnDayThuEnabled) days.Add("Th");
                    if (sched.RunOnDayFriEnabled) days.Add("Fr");
                    if (sched.RunOnDaySatEnabled) days.Add("Sa");
                    if (sched.RunOnDaySunEnabled) days.Add("Su");

                    // With no day enabled no @ part is added, giving just "06:30+0".
                    if (days.Count == 7)
                        scheduleString += "@Daily";
                    else if (days.Count > 0 && days.Count < 7)
                        scheduleString += "@" + string.Join(",", days);

                    // Names must match exactly, including case. Other tasks are ignored, and a
                    // later entry with the same name overwrites an earlier one.
                    if (entry.TaskName == "Reboot")
                    {
                        bocs.ScheduleReboot = scheduleString;
                    }
                    else if (entry.TaskName == "Offline Incremental")
                    {
                        bocs.ScheduleOfflineIncremental = scheduleString;
                    }
                    else if (entry.TaskName == "Offline Full Refresh")
                    {
                        bocs.ScheduleOfflineFullRefresh = scheduleString;
                    }

                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; schedule fields set before the failure keep their
                // values and the rest stay as they were.
                EagleLog.Write(ex);
            }
        }

        /// <summary>
        /// Formats the last reboot moment as yyyy-MM-dd HH:mm:ss. DateTime.MinValue and
        /// DateTime.MaxValue both give "Unknown".
        /// </summary>
        private string TimeSinceLastBoot()
        {
            DateTime lastReboot = OperatingSystemHelper.LastRebootDateTime;

            if (lastReboot == DateTime.MinValue || lastReboot == DateTime.MaxValue)
            {
                return "Unknown";
            }


            return lastReboot.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
