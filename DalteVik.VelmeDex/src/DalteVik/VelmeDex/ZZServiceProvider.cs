/*
 * Builds pipe-separated name=value requests for a remote queue service, sends them through
 * ConnectionHelper.Transmit and turns the JSON part of each reply into a typed response object.
 * Every public request method follows the same path: it takes the system id from
 * PathHelper.GetClientId, appends its own fields, and calls TransmitToQueueAndProcessResponse.
 * That helper logs the request and reply, parses the reply through ProcessRawResponse, and records
 * attempt and success timestamps in configuration. Static timestamps throttle the status upload
 * (InfoPUT) and queue polling. A per-folder cache holds back repeated directory listings for the
 * "newsoft" and "cursoft" software folders. Delete and move actions that come back for those
 * listings are applied only to paths that stay inside the expected folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using DalteVik.Catapult;
using DalteVik.Helper;
using DalteVik.BusinessObject;
using Newtonsoft.Json;
using System.Collections;
using System.Text.RegularExpressions;

namespace DalteVik.VelmeDex {
      /// <summary>
      /// All members are static, so the throttle timestamps and the directory cache below persist
      /// for the life of the process and are shared by every caller of these methods.
      /// </summary>
      public class ZZServiceProvider {

        /// <summary>
        /// Time of the last InfoPUT that came back without an error flag. Starting at MinValue puts
        /// the first call past any timeout, so the first status upload is always sent.
        /// </summary>
        private static DateTime lastInfoPut = DateTime.MinValue;
        private static Dictionary<string, string> lastSentSoftList = new Dictionary<string, string>();
        /// <summary>
        /// Last directory listing reported per software folder name ("newsoft" or "cursoft"), used
        /// by SendSoft to avoid sending the same listing again within the check interval.
        /// </summary>
        private static DirectoryCache lastSentCache = new DirectoryCache();
        /// <summary>
        /// The dictionary itself maps a folder key to the last listing string seen. The inner
        /// dictionary maps the same key to the last time HasChanged answered true, which starts a
        /// new quiet window.
        /// </summary>
        private class DirectoryCache : Dictionary<string, string> {
            private Dictionary<string, DateTime> lastChangedTime = new Dictionary<string, DateTime>();

            public DirectoryCache() : base() {

            }

            /// <summary>
            /// Returns true when the listing should be sent: either CheckInSeconds have passed
            /// since the last true answer, or the listing differs from the stored one. A false
            /// answer leaves both dictionaries untouched.
            /// </summary>
            public bool HasChanged(string whichSoft, string line, int CheckInSeconds) {

                // An unseen key gets MinValue, so its first call always takes the timeout branch
                // below.
                if (!lastChangedTime.ContainsKey(whichSoft)) {
                    lastChangedTime.Add(whichSoft, DateTime.MinValue);
                }
                //always send if CheckInSeconds has expired
                if ((DateTime.Now - lastChangedTime[whichSoft]).TotalSeconds > CheckInSeconds) {
                    // This branch returns before the line is stored. Example with CheckInSeconds =
                    // 300: the call at t=0 returns true here; a call at t=60 with the same line
                    // finds no stored entry, adds it and returns true; a call at t=120 with that
                    // line returns false.
                    lastChangedTime[whichSoft] = DateTime.Now;
                    return true;
                }

                //Check to see if the lines are the same
                bool answer = false;
                // Only a different string counts as a change, and the new string replaces the old
                // one so the next comparison uses it.
                if (this.ContainsKey(whichSoft)) {
                    if (this[whichSoft] != line) {
                        this[whichSoft] = line;
                        answer = true;
                    }
                }
                else {
                    // The first line seen for this key counts as a change.
                    this.Add(whichSoft, line);
                    answer = true;
                }

                //update the last send time if we are reporting back a change
                 if(answer) {
                   // A reported change restarts the CheckInSeconds window, so the forced resend
                   // happens only after a full quiet interval.
                   lastChangedTime[whichSoft] = DateTime.Now;
                 }

                return answer;
            }

        }

        /// <summary>
        /// Time of the last QueueGET that returned a non-null response; starts at MinValue so the
        /// first poll is never throttled.
        /// </summary>
        private static DateTime lastQueueGet = DateTime.MinValue;

        /// <summary>
        /// Derives the client state from TaskWorker: no local item in progress means Waiting when
        /// scheduled entries exist, otherwise Polling; any item in progress means Working. Startup
        /// and Shutdown are never returned here.
        /// </summary>
        private static Activity GetCurrentActivity() {
            // The Startup value is only an initial value; every branch below overwrites it.
            Activity activity = Activity.Startup;

            // TaskWorker reports "-1" as the in-progress item when nothing is being processed.
            if (TaskWorker.GetLocalItemInProgress() == "-1") {
                if (TaskWorker.GetNumberOfScheduledEntries() > 0) {
                    activity = Activity.Waiting;
                }
                else {
                    activity = Activity.Polling;
                }
            }
            else {
                activity = Activity.Working;
            }

            return activity;
        }

        /// <summary>
        /// Works out the current activity, records it through CurrentActionHelper with details of
        /// the next scheduled entry when waiting, then runs the status upload with that activity.
        /// </summary>
        public static SendStatusResponse SendStatus(IZZService zzs, IZZLog zzLog, bool bFirstRun, int secondsMaxInfoPut, string ignoreInfoPut) {
            Activity activity = GetCurrentActivity();

            int queue_sequence = -1;
            int product_id = -1;
            string product_version = "";
            string queue_action = "";
            string numberScheduled = "";

            if (activity == Activity.Waiting) {
                // The count is read again here, separately from the read in GetCurrentActivity,
                // and the entry is taken only if it is still above zero.
                int numberScheduledInt = TaskWorker.GetNumberOfScheduledEntries();
                if (numberScheduledInt > 0) {
                    //we are waiting for the next install, see what is next
                    QueueGetResponse.Queue_Entry queueEntry = TaskWorker.GetFirstScheduledEntry();

                    // When not waiting, the defaults of -1 and empty strings are what gets written
                    // as the current action.
                    queue_sequence = queueEntry.queue_sequence;
                    product_id = queueEntry.product_id;
                    product_version = queueEntry.product_version;
                    numberScheduled = numberScheduledInt.ToString();
                    queue_action = queueEntry.queue_action;
                }
            }

            //write the current action
            CurrentActionHelper.WriteCurrentAction(ActivityToString(activity), queue_sequence, product_id, product_version, numberScheduled,queue_action);

            // The overload that takes an explicit activity does the throttling, change detection
            // and upload.
            return SendStatus(zzs, zzLog, bFirstRun, secondsMaxInfoPut, ignoreInfoPut, activity);
        }



        /// <summary>
        /// Maps each known Activity value to the lower-case word sent in the activity field; any
        /// value not listed yields an empty string.
        /// </summary>
        private static string ActivityToString(Activity activity) {
            string actString = "";
            switch (activity) {
                case Activity.Polling: actString = "polling"; break;
                case Activity.Shutdown: actString = "shutdown"; break;
                case Activity.Startup: actString = "startup"; break;
                case Activity.Waiting: actString = "waiting"; break;
                case Activity.Working: actString = "working"; break;
            }
            return actString;
        }

        /// <summary>
        /// Reports that the queue entry with the given sequence is rebooting. Any exception is
        /// logged to both logs and null is returned.
        /// </summary>
        public static QueueRebootingPostResponse QueueRebootingPost(IZZService zzs, IZZLog zzLog, int queue_sequence) {
            QueueRebootingPostResponse queueRebootingPostResponse = null;
            try {
                // The first seven characters of the client id are dropped to form system_id; an id
                // shorter than seven characters makes Substring throw, which the catch turns into
                // a null result.
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                // This request begins with "request=" rather than "|request=", so the pattern in
                // TransmitToQueueAndProcessResponse does not match it and the log name comes from
                // the response type instead.
                request.Append("request=QueueRebootingPOST|");
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|queue_sequence=");
                request.Append(queue_sequence.ToString());

                queueRebootingPostResponse = TransmitToQueueAndProcessResponse<QueueRebootingPostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to get settings (SettingsGET) " + ex.ToString());
            }
            finally {

            }
            return queueRebootingPostResponse;
        }



        /// <summary>
        /// Asks the service for settings; the reply is returned unprocessed to the caller, or null
        /// on any failure.
        /// </summary>
        public static SettingsGetResponse SettingsGet(IZZService zzs, IZZLog zzLog) {
            SettingsGetResponse settingsGetResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=SettingsGET");

                settingsGetResponse = TransmitToQueueAndProcessResponse<SettingsGetResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to get settings (SettingsGET) " + ex.ToString());
            }
            finally {

            }
            return settingsGetResponse;
        }

        /// <summary>
        /// Sends the dhcp_guid and the new system id for this station. Exceptions go only to
        /// EagleLog, not to zzLog, and null is returned.
        /// </summary>
        public static BaseResponse StationResetIdPost(IZZService zzs, IZZLog zzLog, string dhcp_guid, string new_system_id ) {
            BaseResponse settingsGetResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=StationResetIdPOST");
                request.Append("|dhcp_guid=");
                request.Append(dhcp_guid);
                request.Append("|new_system_id=");
                request.Append(new_system_id);

                settingsGetResponse = TransmitToQueueAndProcessResponse<BaseResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
            }
            return settingsGetResponse;
        }


        /// <summary>
        /// Sends a ProgramErrorGET request and returns the plain BaseResponse; failures are written
        /// only to EagleLog.
        /// </summary>
        public static BaseResponse ProgramErrorGet(IZZService zzs, IZZLog zzLog) {
            BaseResponse response = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=ProgramErrorGET");

                response = TransmitToQueueAndProcessResponse<BaseResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
            }
            return response;
        }

        /// <summary>
        /// Turns the status parameters into "econNNNN=value|" pairs in ascending key order and
        /// drops the final pipe. Example: {1:"x", 5:"a", 7:"", 12:"b"} gives
        /// "econ0005=a|econ0012=b".
        /// </summary>
        private static string GenerateNameValuePair(SortedDictionary<int, string> dict) {

            StringBuilder sb = new StringBuilder();

            foreach (int key in dict.Keys) {
                // Key 1 holds the system id, which the header already carries.
                if (key == 1) {
                    //we skip system_id, it is appended to the str externally
                    continue;
                }
                string paramName = MakeParamName(key);
                string value = dict[key];
                // Null or empty values are left out entirely, so the server receives no name for
                // them.
                if (String.IsNullOrEmpty(value)) {
                    continue;
                }
                sb.Append(paramName);
                sb.Append("=");
                sb.Append(value);
                sb.Append("|");
            }
            // Removes the trailing pipe added after the last pair; the caller appends its own
            // separator after this string.
            return sb.ToString().Substring(0, sb.Length - 1);
        }

        /// <summary>
        /// Gives the wire name of a status parameter. Key 1 maps to "system_id"; any other key
        /// becomes "econ" plus the key padded to at least four digits, so 133 becomes "econ0133"
        /// and 12345 becomes "econ12345".
        /// </summary>
        private static string MakeParamName(int key) {
            string paramName = "";
            if (key == 1) {
                paramName = "system_id";
            }
            else {
                // The "0000" format pads with leading zeros but never truncates longer numbers.
                string num = key.ToString("0000");
                paramName = "econ" + num;
            }
            return paramName;
        }

        /// <summary>
        /// Uploads the client status (InfoPUT) only when secondsMaxInfoPut have passed since the
        /// last successful upload, or when a non-ignored value differs from the copy saved at the
        /// last send. Otherwise it returns null without contacting the server. On a reply without
        /// the error flag it applies the returned settings and updates lastInfoPut.
        /// </summary>
        public static SendStatusResponse SendStatus(IZZService zzs, IZZLog zzLog, bool bFirstRun, int secondsMaxInfoPut, string ignoreInfoPut, Activity activity) {
            const string requestAPI = "InfoPUT";
            SendStatusResponse sendStatusResponse = null;
            try {
                // Holds the serialized boClientStatus from the last upload and is the baseline for
                // change detection between timed sends.
                string tmpFile = Path.Combine(PathHelper.GetProductDataPath(), "InfoPutLastItems.txt");

                    //check if we are past the timeout
                bool sendInfoPut = false;
                // Example with secondsMaxInfoPut = 600: 599 seconds after the last success the
                // upload depends on the change check; at 600 or more it is sent unconditionally.
                if ((DateTime.Now - lastInfoPut).TotalSeconds < secondsMaxInfoPut) sendInfoPut = false;
                else sendInfoPut = true;

                boClientStatus boClientStatus = new boClientStatus();
                string clientId = PathHelper.GetClientId();
                // The status is loaded from the "client" store and the current client id is then
                // set on the object, so the id sent always matches PathHelper.
                boClientStatus.Load("client", clientId);
                boClientStatus.ClientId = clientId;

                // Keys of this sorted dictionary become the econNNNN names in the body, and key 1
                // is treated as the system id.
                SortedDictionary<int, string> dict = boClientStatus.GetParameters();

                //don't send variables if windows update could kill us
                int updateState = 0;
                // A value that does not parse leaves updateState at 0, so the update counters
                // below are removed in that case as well.
                Int32.TryParse(boClientStatus.WindowsUpdateState, out updateState);
                if (updateState == 0 || updateState == 999) {
                    dict.Remove(133);  //windows updates
                    dict.Remove(131);  //windows critical updates
                    dict.Remove(129);  //windows important updates
                    dict.Remove(130);  //windows optional updates
                    dict.Remove(132);  //windows driver updates
                }

                // Only reached inside the timeout window; any read or parse failure of the saved
                // file is logged and leaves sendInfoPut false, so nothing is sent until the window
                // expires.
                if (!sendInfoPut) {
                    try {
                        //Check the temp file to see if the data has changed
                        StreamReader sr = File.OpenText(tmpFile);
                        // the whole object: its values may hold line feeds
                        string line = sr.ReadToEnd();
                        sr.Close();
                        boClientStatus oldInfoPut = new boClientStatus();
                        // The saved text is turned back into an object so it can be compared
                        // parameter by parameter with the current status.
                        oldInfoPut.FromString(line);

                        SortedDictionary<int, string> oldDict = oldInfoPut.GetParameters();
                        // Only keys present in the saved copy are compared. A key that exists only
                        // in the current status does not by itself trigger an upload, while a
                        // saved key that is now missing does.
                        foreach (KeyValuePair<int, string> kvp in oldDict) {
                            if (dict.ContainsKey(kvp.Key) && dict[kvp.Key] == kvp.Value) {
                                continue;
                            }
                            else {
                                //check if we are ignoring the changed value
                                if (!String.IsNullOrWhiteSpace(ignoreInfoPut)) {
                                    // The ignore list is semicolon-separated parameter names such
                                    // as "econ0133;econ0005".
                                    string[] ignore = ignoreInfoPut.Split(';');
                                    string paramName = MakeParamName(kvp.Key);
                                    // Names are compared without regard to case, so "ECON0133" in
                                    // the list matches key 133.
                                    if (ignore != null && ignore.Any(c => c.ToUpper().Equals(paramName.ToUpper()))) {
                                        continue;
                                    }
                                }

                                // The first differing value that is not on the ignore list is
                                // enough to send; the remaining keys are not checked.
                                sendInfoPut = true;
                                break;
                            }
                        }

                    }
                    catch (Exception ex) {
                        //something wrong with the file               
                        EagleLog.Write(ex);
                    }
                    
                }

                // Null here means "nothing to send", not a failure, and no request is made.
                if (!sendInfoPut) return sendStatusResponse;

                StringBuilder request = new StringBuilder();
                ManifestHelper manifestHelper = new ManifestHelper();

                //Header
                request.Append("system_id=");
                string system_id = PathHelper.GetClientId().Substring(7);
                request.Append(system_id);
                request.Append("|request=InfoPUT");
                request.Append("|activity=");
                request.Append(ActivityToString(activity));
                request.Append("|");

                //See if we are processing a queue item
                string localQueue = TaskWorker.GetLocalQueueForStatus();
                // The local queue and queue_sequence fields are added only when TaskWorker returns
                // non-empty values; an idle client still sends queue_sequence=-1.
                if (!string.IsNullOrEmpty(localQueue)) {
                    request.Append("local_queue=");
                    request.Append(localQueue);
                    request.Append("|");
                }

                string queueSequence = TaskWorker.GetLocalItemInProgress();
                if (!string.IsNullOrEmpty(queueSequence)) {
                    request.Append("queue_sequence=");
                    request.Append(queueSequence);
                    request.Append("|");
                }                 

                //Body
                string dictString = GenerateNameValuePair(dict);

                //remember what we sent
                try {
                    // The baseline file is replaced before the request is transmitted, so later
                    // comparisons use this status whether or not the server accepts it. Write
                    // failures are ignored and leave the upload unaffected.
                    File.Delete(tmpFile);

                    StreamWriter sw = File.CreateText(tmpFile);
                    sw.WriteLine(boClientStatus.ToString());
                    sw.Close();
                }
                catch (Exception) { }

                // The body is followed by a pipe because the installed-product list from
                // ManifestHelper is appended directly after it as the footer.
                request.Append(dictString);
                request.Append("|");

                //Footer
                request.Append(manifestHelper.GenerateInstalledProductNameValueList());

                // Only a parsed reply without the error flag counts as success below; a null reply
                // or one with the error flag leaves lastInfoPut unchanged, so the next call is
                // again past the timeout.
                sendStatusResponse = TransmitToQueueAndProcessResponse<SendStatusResponse>(zzs, zzLog, request.ToString());
                if (sendStatusResponse != null && !sendStatusResponse.error) {
                    Dictionary<String, String> eConnectValues = new Dictionary<String, String>();
                    // Setting entries returned with the status reply are applied through
                    // TaskWorker, tagged with "InfoPUT" as their source.
                    TaskWorker.ProcessSettingEntries(sendStatusResponse.setting_entries, eConnectValues, requestAPI);
                    EagleConfiguration eConfig = new EagleConfiguration();

                    eConfig.Write3appsValue("eConnect", "LastEC2ConnectionSuccessDateTime", DateTime.Now.ToString());
                    // Restarts the secondsMaxInfoPut window from the moment of this successful
                    // reply.
                    lastInfoPut = DateTime.Now;
                }

            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to send status (" + requestAPI + ") " + ex.ToString());
            }
            finally {

            }
            return sendStatusResponse;
        }


        /// <summary>
        /// Converts a raw reply into T, returning default(T) for an empty reply, a reply starting
        /// with "Error" or "Connection Error", a reply with no '{', or JSON that fails to
        /// deserialize. Each of those cases is logged as a warning.
        /// </summary>
        private static T ProcessRawResponse<T>(string response) {
                T rspObject = default(T);
                try {
                    if (!String.IsNullOrEmpty(response)) {
                        // Both prefixes are checked because "Connection Error" does not itself
                        // start with "Error". The log line includes the configured host and port.
                        if (response.StartsWith("Error") | response.StartsWith("Connection Error")) {
                            EagleLog.Write("Eagle returned an error: (ServerIp = " +
                                           (new EagleConfiguration()).GetEagleHost() + " Port = " +
                                           (new EagleConfiguration()).GetEaglePort() + " " +
                                           response, EagleLog.LogEntryType.Warning);
                        }
                        else {
                            try {
                                // Anything before the first brace is discarded. Example: "OK
                                // {\"error\":false}" is parsed from the brace onward.
                                int bIdx = response.IndexOf('{');
                                if (bIdx > -1) {
                                    string json = response.Substring(bIdx, response.Length - bIdx);
                                    rspObject = JsonConvert.DeserializeObject<T>(json);
                                }
                                else {
                                    // Thrown so the inner catch logs the whole reply as an unknown
                                    // response.
                                    throw new Exception("Bad JSON");
                                }
                            }
                            catch (Exception) {
                                EagleLog.Write("Eagle returned an unknown response: " + response, EagleLog.LogEntryType.Warning);
                            }

                        }
                    }
                    else {
                        EagleLog.Write("Invalid response, Eagle returned nothing", EagleLog.LogEntryType.Warning);
                    }
                }
                catch (Exception ex) {
                    // Failures while logging or building the messages end up here; they go only to
                    // debug output and the default value is returned.
                    System.Diagnostics.Debug.WriteLine("Error processing json response in ZZServiceProvider: (" + ex.Message + ") " + ex.StackTrace);
                }

                return rspObject;
            }


        /// <summary>
        /// Checks that path resolves to a location strictly below baseDirectory after "." and ".."
        /// are resolved. Any exception from Path.GetFullPath, such as invalid characters, gives
        /// false.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path) {
            try {
                // The trailing separator stops a sibling such as "...\cursoft2\x" matching base
                // "...\cursoft". It also means the base folder itself is not counted as inside, so
                // an empty file name is rejected.
                string fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                // Case-insensitive comparison, so "C:\Soft\NewSoft\a" counts as inside
                // "c:\soft\newsoft".
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Lists the top-level files and subfolders of "&lt;Triad&gt;\software\&lt;whichsoft&gt;"
        /// and sends the listing through DirectoryListPUT when DirectoryCache reports a change. For
        /// "newsoft" and "cursoft" it then carries out the delete or move-to-cursoft actions the
        /// server returns, unless a queue item is being worked on. Nothing happens when the Triad
        /// directory is not configured or either folder is missing.
        /// </summary>
        private static void SendSoft(IZZService zzs, IZZLog zzLog, string whichsoft, int CheckInSeconds) {
            //get directory listing
            string clientIdHelper = PathHelper.GetClientId();
            
            EagleConfiguration eConfig = new EagleConfiguration();
            // The root folder comes from the "Triad" value in the "Directories" configuration
            // section; an empty value stops the method here.
            string triadDirectory = eConfig.Get3appsValue("Directories", "Triad", "");
            if (!string.IsNullOrEmpty(triadDirectory)) {
                string softDirectory = Path.Combine(triadDirectory, "software");
                
                if (Directory.Exists(softDirectory)) {
                    string srcDirectory = Path.Combine(softDirectory, whichsoft);
                    if (Directory.Exists(srcDirectory)) {
                        StringBuilder sb = new StringBuilder();
                        // Files and subfolders share one counter, files first. Example: a.txt of
                        // 10 bytes plus folder "sub" gives
                        // "|file1=a.txt,10|file2=sub,subdirectory".
                        int fileCount = 1;
                        // Only the top level is listed; contents of subfolders are not included.
                        foreach (var file in Directory.EnumerateFiles(srcDirectory)) {
                            FileInfo finfo = new FileInfo(file);
                            sb.Append("|file");
                            sb.Append(fileCount.ToString());
                            sb.Append("=");
                            sb.Append(finfo.Name);
                            sb.Append(",");
                            sb.Append(finfo.Length.ToString());
                            fileCount++;
                        }
                        foreach (var dir in Directory.EnumerateDirectories(srcDirectory)) {
                            DirectoryInfo dinfo = new DirectoryInfo(dir);
                            sb.Append("|file");
                            sb.Append(fileCount.ToString());
                            sb.Append("=");
                            sb.Append(dinfo.Name);
                            sb.Append(",subdirectory");
                            fileCount++;
                        }

                        //check last list against last sent
                        if (lastSentCache.HasChanged(whichsoft, sb.ToString(), CheckInSeconds)) {
                            // The client id passed as systemId is not placed in the request;
                            // DirectoryListPut reads system_id from PathHelper itself.
                            DirectoryListPutResponse directoryListPut = DirectoryListPut(zzs, zzLog, clientIdHelper, srcDirectory, sb.ToString());
                            if ((whichsoft == "newsoft") || (whichsoft == "cursoft")) {
                                if ((directoryListPut != null) && (directoryListPut.file_entries != null)
                                    && (directoryListPut.file_entries.Length > 0)) {

                                    // Actions are applied only when no queue item is in progress,
                                    // so files an install may be using are left alone. In that
                                    // case the actions are dropped, not deferred.
                                    if (ZZServiceProvider.GetCurrentActivity() == Activity.Working) {
                                        zzLog.ErrorLog("Cannot process DirectoryListPUT response file entries, activity in progress");
                                    }
                                    else {
                                    foreach (DirectoryListPutResponse.File_Entry directoryListEntry in directoryListPut.file_entries) {
                                        // Null entries and entries with no file_action are
                                        // skipped; any other unknown action is logged and skipped.
                                        if (directoryListEntry == null) {
                                            continue;
                                        }
                                        if (!String.IsNullOrEmpty(directoryListEntry.file_action)) {
                                            switch (directoryListEntry.file_action) {
                                                case "delete":
                                                    // The server-supplied name is combined with the
                                                    // source folder and must resolve inside it. A name
                                                    // such as "..\x" fails the check and is logged
                                                    // instead of deleted.
                                                    string filepath = Path.Combine(srcDirectory, directoryListEntry.file_name);
                                                    if (!IsInsideDirectory(srcDirectory, filepath)) {
                                                        zzLog.ErrorLog("DirectoryListPutResponse delete skipped for " + filepath + ", path is outside " + srcDirectory);
                                                        break;
                                                    }
                                                    // A name can match a file or a folder, so both are
                                                    // checked; a folder is deleted together with its
                                                    // contents. Each failure is logged and does not stop
                                                    // the remaining entries.
                                                    if (File.Exists(filepath)) {
                                                        try {
                                                            File.Delete(filepath);
                                                            zzLog.AuditLog(filepath + " deleted");
                                                        }
                                                        catch (Exception ex) {
                                                            zzLog.ErrorLog("DirectoryListPutResponse delete failed for " + filepath + " reason = " + ex.Message);
                                                        }
                                                    }
                                                    if (Directory.Exists(filepath)) {
                                                        try {
                                                            Directory.Delete(filepath, true);
                                                            zzLog.AuditLog(filepath + " deleted");
                                                        }
                                                        catch (Exception ex) {
                                                            zzLog.ErrorLog("DirectoryListPutResponse delete failed for " + filepath + " reason = " + ex.Message);
                                                        }
                                                    }
                                                    break;
                                                // Moves the named file or folder from the source
                                                // folder into "<Triad>\software\cursoft", keeping
                                                // its name.
                                                case "move-to-cursoft":
                                                    string file2Path = Path.Combine(srcDirectory, directoryListEntry.file_name);
                                                    string cursoftDirectory = Path.Combine(softDirectory, "cursoft");
                                                    // Both the source path and the destination path are
                                                    // checked against their folders, so a name that
                                                    // leaves either folder is logged and skipped.
                                                    if (!IsInsideDirectory(srcDirectory, file2Path)
                                                        || !IsInsideDirectory(cursoftDirectory, Path.Combine(cursoftDirectory, directoryListEntry.file_name))) {
                                                        zzLog.ErrorLog("DirectoryListPutResponse move-to-cursoft skipped for " + file2Path + ", path is outside the software folders");
                                                        break;
                                                    }
                                                    // File.Move and Directory.Move throw if the
                                                    // destination already exists; the exception is
                                                    // caught and logged for this entry only.
                                                    if (File.Exists(file2Path)) {
                                                        string file2MoveToPath = Path.Combine(softDirectory, "cursoft", directoryListEntry.file_name);
                                                        try {
                                                            File.Move(file2Path, file2MoveToPath);
                                                            zzLog.AuditLog(file2Path + " moved to " + file2MoveToPath);
                                                        }
                                                        catch (Exception ex) {
                                                            zzLog.ErrorLog("DirectoryListPutResponse move-to-cursoft from " + file2Path + " to " + file2MoveToPath + " failed for " + file2Path + " reason = " + ex.Message);
                                                        }
                                                    }
                                                    if (Directory.Exists(file2Path)) {
                                                        string directory2MoveToPath = Path.Combine(softDirectory, "cursoft", directoryListEntry.file_name);
                                                        try {
                                                            Directory.Move(file2Path, directory2MoveToPath);
                                                            zzLog.AuditLog(file2Path + " moved to " + directory2MoveToPath);
                                                        }
                                                        catch (Exception ex) {
                                                            zzLog.ErrorLog("DirectoryListPutResponse move-to-cursoft from " + file2Path + " to " + directory2MoveToPath + " failed for " + file2Path + " reason = " + ex.Message);
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    zzLog.ErrorLog("DirectoryListPutResponse file_action type : " + directoryListEntry.file_action + " unknown, skipping");
                                                    break;
                                            }
                                        }
                                    } //foreach
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports the "newsoft" folder, using CheckInSeconds as the forced-resend interval of the
        /// directory cache.
        /// </summary>
        public static void SendNewSoft(IZZService zzs, IZZLog zzLog, int CheckInSeconds) {
            SendSoft(zzs, zzLog, "newsoft", CheckInSeconds);
        }
        /// <summary>
        /// Reports the "cursoft" folder, using CheckInSeconds as the forced-resend interval of the
        /// directory cache.
        /// </summary>
        public static void SendCurSoft(IZZService zzs, IZZLog zzLog, int CheckInSeconds) {
            SendSoft(zzs, zzLog, "cursoft", CheckInSeconds);
        }

        /// <summary>
        /// Requests the product set for this system. A null reply or one with the error flag set is
        /// logged as a warning and still returned to the caller.
        /// </summary>
        public static ProductSetGetResponse ProductSetGet(IZZService zzs, IZZLog zzLog) {
            ProductSetGetResponse queueGetResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append("ProductSetGET");

                queueGetResponse = TransmitToQueueAndProcessResponse<ProductSetGetResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to get ProductSetGET " + ex.ToString());
            }
            finally {

            }
            // The empty branch means only failures are logged here; success needs no action in
            // this method.
            if ((queueGetResponse != null) && !queueGetResponse.error) {
            }
            else {
                EagleLog.Write("QueueGet Failed", EagleLog.LogEntryType.Warning);
            }

            return queueGetResponse;
        }



        /// <summary>
        /// Throttled queue poll: it asks the server at most once per CheckInSecondsQueue seconds
        /// and never while the current action is "Installing" or "Downloading". It returns null
        /// whenever the poll is skipped.
        /// </summary>
        public static QueueGetResponse QueueGet(IZZService zzs, IZZLog zzLog, bool reload, int CheckInSecondsQueue) {
            QueueGetResponse queueGetResponse = null;

            bool ifTime = false;
            // Example with CheckInSecondsQueue = 60: 59.9 seconds after the last non-null reply
            // the poll is skipped; at 60 seconds it proceeds.
            if ((DateTime.Now - lastQueueGet).TotalSeconds < CheckInSecondsQueue) ifTime = false;
            else ifTime = true;

            string currentActionName;
            string currentActionTargetVersion;
            string currentActionDownloadedBytes;
            string currentActionDownloadedKBytesSec;
            string currentActionPackageBytes;
            string currentActionPackagePath;
            string currentActionProductId;
            CurrentActionHelper.getCurrentActionValues(out currentActionName,
    out currentActionTargetVersion, out currentActionDownloadedBytes, out currentActionDownloadedKBytesSec, out currentActionPackageBytes, out currentActionPackagePath, out currentActionProductId);

            // The current action written through CurrentActionHelper overrides the timer, so no
            // queue request goes out during an install or download however long it takes.
            switch (currentActionName) {

                case "Installing":
                case "Downloading":
                    ifTime = false; 
                    break;
            }
                
            if (ifTime) {
                queueGetResponse = QueueGet(zzs, zzLog, reload);
                // Any non-null reply, even one with the error flag set, restarts the poll
                // interval; a null reply lets the next call try again immediately.
                if (queueGetResponse != null) lastQueueGet = DateTime.Now;
            }

            return queueGetResponse;
        }

        /// <summary>
        /// Sends the queue request with the current activity and returns the parsed queue. A null
        /// reply or one with the error flag set is logged as a warning.
        /// </summary>
        private static QueueGetResponse QueueGet(IZZService zzs, IZZLog zzLog, bool reload) {
            const string requestAPI = "QueueGET";
            QueueGetResponse queueGetResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                // With reload set, QueueReloadGET is sent instead of QueueGET; the response type
                // is the same for both.
                request.Append(reload ? "QueueReloadGET" : requestAPI);
                request.Append("|activity=");
                request.Append(ActivityToString(GetCurrentActivity()));

                queueGetResponse = TransmitToQueueAndProcessResponse<QueueGetResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to get Queue " + ex.ToString());
            }
            finally {

            }
            if ((queueGetResponse != null) && !queueGetResponse.error) {
            }
            else {
                EagleLog.Write("QueueGet Failed", EagleLog.LogEntryType.Warning);
            }

            return queueGetResponse;
        }

        /// <summary>
        /// Posts a client patch number for a queue entry along with the protocols string. The reply
        /// is returned even when its error flag is set, and exceptions result in null.
        /// </summary>
        public static ClientPatchPostResponse ClientPatchPost(IZZService zzs, IZZLog zzLog, int queue_sequence, int patch_number, string protocols) {
            const string requestAPI = "ClientPatchPOST";
            ClientPatchPostResponse clientPatchPostResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|queue_sequence=");
                request.Append(queue_sequence.ToString());
                request.Append("|request=");
                request.Append(requestAPI);
                request.Append("|patch_number=");
                request.Append(patch_number.ToString());
                request.Append("|protocols=");
                request.Append(protocols);

                clientPatchPostResponse = TransmitToQueueAndProcessResponse<ClientPatchPostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to ClientPatchPOST " + ex.ToString());
            }
            finally {
            }
            if ((clientPatchPostResponse != null) && !clientPatchPostResponse.error) {
            }
            else {
                EagleLog.Write("ClientPatchPOST Failed", EagleLog.LogEntryType.Warning);
            }
            return clientPatchPostResponse;
        }

        /// <summary>
        /// Sends a StationAcquirePOST for the given queue action and protocols and returns the
        /// parsed reply, or null after an exception, which is written only to EagleLog.
        /// </summary>
        public static ECDStationAcquirePostResponse ECDStationAcquirePost(IZZService zzs, IZZLog zzLog, string queue_action, string protocols, int product_id) {
            ECDStationAcquirePostResponse ecEcdFileAcquirePostResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=StationAcquirePOST");
                request.Append("|queue_action=");
                request.Append(queue_action);
                // A product_id of zero or less is left out of the request entirely.
                if(product_id > 0) {
                   request.Append("|product_id=");
                   request.Append(product_id);
                }
                request.Append("|protocols=");
                request.Append(protocols);

                ecEcdFileAcquirePostResponse = TransmitToQueueAndProcessResponse<ECDStationAcquirePostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
            }
            if ((ecEcdFileAcquirePostResponse != null) && !ecEcdFileAcquirePostResponse.error) {
            }
            else {
                EagleLog.Write("StationAcquirePOST Failed", EagleLog.LogEntryType.Warning);
            }
            return ecEcdFileAcquirePostResponse;
        }


        /// <summary>
        /// Sends StationInstallPOST with the queue action and product id, logging to EagleLog when
        /// the reply is null or carries the error flag.
        /// </summary>
        public static StationInstallPostResponse StationInstallPost(IZZService zzs, IZZLog zzLog, string queue_action, int product_id) {
            const string requestAPI = "StationInstallPOST";
            StationInstallPostResponse stationInstallPostResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(requestAPI);
                request.Append("|queue_action=");
                request.Append(queue_action);
                request.Append("|product_id=");
                request.Append(product_id.ToString());

                stationInstallPostResponse = TransmitToQueueAndProcessResponse<StationInstallPostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
            }
            finally {
            }
            if ((stationInstallPostResponse != null) && !stationInstallPostResponse.error) {
            }
            else {
                EagleLog.Write("StationInstallPOST Failed", EagleLog.LogEntryType.Warning);
            }
            return stationInstallPostResponse;
        }


        /// <summary>
        /// Asks to acquire the file for a product version of a queue entry; the wire name is
        /// "FileAcquirePOST" whatever the method name.
        /// </summary>
        public static FileAquirePostResponse FileAquirePost(IZZService zzs, IZZLog zzLog, int queue_sequence, int product_id, string product_version, string protocols) {
            const string requestAPI = "FileAcquirePOST";
            FileAquirePostResponse fileAquirePostResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(requestAPI);
                request.Append("|queue_sequence=");
                request.Append(queue_sequence.ToString());
                request.Append("|product_id=");
                request.Append(product_id.ToString());
                request.Append("|product_version=");
                request.Append(product_version);
                request.Append("|protocols=");
                request.Append(protocols);

                fileAquirePostResponse = TransmitToQueueAndProcessResponse<FileAquirePostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to FileAquirePost " + ex.ToString());
            }
            finally {
            }
            if ((fileAquirePostResponse != null) && !fileAquirePostResponse.error) {
            }
            else {
                EagleLog.Write("FileAcquirePOST Failed", EagleLog.LogEntryType.Warning);
            }
            return fileAquirePostResponse;
        }



        /// <summary>
        /// Reports the file install for a product version of a queue entry and returns the parsed
        /// reply or null.
        /// </summary>
        public static FileInstallPostResponse FileInstallPost(IZZService zzs, IZZLog zzLog, int queue_sequence, int product_id, string product_version) {
            const string requestAPI = "FileInstallPOST";
            FileInstallPostResponse fileInstallPostResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(requestAPI);
                request.Append("|queue_sequence=");
                request.Append(queue_sequence.ToString());
                request.Append("|product_id=");
                request.Append(product_id.ToString());
                request.Append("|product_version=");
                request.Append(product_version);

                fileInstallPostResponse = TransmitToQueueAndProcessResponse<FileInstallPostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to FileInstallPOST " + ex.ToString());
            }
            finally {
            }
            if ((fileInstallPostResponse != null) && !fileInstallPostResponse.error) {
            }
            else {
                EagleLog.Write("FileInstallPOST Failed", EagleLog.LogEntryType.Warning);
            }
            return fileInstallPostResponse;
        }


        /// <summary>
        /// Reports that a queue entry has finished, with its final status.
        /// </summary>
        public static QueueCompletePostResponse QueueCompletePost(IZZService zzs, IZZLog zzLog, int queue_sequence, QueueEntryStatus queue_status) {
            const string requestAPI = "QueueCompletePOST";
            QueueCompletePostResponse queueCompletePostResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(requestAPI);
                request.Append("|queue_sequence=");
                request.Append(queue_sequence.ToString());
                request.Append("|queue_status=");
                // The status is sent as the numeric value of the enum member, not its name.
                request.Append(((int)queue_status).ToString());
                queueCompletePostResponse = TransmitToQueueAndProcessResponse<QueueCompletePostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to QueueCompletePost " + ex.ToString());
            }
            finally {
            }
            if ((queueCompletePostResponse != null) && !queueCompletePostResponse.error) {
            }
            else {
                EagleLog.Write("QueueCompletePost Failed", EagleLog.LogEntryType.Warning);
            }
            return queueCompletePostResponse;
        }


        /// <summary>
        /// Requests a transfer token. The token travels in the JSON reply, and the logged reply has
        /// its "transfer_token" value replaced by MaskSecrets.
        /// </summary>
        public static TransferTokenGetResponse TransferTokenGet(IZZService zzs, IZZLog zzLog) {
            const string requestAPI = "TransferTokenGET";
            TransferTokenGetResponse transferTokenGetResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(requestAPI);

                transferTokenGetResponse = TransmitToQueueAndProcessResponse<TransferTokenGetResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to TransferTokenGET " + ex.ToString());
            }
            finally {
            }
            if ((transferTokenGetResponse != null) && !transferTokenGetResponse.error) {
            }
            else {
                EagleLog.Write("TransferTokenGET Failed", EagleLog.LogEntryType.Warning);
            }
            return transferTokenGetResponse;
        }


        /// <summary>
        /// Sends a transfer token to the server. Its value is masked in the request log because it
        /// follows "|transfer_token=".
        /// </summary>
        public static TransferTokenPutResponse TransferTokenPut(IZZService zzs, IZZLog zzLog, string transfer_token) {
            const string requestAPI = "TransferTokenPUT";
            TransferTokenPutResponse transferTokenPutResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(requestAPI);
                request.Append("|transfer_token=");
                request.Append(transfer_token);
                transferTokenPutResponse = TransmitToQueueAndProcessResponse<TransferTokenPutResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to TransferTokenPUT " + ex.ToString());
            }
            finally {
            }
            if ((transferTokenPutResponse != null) && !transferTokenPutResponse.error) {
            }
            else {
                EagleLog.Write("TransferTokenPUT Failed", EagleLog.LogEntryType.Warning);
            }
            return transferTokenPutResponse;
        }


        /// <summary>
        /// Accepts a queue entry or, when inProcess is set, reports it as in process; both use the
        /// same response type.
        /// </summary>
        public static QueueAcceptPostResponse QueueAcceptPost(IZZService zzs, IZZLog zzLog, int queue_sequence, bool inProcess) {
            QueueAcceptPostResponse queueAcceptPostResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(inProcess ? "QueueInProcessPOST" : "QueueAcceptPOST");
                request.Append("|queue_sequence=");
                request.Append(queue_sequence.ToString());
                queueAcceptPostResponse = TransmitToQueueAndProcessResponse<QueueAcceptPostResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to QueueAcceptPost " + ex.ToString());
            }
            finally {
            }
            if ((queueAcceptPostResponse != null) && !queueAcceptPostResponse.error) {
            }
            else {
                EagleLog.Write("QueueAcceptPost Failed", EagleLog.LogEntryType.Warning);
            }
            return queueAcceptPostResponse;
        }

        /// <summary>
        /// Uses the activity worked out by GetCurrentActivity at the time of the call.
        /// </summary>
        public static DirectoryListPutResponse DirectoryListPut(IZZService zzs, IZZLog zzLog, string systemId, string directoryPath, string fileInfo) {
            Activity activity = GetCurrentActivity();
            return DirectoryListPut(zzs, zzLog, systemId, directoryPath, fileInfo, activity);
        }

        /// <summary>
        /// Sends a directory listing. fileInfo is appended straight after the path, so it is
        /// expected to begin with a pipe, as the listing built in SendSoft does.
        /// </summary>
        public static DirectoryListPutResponse DirectoryListPut(IZZService zzs, IZZLog zzLog, string systemId, string directoryPath, string fileInfo, Activity activity) {
            const string requestAPI = "DirectoryListPUT";
            DirectoryListPutResponse directoryListPutResponse = null;
            try {
                string system_id = PathHelper.GetClientId().Substring(7);
                StringBuilder request = new StringBuilder();
                request.Append("system_id=");
                request.Append(system_id);
                request.Append("|request=");
                request.Append(requestAPI);
                request.Append("|activity=");
                request.Append(ActivityToString(activity));
                request.Append("|");
                request.Append("directory=");
                request.Append(directoryPath);
                request.Append(fileInfo);

                directoryListPutResponse = TransmitToQueueAndProcessResponse<DirectoryListPutResponse>(zzs, zzLog, request.ToString());
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
                zzLog.ErrorLog("Failed to DirectoryListPut " + ex.ToString());
            }
            finally {
            }
            if ((directoryListPutResponse != null) && !directoryListPutResponse.error) {
            }
            else {
                EagleLog.Write("DirectoryListPut Failed", EagleLog.LogEntryType.Warning);
            }
            return directoryListPutResponse;
        }

        /// <summary>
        /// Gives a log name for a request when the request text has no "|request=" field to read it
        /// from; a type not listed gives "Unknown".
        /// </summary>
        private static string ServiceNameFromResponseType(string responseTypeName) {
            string requestAPI = "Unknown";

            switch (responseTypeName) {
                case "QueueAcceptPostResponse":
                    requestAPI = "QueueAcceptPOST";
                    break;
                case "DirectoryListPutResponse":
                    requestAPI = "DirectoryListPUT";
                    break;
                case "QueueRebootingPostResponse":
                    requestAPI = "QueueRebootingPOST";
                    break;
                case "SettingsGetResponse":
                    requestAPI = "SettingsGET";
                    break;
                case "SendStatusResponse":
                    requestAPI = "InfoPUT";
                    break;
                case "ProductSetGetResponse":
                    requestAPI = "ProductSetGET";
                    break;
                case "QueueGetResponse":
                    requestAPI = "QueueGET/QueueReloadGET";
                    break;
                case "ClientPatchPostResponse":
                    requestAPI = "ClientPatchPOST";
                    break;
                case "FileAcquirePostResponse":
                    requestAPI = "FileAcquirePOST";
                    break;
                case "FileInstallPostResponse":
                    requestAPI = "FileInstallPOST";
                    break;
                case "QueueCompletePostResponse":
                    requestAPI = "QueueCompletePOST";
                    break;
                case "TransferTokenGetResponse":
                    requestAPI = "TransferTokenGET";
                    break;
                case "TransferTokenPutResponse":
                    requestAPI = "TransferTokenPUT";
                    break;
                case "ECDStationAcquirePostResponse":
                    requestAPI = "ECDStationAcquirePost";
                    break;
            }

            return requestAPI;
        }

        /// <summary>
        /// Hides token values before requests and replies are logged. Example:
        /// "a=1|transfer_token=abc|b=2" becomes "a=1|transfer_token=***|b=2".
        /// </summary>
        private static string MaskSecrets(string text) {
            if (String.IsNullOrEmpty(text)) return text;
            // The pipe-delimited form is masked up to the next pipe or the end of the text.
            text = Regex.Replace(text, @"(\|transfer_token=)[^|]*", "$1***");
            // The JSON form is masked up to the closing quote of the value, and whitespace around
            // the colon is allowed.
            text = Regex.Replace(text, "(\"transfer_token\"\\s*:\\s*\")[^\"]*", "$1***");
            return text;
        }

        /// <summary>
        /// Request and reply text pass through MaskSecrets before reaching the log.
        /// </summary>
        private static void LogRequestMessage(string requestAPI, string request) {
            EagleLog.Write(requestAPI + " Request = " + MaskSecrets(request), EagleLog.LogEntryType.Information);
        }
        private static void LogResponseMessage(string requestAPI, string response) {
            EagleLog.Write(requestAPI + " Response = " + MaskSecrets(response), EagleLog.LogEntryType.Information);
        }
        private static void LogErrorResponseMessage(string requestAPI, string response) {
            EagleLog.Write("%%% No reponse calling " + requestAPI + ": " + response + " %%%", EagleLog.LogEntryType.Exception);
        }

        /// <summary>
        /// Sends one request and parses the reply into T, returning default(T) when there is no
        /// usable reply. An attempt timestamp is written to configuration before sending, and a
        /// success timestamp only when parsing produced a non-null object, even one whose error
        /// flag is set.
        /// </summary>
        private static T TransmitToQueueAndProcessResponse<T>(IZZService zzs, IZZLog zzLog, string transmission) {
            string responseStr, configErrorStr;
            T queueGetResponse = default(T);
            EagleConfiguration eagleConfig = new EagleConfiguration();
            eagleConfig.Write3appsValue("eConnect", "LastEC2ConnectionAttemptDateTime", DateTime.Now.ToString());

            try {
                string requestAPI = ServiceNameFromResponseType(typeof(T).Name);
                // The log name is read from the text after "|request=". Example:
                // "system_id=42|request=SettingsGET" gives "SettingsGET"; a request that starts
                // with "request=" has no pipe before it and falls back to the type name.
                Match m = Regex.Match(transmission, @"\|request=(\w+)");
                if (m != null && m.Success) {
                    requestAPI = m.Groups[1].ToString();
                }
                else requestAPI = ServiceNameFromResponseType(typeof(T).Name);
                LogRequestMessage(requestAPI, transmission);
                // A true result means the transport succeeded; the reply is then logged and
                // parsed.
                if (ConnectionHelper.Transmit(zzs, transmission, out responseStr,
                    false, AvailableCommands.Queue, out configErrorStr, out string emsg)) {
                    LogResponseMessage(requestAPI, responseStr);
                    queueGetResponse = ProcessRawResponse<T>(responseStr);
                }
                else {
                    // On a failed transmit, a reply text is still logged and parsed if one came
                    // back; otherwise only the transport's error message is logged.
                    if(responseStr == null || responseStr.Length == 0) LogErrorResponseMessage(requestAPI, emsg);
                    else {
                        LogResponseMessage(requestAPI, responseStr);
                        queueGetResponse = ProcessRawResponse<T>(responseStr);
                    }
                }
            }
            catch (Exception ex) {
                EagleLog.Write(ex);
            }
            if (queueGetResponse != null) {
                // Written for any parsed object, even one whose error flag is set; SendStatus
                // writes this value again only for replies without the error flag.
                eagleConfig.Write3appsValue("eConnect", "LastEC2ConnectionSuccessDateTime", DateTime.Now.ToString());
        }

            return queueGetResponse;
        }

        /// <summary>
        /// Loads the client status, stores the name, size and duration of the last download with
        /// the completion time, then saves it back under the same client id. Size and duration are
        /// kept as text with " bytes" and " ms" appended.
        /// </summary>
        public static void SetDownloadInfo(string srcFileName, long fileSize, long dwonloadTime) {
            boClientStatus clientInfo = new boClientStatus();
            string clientId = PathHelper.GetClientId();
            clientInfo.Load("client", clientId);
            clientInfo.DowloadedFileName = srcFileName;
            // The format uses a 24-hour hour together with the AM/PM designator, for example
            // "2000-01-31 14:05:09 PM".
            clientInfo.DowloadCompleteTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss tt");
            clientInfo.DowloadedFileSize = fileSize.ToString() + " bytes";
            clientInfo.DownloadTime = dwonloadTime + " ms";
            clientInfo.Save("client", clientId);
        }

    }



}
