/*
 * Maps buckets and objects onto a remote folder tree reached through an IFileTransfer. Each bucket
 * is a root folder with a storage subfolder, and each object is a pair of entries there: ID.file
 * holds the data and ID.xml holds the manifest. Connect must run first, since every other method
 * does nothing while the transfer object is null. Writes go through CreateBucket to create the
 * folders on demand, then upload the data before the manifest, so that listings, which only report
 * IDs having both entries, never show a half-written object. Timestamp markers are one-byte
 * entries named with ~timestamp.~ plus a yyyyMMddHHmmss stamp, one per object and one per bucket,
 * and are found by name prefix. Downloads go to local temporary files through a retry loop that
 * reconnects between attempts.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DalteVik.Helper;


namespace DalteVik.Storage
{
    /// <summary>
    /// This class implements a simple storage service using files and directories.
    /// This class supports addressing stored objects by bucket and object
    /// IDs. The way it's implemented is that a bucket is implemented as a 
    /// directory, while each object is implemented as an XML file.
    /// </summary>
    public class StorageSystemFileBased : IStorageSystem
    {
        /// <summary>
        /// File transfer object.
        /// </summary>
        private IFileTransfer _ft = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public StorageSystemFileBased()
        {
        }

        /// <summary>
        /// Connect. Creates the file transfer object if needed.
        /// </summary>
        /// <returns>True if operation succeeds, false otherwise.</returns>
        public bool Connect()
        {
            // The factory is called only when no transfer object exists, so repeated Connect calls
            // reuse the same one. A null result leaves the system unconnected and returns false.
            if (_ft == null)
                _ft = FileTransferFactory.GetFileTransferObject();

            return (_ft != null);
        }

        /// <summary>
        /// Disconnect.
        /// </summary>
        /// <returns>True if operation succeeds, false otherwise.</returns>
        public bool Disconnect()
        {
            // Without a transfer object there is nothing to close, and this is reported as
            // failure.
            if (_ft == null)
                return false;

            return _ft.Disconnect();
        }

        /// <summary>
        /// List buckets.
        /// </summary>
        /// <param name="BucketIds">List to which bucket ids will be added.</param>
        /// <param name="BucketNamePrefix">Prefix pattern to use for listing operation.</param>
        public void ListBuckets(out List<string> BucketIds, string BucketNamePrefix)
        {
            // An unconnected system still assigns the out list, so callers never receive null from
            // this path.
            if (_ft == null)
                BucketIds = new List<string>();
            else
                _ft.ListDirectories("", out BucketIds, BucketNamePrefix);
        }

        /// <summary>
        /// Create a bucket.
        /// </summary>
        /// <param name="BucketId">Bucket ID.</param>
        public void CreateBucket(string BucketId)
        {
            // Does nothing when unconnected, when given an empty ID, or when a listing comes back
            // null.
            if (_ft == null)
                return;

            if (String.IsNullOrEmpty(BucketId))
                return;

            List<String> arrFiles = null;

            // The root listing serves two purposes: checking whether the bucket folder exists and
            // finding stray markers at the root.
            _ft.ListDirectories("", out arrFiles);

            if (arrFiles == null)
                return;

            // The check is an exact, case-sensitive match against the listed names.
            if (!arrFiles.Contains(BucketId))
                _ft.MakeDirectory(BucketId);

            // PutTimeStamp and ListTimeStamps only work with markers under BucketId/storage, so
            // any root entry whose name contains the marker tag is deleted.
            foreach (string strFile in arrFiles)
            {
                if (strFile.Contains("~timestamp.~"))
                    _ft.DeleteFile(strFile);
            }

            arrFiles = null;

            // The bucket is listed after the MakeDirectory call above, so a bucket created just
            // now is seen; its storage subfolder is then created if it is absent.
            _ft.ListDirectories(BucketId, out arrFiles);
            if (arrFiles == null)
                return;


            if (!arrFiles.Contains("storage"))
                _ft.MakeDirectory(BucketId + "/storage");
        }

        /// <summary>
        /// Delete a bucket.
        /// </summary>
        /// <param name="BucketId"></param>
        public void DeleteBucket(string BucketId)
        {
            if (_ft == null)
                return;

            _ft.RemoveDirectory(BucketId, true);
        }

        /// <summary>
        /// List storage objects names in a bucket.
        /// </summary>
        /// <param name="BucketId">Bucket ID, typically it's the service ID.</param>
        /// <param name="StorageObjectNames">List to holds returned storage object names.</param>
        public void ListObjectNames(string BucketId, out List<string> StorageObjectNames)
        {
            // Uses the simple listing, which skips timestamp lookups, then drops the bucket-level
            // entry whose key is empty, leaving only object IDs.
            StorageObjectNames = new List<string>();

            if (_ft == null)
                return;

            List<KeyValuePair<string, DateTime>> ObjectNames = new List<KeyValuePair<string, DateTime>>();

            List<string> FileNames = new List<string>();

            ListObjects(BucketId, out ObjectNames, out FileNames, true);

            foreach (KeyValuePair<string, DateTime> kv in ObjectNames)
            {
                if (!String.IsNullOrEmpty(kv.Key))
                    StorageObjectNames.Add(kv.Key);
            }
        }

        /// <summary>
        /// List storage objects in a bucket.
        /// </summary>
        /// <param name="BucketId">Bucket ID, typically it's the service ID.</param>
        /// <param name="StorageObjects">List to holds returned storage objects.</param>
        public void ListObjects(string BucketId, out List<KeyValuePair<string, DateTime>> StorageObjects, out List<string> FileNames)
        {
            StorageObjects = new List<KeyValuePair<string, DateTime>>();

            FileNames = new List<string>();

            if (_ft == null)
                return;

            // The private overload reassigns both out parameters, replacing the lists created
            // above with its own results.
            ListObjects(BucketId, out StorageObjects, out FileNames, false);
        }

        /// <summary>
        /// List storage objects in a bucket.
        /// </summary>
        /// <param name="BucketId">Bucket ID, typically it's the service ID.</param>
        /// <param name="StorageObjectNames">List to holds returned storage objects.</param>
        private void ListObjects(string BucketId, out List<KeyValuePair<string, DateTime>> StorageObjectNames, out List<string> FileNames, bool Simple)
        {
            // With Simple set to true the timestamp search is skipped, so every pair carries
            // DateTime.MinValue.
            StorageObjectNames = new List<KeyValuePair<string, DateTime>>();
            FileNames = new List<string>();

            if (_ft == null)
                return;

            try
            {
                //get directory listing
                List<String> arrFiles = new List<string>();

                _ft.ListDirectories(BucketId, out arrFiles);

                // The bucket listing must contain the storage subfolder. Otherwise both lists stay
                // empty and not even the bucket entry is added.
                if ((arrFiles != null) && (arrFiles.Count > 0) &&
                    (arrFiles.Contains("storage")))
                {
                    // FileNames is the caller's out list, so the raw storage listing, markers
                    // included, is returned along with the object list.
                    _ft.ListDirectories(BucketId + "/storage", out FileNames);

                    if ((FileNames != null) && (FileNames.Count > 0))
                    {
                        foreach (string filename in FileNames)
                        {
                            if (!String.IsNullOrEmpty(filename))
                            {
                                // An object is recognized by its manifest. For example, report.xml
                                // gives the name report after its last four characters are cut
                                // off, and report is reported only when report.file is also listed
                                // under that exact name.
                                if (filename.ToLower().EndsWith(".xml"))
                                {
                                    string nfn = filename.Substring(0, filename.Length - 4);

                                    if (FileNames.Contains(nfn + ".file"))
                                    {
                                        // Starts as an empty name with DateTime.MinValue, so an
                                        // object without markers, or any simple listing, reports
                                        // MinValue.
                                        KeyValuePair<string, DateTime> TimeStamp = new KeyValuePair<string, DateTime>(String.Empty, DateTime.MinValue);

                                        if (!Simple)
                                        {
                                            List<KeyValuePair<string, DateTime>> TimeStamps = new List<KeyValuePair<string, DateTime>>();

                                            //seek out time stamps
                                            ListTimeStamps(FileNames, nfn, out TimeStamps, out TimeStamp);
                                        }

                                        // Only the newest marker's time is kept; the marker's file
                                        // name is dropped.
                                        StorageObjectNames.Add(new KeyValuePair<string, DateTime>(nfn, TimeStamp.Value));
                                    }
                                }
                            }
                        }

                        // After the objects, one more pair with an empty name carries the newest
                        // bucket-wide marker time. This is why ListObjectNames filters out empty
                        // keys.
                        KeyValuePair<string, DateTime> TimeStamp2 = new KeyValuePair<string, DateTime>(String.Empty, DateTime.MinValue);

                        if (!Simple)
                        {
                            List<KeyValuePair<string, DateTime>> TimeStamps = new List<KeyValuePair<string, DateTime>>();

                            //seek out time stamps
                            ListTimeStamps(FileNames, String.Empty, out TimeStamps, out TimeStamp2);
                        }

                        StorageObjectNames.Add(new KeyValuePair<string, DateTime>(String.Empty, TimeStamp2.Value));                        
                    }
                }
            }
            catch (Exception Ex)
            {
                // Errors are logged and swallowed, and callers get whatever entries were gathered
                // before the failure.
                DalteVik.Helper.EagleLog.Write(Ex.ToString(), DalteVik.Helper.EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// List timestamps
        /// </summary>
        /// <param name="FileNames"></param>
        /// <param name="TimeStamps"></param>
        /// <param name="MaxTimeStamp"></param>
        private void ListTimeStamps(List<string> FileNames, string ObjectName, out List<KeyValuePair<string, DateTime>> TimeStamps, out KeyValuePair<string, DateTime> MaxTimeStamp)
        {
            // Both outputs start empty, with MaxTimeStamp at DateTime.MinValue, so callers can
            // detect that no marker exists by comparing with MinValue.
            TimeStamps = new List<KeyValuePair<string, DateTime>>();
            MaxTimeStamp = new KeyValuePair<string, DateTime>(String.Empty, DateTime.MinValue);

            try
            {
                if ((FileNames != null) && (FileNames.Count > 0))
                {
                    // With an empty ObjectName the prefix is the bare marker tag. It matches only
                    // bucket-wide markers, since per-object markers begin with their object name.
                    string szTS = @"~timestamp.~";

                    if (!String.IsNullOrEmpty(ObjectName))
                        szTS = ObjectName + szTS;

                    foreach (string filename in FileNames)
                    {
                        // The prefix match ignores case, so differently cased markers for the same
                        // name are all collected.
                        if (!String.IsNullOrEmpty(filename) &&
                            filename.StartsWith(szTS, StringComparison.OrdinalIgnoreCase))
                        {                        
                            // Splitting a marker such as report~timestamp.~ followed by its stamp
                            // on the tilde gives three parts: report, timestamp. and the stamp
                            // digits. tsp[2] is therefore the time text handed to
                            // PathHelper.ParseTimeStamp.
                            string[] tsp = filename.Split('~');
                            
                            KeyValuePair<string, DateTime> ts = new KeyValuePair<string, DateTime>(filename, PathHelper.ParseTimeStamp(tsp[2]));

                            // Entries are keyed by full file name, so this check only drops an
                            // exact repeat of both name and time.
                            if (!TimeStamps.Contains(ts))
                                TimeStamps.Add(ts);

                            // Strict greater-than keeps the first marker seen when several share
                            // the newest time.
                            if (ts.Value > MaxTimeStamp.Value)
                                MaxTimeStamp = ts;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                DalteVik.Helper.EagleLog.Write(Ex.ToString(), DalteVik.Helper.EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// Leaves one marker for ObjectName, or for the bucket when ObjectName is empty, named with
        /// the given time. Existing markers are found in FileNames and addressed as entries of
        /// BucketId/storage, so FileNames must be that folder's listing. Returns false when
        /// unconnected, when uploading a new marker fails, or on any exception.
        /// </summary>
        public bool PutTimeStamp(string BucketId, List<string> FileNames, string ObjectName, DateTime TimeStamp)
        {
            if (_ft == null)
                return false;

            try
            {
                // Makes sure the bucket and storage folders exist before anything is renamed or
                // uploaded there.
                CreateBucket(BucketId);

                // The marker name holds the time to the second in yyyyMMddHHmmss form, so two
                // calls within the same second produce the same name.
                string szTS = @"~timestamp.~" + TimeStamp.ToString("yyyyMMddHHmmss");

                if (!String.IsNullOrEmpty(ObjectName))
                    szTS = ObjectName + szTS;

                string szPath = BucketId + @"/storage/" + szTS;

                List<KeyValuePair<string, DateTime>> TimeStamps = new List<KeyValuePair<string, DateTime>>();
                KeyValuePair<string, DateTime> MaxTimeStamp = new KeyValuePair<string, DateTime>(String.Empty, DateTime.MinValue);

                ListTimeStamps(FileNames, ObjectName, out TimeStamps, out MaxTimeStamp);

                // When several markers exist, every marker that does not hold the newest time is
                // deleted, leaving the newest to be renamed below.
                if (TimeStamps.Count > 1)
                {
                    foreach (KeyValuePair<string, DateTime> kv in TimeStamps)
                    {
                        if (kv.Value != MaxTimeStamp.Value)
                            _ft.DeleteFile(BucketId + @"/storage/" + kv.Key);
                    }
                }

                bool renamed = false;
                // MinValue means no marker was found, so there is nothing to rename and a fresh
                // marker is uploaded.
                if (MaxTimeStamp.Value != DateTime.MinValue)
                {
                    // If the newest marker already has the target name, renamed stays false and
                    // the marker is uploaded again under that same name.
                    if (!szPath.Equals(BucketId + @"/storage/" + MaxTimeStamp.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Renaming moves the existing entry to the new name without uploading
                            // anything. If the rename returns false or throws, the old marker is
                            // deleted so the upload below doesn't leave two markers.
                            renamed = _ft.RenameFile(BucketId + @"/storage/", MaxTimeStamp.Key, szTS);

                            if (!renamed)
                                _ft.DeleteFile(BucketId + @"/storage/" + MaxTimeStamp.Key);
                        }
                        catch (Exception re)
                        {
                            Helper.EagleLog.Write("Timestamp rename failed, deleting and uploading instead. Message: " + re.Message, DalteVik.Helper.EagleLog.LogEntryType.Information);
                            _ft.DeleteFile(BucketId + @"/storage/" + MaxTimeStamp.Key);
                        }
                    }
                }

                if (!renamed)
                {
                    // All of a marker's meaning is in its name, so a one-byte local file is
                    // written as its content. The local file is deleted whether or not the upload
                    // succeeds.
                    string TempFilePath = PathHelper.GetTempFileName();

                    using (FileStream tmpfs = File.Create(TempFilePath))
                    {
                        tmpfs.WriteByte(0);
                        tmpfs.Close();
                    }

                    if (!_ft.UploadFile(szPath, TempFilePath))
                    {
                        File.Delete(TempFilePath);
                        return false;
                    }

                    File.Delete(TempFilePath);                    
                }

                return true;
            }
            catch (Exception Ex)
            {
                DalteVik.Helper.EagleLog.Write(Ex.ToString(), DalteVik.Helper.EagleLog.LogEntryType.Exception);
                return false;
            }
        }

        /// <summary>
        /// Put a storage object.
        /// </summary>
        /// <param name="StorageObject">Storage object to be stored.</param>
        /// <returns></returns>
        public bool PutObject(string BucketId, StorageObject StorageObject)
        {
            if (_ft == null)
                return false;

            try
            {
                // Folders are created on demand, so PutObject works on a bucket that does not
                // exist yet.
                CreateBucket(BucketId);

                string szManifestPath = BucketId + @"/storage/" + StorageObject.StorageObjectId + @".xml";

                string szDataPath = BucketId + @"/storage/" + StorageObject.StorageObjectId + @".file";

                //delete any ".file" and ".xml" files with matching name                
                List<string> arrFiles;

                // Existing entries for this ID are removed first. A listed name matches when the
                // built path ends with it, ignoring case; for example, x.XML matches
                // b/storage/x.xml. The delete then uses the path built from this object's ID.
                _ft.ListDirectories(BucketId + @"/storage", out arrFiles);

                if ((arrFiles != null) && (arrFiles.Count > 0))
                {
                    foreach (string strFile in arrFiles)
                    {
                        if (!String.IsNullOrEmpty(strFile))
                        {
                            if (szManifestPath.ToLower().EndsWith(strFile.ToLower()))
                                _ft.DeleteFile(szManifestPath);
                            else if (szDataPath.ToLower().EndsWith(strFile.ToLower()))
                                _ft.DeleteFile(szDataPath);
                        }
                    }
                }

                try
                {
                    // A second, unconditional delete of the data path; a WebException from it is
                    // ignored so a failed delete doesn't stop the upload.
                    _ft.DeleteFile(szDataPath);
                }
                catch (System.Net.WebException)
                {
                    ;
                }

                //upload data file first
                if (!_ft.UploadFile(szDataPath, StorageObject.TemporaryFilePath))
                {
                    try
                    {
                        // Any partial data entry is removed before failure is reported.
                        _ft.DeleteFile(szDataPath);
                    }
                    catch (System.Net.WebException)
                    {
                        ;
                    }

                    return false;
                }

                //upload the xml file second
                try
                {
                    _ft.DeleteFile(szManifestPath);
                }
                catch (System.Net.WebException)
                {
                    ;
                }

                // The manifest text from StorageObject.ToString is staged in a local temporary
                // file because UploadFile takes a local path.
                string szXMLfile = PathHelper.GetTempFileName();

                File.WriteAllText(szXMLfile, StorageObject.ToString());

                // If the manifest fails to upload, both remote entries are deleted so no data file
                // is left without its manifest, and false is returned.
                if (!_ft.UploadFile(szManifestPath, szXMLfile))
                {
                    File.Delete(szXMLfile);

                    try
                    {
                        _ft.DeleteFile(szManifestPath);
                    }
                    catch (System.Net.WebException)
                    {
                        ;
                    }

                    try
                    {
                        _ft.DeleteFile(szDataPath);
                    }
                    catch (System.Net.WebException)
                    {
                        ;
                    }

                    return false;
                }


                File.Delete(szXMLfile);

                return true;
            }
            catch (Exception Ex)
            {
                // Exceptions other than the ignored WebExceptions end up here and return false.
                // Remote entries that were already uploaded stay as they are.
                DalteVik.Helper.EagleLog.Write(Ex.ToString(), DalteVik.Helper.EagleLog.LogEntryType.Exception);
                return false;
            }
        }

        /// <summary>
        /// Get a storage object.
        /// </summary>
        /// <param name="StorageObjectId">Storage object ID.</param>
        /// <param name="StorageObject">Storage object retrieved.</param>
        public void GetObject(string BucketId, string StorageObjectId, out StorageObject StorageObject)
        {
            // The result stays null unless the manifest parses and both downloads succeed.
            StorageObject = null;

            string tempFile = null;
            string tempDataFile = null;

            if (_ft == null)
                return;

            try
            {
                // CreateBucket runs on reads too, so reading from a bucket that does not exist
                // creates its folders.
                CreateBucket(BucketId);

                //get directory listing
                List<String> arrFiles = null;

                _ft.ListDirectories(BucketId + @"/storage", out arrFiles);

                // Both entries must be listed under exactly these names. This check is
                // case-sensitive, unlike the deletes in PutObject and DeleteObject.
                if ((arrFiles != null) && (arrFiles.Contains(StorageObjectId + ".xml")) && (arrFiles.Contains(StorageObjectId + ".file")))
                {
                    if (GetFileRetry(BucketId + @"/storage/" + StorageObjectId + @".xml", out tempFile))
                    {
                        // The parsed manifest supplies the ID and MD5. TemporaryFilePath is then
                        // set to the downloaded data file, which is not deleted here because the
                        // caller owns it.
                        StorageObject = StorageObject.FromString(File.ReadAllText(tempFile));

                        if (StorageObject != null)
                        {
                            if (GetFileRetry(BucketId + @"/storage/" + StorageObjectId + @".file", out tempDataFile))
                            {
                                StorageObject.TemporaryFilePath = tempDataFile;
                            }
                            else
                            {
                                //couldn't download file!
                                StorageObject = null;
                            }
                        }
                        else
                            DalteVik.Helper.EagleLog.Write("Failure reading file manifest: " + BucketId + @"/storage/" + StorageObjectId + @".xml", DalteVik.Helper.EagleLog.LogEntryType.Information);


                        // The manifest copy was only needed for parsing and is removed whether or
                        // not the data download worked.
                        File.Delete(tempFile);
                    }
                }
                else
                    DalteVik.Helper.EagleLog.Write("Object not found in storage: " + BucketId + @"/storage/" + StorageObjectId, DalteVik.Helper.EagleLog.LogEntryType.Information);
            }
            catch (Exception Ex)
            {
                DalteVik.Helper.EagleLog.Write(Ex.ToString(), DalteVik.Helper.EagleLog.LogEntryType.Exception);

                // On an exception both temporary files are removed, including a data file already
                // attached to the result, and the result is cleared.
                if (!String.IsNullOrEmpty(tempDataFile))
                    File.Delete(tempDataFile);

                if (!String.IsNullOrEmpty(tempFile))
                    File.Delete(tempFile);

                StorageObject = null;
            }
        }

        /// <summary>
        /// Downloads path to a fresh temporary file, trying up to three times. Each failed attempt,
        /// whether DownloadFile returned false or threw, is logged and followed by Disconnect and
        /// Connect on the transfer object, and the loop stops early if either of them fails. On
        /// success tempFile names the downloaded copy. On failure it holds the last temporary name
        /// tried, which callers check before deleting.
        /// </summary>
        private bool GetFileRetry(string path, out string tempFile)
        {
            tempFile = String.Empty;

            for (int retryCount = 0; retryCount < 3; retryCount++)
            {
                // Each attempt gets a new temporary name, so a partly written file from an earlier
                // attempt is never reused.
                tempFile = PathHelper.GetTempFileName();

                try
                {
                    if (_ft.DownloadFile(path, tempFile))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Only a thrown download deletes its temporary file here; a false return
                    // leaves the file in place.
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }

                // The attempt number in the log starts at 1; for example, the second failure logs
                // Attempt 2 of 3.
                DalteVik.Helper.EagleLog.Write("Failure downloading file: " + path + ", Attempt " + (retryCount + 1) + " of 3", DalteVik.Helper.EagleLog.LogEntryType.Information);

                // Reconnecting resets the transfer session before the next attempt. If either step
                // fails, the remaining attempts are abandoned and false is returned.
                if (!_ft.Disconnect())
                    break;

                if (!_ft.Connect())
                    break;
            }

            return false;
        }

        /// <summary>
        /// Delete a storage object.
        /// </summary>
        /// <param name="ServiceId">Service ID.</param>
        /// <param name="StorageObjectId">Storage object ID.</param>
        public void DeleteObject(string ServiceId, string StorageObjectId)
        {
            if (_ft == null)
                return;

            List<String> arrFiles;

            // Listed names are compared ignoring case, but each delete uses the path built from
            // StorageObjectId exactly as passed.
            _ft.ListDirectories(ServiceId + @"/storage", out arrFiles);
            if (arrFiles == null)
                return;

            foreach (string strFile in arrFiles)
            {
                if (strFile.ToLower() == (StorageObjectId.ToLower() + ".xml"))
                    _ft.DeleteFile(ServiceId + @"/storage/" + StorageObjectId + @".xml");
                else if (strFile.ToLower() == (StorageObjectId.ToLower() + ".file"))
                    _ft.DeleteFile(ServiceId + @"/storage/" + StorageObjectId + @".file");                
            }
        }

        /// <summary>
        /// Copies a file from the remote root, not from any bucket, into the DataFolder folder
        /// inside the product subfolder that PathHelper returns for DataFolder. Nothing happens
        /// unless both local folders already exist and FileName appears in the root listing under
        /// that exact name. An existing local file is overwritten.
        /// </summary>
        public void GetNonObject(string DataFolder, string FileName)
        {
            if (_ft == null)
                return;

            if (!Directory.Exists(PathHelper.GetProductSubFolderPath(DataFolder)))
                return;

            if (!Directory.Exists(Path.Combine(PathHelper.GetProductSubFolderPath(DataFolder), DataFolder)))
                return;

            List<String> arrFiles = null;

            _ft.ListDirectories("", out arrFiles);

            if (arrFiles != null && arrFiles.Contains(FileName))
            {
                string tempFile = null;
                // The temporary download is removed afterwards whether or not the copy was made.
                if (GetFileRetry(FileName, out tempFile))
                {
                    string strDest = Path.Combine(PathHelper.GetProductSubFolderPath(DataFolder), DataFolder + @"\" + FileName);
                    File.Copy(tempFile, strDest, true);
                }

                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
        }
    }
}
