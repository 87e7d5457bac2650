/*
 * Stores objects as entry pairs in a remote folder tree reached through an IFileTransfer that
 * Connect creates. While that transfer object is null, every other method returns early with false
 * or an empty list. A bucket is a root folder with a storage subfolder, where ID.file holds the
 * data and ID.xml the manifest. Marker entries there carry ~timestamp.~ and a yyyyMMddHHmmss time
 * in their names. Writers call CreateBucket first, PutObject uploads data before the manifest, and
 * listings count an ID only when both entries exist.
 */
using System;
using System.IO;
using System.Net;

using DalteVik.Helper;
using System.Collections.Generic;

namespace DalteVik.Storage
{
	public class StorageSystemFileBased : IStorageSystem
	{
		#region Member Properties
		/// <summary>
		/// Stays null until Connect succeeds and is shared by every method. GetFileRetry
		/// disconnects and reconnects it between attempts.
		/// </summary>
		private IFileTransfer _ft;
		#endregion

        #region Constructors
        public StorageSystemFileBased() { }
        #endregion

		#region IStorageSystem Members
		public bool Connect()
		{
			// The factory runs only when no transfer object exists, so repeated calls reuse one
			// object.
			if (_ft == null)
				_ft = FileTransferFactory.GetFileTransferObject();

			return _ft != null;
		}

		public bool Disconnect()
		{
			if (_ft == null)
				return false;
			return _ft.Disconnect();
		}

		public void ListBuckets(out List<string> BucketIds, string BucketNamePrefix)
		{
			// The out list is still assigned here, so callers never get null from an unconnected
			// system.
			if (_ft == null)
				BucketIds = new List<string>();
			else
				_ft.ListDirectories("", out BucketIds, BucketNamePrefix);
		}

		public void CreateBucket(string BucketId)
		{
			if (_ft == null)
				return;
			if (string.IsNullOrEmpty(BucketId))
				return;

			List<String> BucketIds = null;
			// This one root listing is used both to test whether the bucket exists and to find
			// stray markers at the root.
			_ft.ListDirectories("", out BucketIds);
			if (BucketIds == null)
				return;

			// Contains is an exact, case-sensitive match against the listed names.
			if (!BucketIds.Contains(BucketId))
				_ft.MakeDirectory(BucketId);

			// Markers are only handled under BucketId/storage, so any root entry whose name
			// contains the tag is deleted. This loop uses the listing taken before MakeDirectory.
			foreach (String BucketNameItem in BucketIds)
				if (BucketNameItem.Contains("~timestamp.~"))
                    _ft.DeleteFile(BucketNameItem);

            BucketIds = null;
            // The bucket is listed after MakeDirectory, so a bucket just created is seen and
            // receives its storage folder.
            _ft.ListDirectories(BucketId, out BucketIds);
            if (BucketIds == null)
                return;

			if (!BucketIds.Contains("storage"))
				_ft.MakeDirectory(BucketId + "/storage");
		}

		public void DeleteBucket(string BucketId)
		{
			if (_ft == null)
				return;

			_ft.RemoveDirectory(BucketId, true);
		}

		public void ListObjectNames(string BucketId, out List<string> StorageObjectNames)
		{
			StorageObjectNames = new List<string>();

			if (_ft == null)
				return;

            List<KeyValuePair<String, DateTime>> ObjectNames = new List<KeyValuePair<String, DateTime>>();
            List<String> FileNames = new List<String>();
            // Simple set to true skips the timestamp search. The bucket-level pair, whose key is
            // empty, is then filtered out, leaving only object IDs.
            ListObjects(BucketId, out ObjectNames, out FileNames, true);
            foreach (KeyValuePair<String, DateTime> ObjectName in ObjectNames)
                if (!String.IsNullOrEmpty(ObjectName.Key))
                    StorageObjectNames.Add(ObjectName.Key);
		}

        public void ListObjects(string BucketId, out List<KeyValuePair<String, DateTime>> StorageObjects, out List<String> FileNames)
        {
            StorageObjects = new List<KeyValuePair<String, DateTime>>();
            FileNames = new List<String>();

            if (_ft == null)
                return;

            // The private overload reassigns both out parameters, replacing the lists created
            // above.
            ListObjects(BucketId, out StorageObjects, out FileNames, false);
        }

        private void ListObjects(string BucketId, out List<KeyValuePair<String, DateTime>> StorageObjectNames, 
            out List<String> FileNames, bool Simple)
		{
			StorageObjectNames = new List<KeyValuePair<String, DateTime>>();
			FileNames = new List<String>();

			if (_ft == null)
				return;

			try
			{
				List<string> DirectoryPaths = new List<string>();
				_ft.ListDirectories(BucketId, out DirectoryPaths);
                // Without a storage subfolder both lists stay empty, and not even the bucket-level
                // pair is added.
                if ((DirectoryPaths != null) && (DirectoryPaths.Count > 0) && DirectoryPaths.Contains("storage"))
                {
                    // FileNames is the caller's out list, so the raw storage listing, markers
                    // included, is handed back along with the objects.
                    _ft.ListDirectories(BucketId + "/storage", out FileNames);
                    if ((FileNames != null) && (FileNames.Count > 0))
                    {
                        foreach (String FileName in FileNames)
                            if (!String.IsNullOrEmpty(FileName))
                                if (FileName.ToLower().EndsWith(".xml"))
                                {
                                    // For example, report.xml becomes report by dropping four
                                    // characters. The .xml test ignores case, but the .file lookup
                                    // needs report.file under that exact name.
                                    String ObjName = FileName.Substring(0, FileName.Length - 4);

                                    if (FileNames.Contains(ObjName + ".file"))
                                    {
                                        // Starts at DateTime.MinValue, so simple listings and
                                        // objects without markers report MinValue.
                                        KeyValuePair<String, DateTime> MaxTimeStamp = new KeyValuePair<string, DateTime>(string.Empty, DateTime.MinValue);
                                        if (!Simple)
                                        {
                                            List<KeyValuePair<String, DateTime>> TimeStamps = new List<KeyValuePair<String, DateTime>>();
                                            ListTimeStamps(FileNames, ObjName, out TimeStamps, out MaxTimeStamp);
                                        }
                                        // Only the newest marker's time is kept; its file name is
                                        // discarded.
                                        StorageObjectNames.Add(new KeyValuePair<String, DateTime>(ObjName, MaxTimeStamp.Value));
                                    }
                                }
                        // One extra pair with an empty key carries the newest bucket-wide marker
                        // time.
                        KeyValuePair<String, DateTime> MaxTimeStamp2 = new KeyValuePair<string, DateTime>(string.Empty, DateTime.MinValue);
                        if (!Simple)
                        {
                            List<KeyValuePair<String, DateTime>> TimeStamps2 = new List<KeyValuePair<String, DateTime>>();
                            ListTimeStamps(FileNames, string.Empty, out TimeStamps2, out MaxTimeStamp2);
                        }
                        StorageObjectNames.Add(new KeyValuePair<String, DateTime>(string.Empty, MaxTimeStamp2.Value));
                    }
                }
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, and callers receive whatever pairs were
				// gathered before the failure.
				EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
			}
		}

        private void ListTimeStamps(List<String> FileNames, String ObjectName, 
            out List<KeyValuePair<String, DateTime>> TimeStamps, out KeyValuePair<String, DateTime> MaxTimeStamp)
        {
            TimeStamps = new List<KeyValuePair<String, DateTime>>();
            // MinValue in MaxTimeStamp is how callers tell that no marker was found.
            MaxTimeStamp = new KeyValuePair<string, DateTime>(string.Empty, DateTime.MinValue);

            try
            {
                if ((FileNames != null) && (FileNames.Count > 0))
                {
                    // With an empty ObjectName the bare tag only matches bucket-wide markers,
                    // since per-object markers start with the object name.
                    String TimeStampPrefix = "~timestamp.~";
                    if (!String.IsNullOrEmpty(ObjectName))
                        TimeStampPrefix = ObjectName + TimeStampPrefix;
                    foreach (String FileName in FileNames)
                        if (!String.IsNullOrEmpty(FileName) && FileName.StartsWith(TimeStampPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            // For example, report~timestamp.~ followed by 14 digits splits into
                            // report, timestamp. and the digits, and a bucket marker splits into
                            // an empty part, timestamp. and the digits. Index 2 is the time text
                            // in both cases.
                            String[] TimeStampParts = FileName.Split('~');
                            KeyValuePair<String, DateTime> TimeStamp = new KeyValuePair<string, DateTime>(FileName, PathHelper.ParseTimeStamp(TimeStampParts[2]));
                            // Pairs compare by both name and time, so only an exact repeat is
                            // skipped.
                            if (!TimeStamps.Contains(TimeStamp))
                                TimeStamps.Add(TimeStamp);
                            // Strict greater-than keeps the first marker among equal newest times.
                            if (TimeStamp.Value > MaxTimeStamp.Value)
                                MaxTimeStamp = TimeStamp;
                        }
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// Leaves one marker for ObjectName, or for the bucket when ObjectName is empty. FileNames
        /// must be the listing of BucketId/storage, since the existing markers are addressed there.
        /// Returns false when unconnected, when the upload fails, or on an exception.
        /// </summary>
        public bool PutTimeStamp(string BucketId, List<string> FileNames, string ObjectName, DateTime TimeStamp)
        {
            if (_ft == null)
                return false;
            try
            {
                // Makes sure the bucket and storage folders exist before anything is renamed or
                // uploaded.
                CreateBucket(BucketId);

                // The name is precise to the second, so two calls within the same second produce
                // the same name.
                String TimeStampFileName = "~timestamp.~" + TimeStamp.ToString("yyyyMMddHHmmss");
                if (!String.IsNullOrEmpty(ObjectName))
                    TimeStampFileName = ObjectName + TimeStampFileName;
                String NewTimeStampPath = BucketId + "/storage/" + TimeStampFileName;

                List<KeyValuePair<String, DateTime>> TimeStamps = new List<KeyValuePair<string, DateTime>>();
                KeyValuePair<String, DateTime> MaxTimeStamp = new KeyValuePair<string, DateTime>(string.Empty, DateTime.MinValue);
                ListTimeStamps(FileNames, ObjectName, out TimeStamps, out MaxTimeStamp);
                // Every marker whose time differs from the newest is deleted, leaving at most the
                // newest ones.
                if (TimeStamps.Count > 1)
                {
                    foreach (KeyValuePair<String, DateTime> TimeStampItem in TimeStamps)
                        if (TimeStampItem.Value != MaxTimeStamp.Value)
                        {
                            _ft.DeleteFile(BucketId + "/storage/" + TimeStampItem.Key);
                        }
                }
                bool TimeStampExists = false;
                // MinValue means no marker was found, so the flow goes straight to uploading a
                // fresh marker.
                if (MaxTimeStamp.Value != DateTime.MinValue)
                    if (!NewTimeStampPath.Equals(BucketId + "/storage/" + MaxTimeStamp.Key, StringComparison.OrdinalIgnoreCase))
                        try
                        {
                            // A rename moves the newest marker to the new name without uploading.
                            // On a false result or an exception the old marker is deleted so the
                            // upload does not leave two. When the names already match,
                            // TimeStampExists stays false and the marker is uploaded again under
                            // the same name.
                            TimeStampExists = _ft.RenameFile(BucketId + "/storage/", MaxTimeStamp.Key, TimeStampFileName);
                            if (!TimeStampExists)
                                _ft.DeleteFile(BucketId + "/storage/" + MaxTimeStamp.Key);
                        }
                        catch (Exception FtEx)
                        {
                            EagleLog.Write("Timestamp rename failed, deleting and uploading instead. Message: " + FtEx.Message);
                            _ft.DeleteFile(BucketId + "/storage/" + MaxTimeStamp.Key);
                        }

                if (!TimeStampExists)
                {
                    string TimeStampFilePath = PathHelper.GetTempFileName();
                    // A marker's meaning lies entirely in its name, so its content is a single
                    // zero byte.
                    using (FileStream sw = File.Create(TimeStampFilePath)) { sw.WriteByte(0); sw.Close(); }
                    // The local file is deleted whether or not the upload succeeds.
                    if (!_ft.UploadFile(NewTimeStampPath, TimeStampFilePath))
                    {
                        File.Delete(TimeStampFilePath);
                        return false;
                    }
                    File.Delete(TimeStampFilePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
                return false;
            }
        }

		public bool PutObject(string BucketId, StorageObject StorageObject)
		{
			if (_ft == null)
				return false;
			try
			{
				CreateBucket(BucketId);
				string xmlFile = BucketId + "/storage/" + StorageObject.StorageObjectId + ".xml";
				string temporaryFile = BucketId + "/storage/" + StorageObject.StorageObjectId + ".file";

				//wipe old version
				List<String> StorageObjectNames;
				// A listed name matches when the built path ends with it, ignoring case; for
				// example, x.XML matches b/storage/x.xml. The delete then uses the built path.
				_ft.ListDirectories(BucketId + "/storage", out StorageObjectNames);
				if ((StorageObjectNames != null) && (StorageObjectNames.Count > 0))
					foreach (String StorageObjectNameItem in StorageObjectNames)
						if (!String.IsNullOrEmpty(StorageObjectNameItem))
							if(xmlFile.ToLower().EndsWith(StorageObjectNameItem.ToLower()))
								_ft.DeleteFile(xmlFile);
							else if (temporaryFile.ToLower().EndsWith(StorageObjectNameItem.ToLower()))
								_ft.DeleteFile(temporaryFile);

				//upload new, try removing old again if need be
				try
				{
					// Only WebException is ignored here; any other exception goes to the outer
					// catch and gives false.
					_ft.DeleteFile(temporaryFile);
				} catch (WebException)
				{
				}
				// If the data upload fails, any partial data entry is removed before false is
				// returned.
				if (!_ft.UploadFile(temporaryFile, StorageObject.TemporaryFilePath))
				{
					try
					{
						_ft.DeleteFile(temporaryFile);
					} catch (WebException)
					{
					}
					return false;
				}

				//have to remove the xml now, because existence of xml means object is "ready"
				try
				{
					//double removes are fine
					_ft.DeleteFile(xmlFile);
				} catch (WebException)
				{
				}

				// The manifest text is staged in a local temporary file because UploadFile takes a
				// local source path.
				string tempFile = PathHelper.GetTempFileName();
                File.WriteAllText(tempFile, StorageObject.ToString());
				// If the manifest upload fails, both remote entries are removed so no data entry
				// is left without a manifest.
				if (!_ft.UploadFile(xmlFile, tempFile))
				{
					File.Delete(tempFile);
					try
					{
						//double removes are fine
						_ft.DeleteFile(xmlFile);
					} catch (WebException)
					{
					}
					try
					{
						_ft.DeleteFile(temporaryFile);
					} catch (WebException)
					{
					}
					return false;
				}
				File.Delete(tempFile);

				return true;
			}
			catch (Exception ex)
			{
				// Entries that were already uploaded remain when an unexpected exception lands
				// here.
				EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
				return false;
			}
		}

		public void GetObject(string BucketId, string StorageObjectId, out StorageObject StorageObject)
		{
			// The result stays null unless the manifest parses and both downloads succeed.
			StorageObject = null;
			String xmlFile = null;
			String temporaryFile = null;
			if (_ft == null)
				return;

			try
			{
				// Even reads go through CreateBucket, so asking for an object in an absent bucket
				// creates that bucket's folders.
				CreateBucket(BucketId);
                //make sure all paths exist first
				List<String> StorageObjectNames = null;
				_ft.ListDirectories(BucketId + "/storage", out StorageObjectNames);
				// Both names must be listed exactly as built; this check is case-sensitive, unlike
				// the deletes elsewhere.
				if ((StorageObjectNames != null) && StorageObjectNames.Contains(StorageObjectId + ".xml") && StorageObjectNames.Contains(StorageObjectId + ".file"))
				{
					if (GetFileRetry(BucketId + "/storage/" + StorageObjectId + ".xml", out xmlFile))
					{
						// On success TemporaryFilePath points at the downloaded data file, which
						// the caller then owns.
						StorageObject = StorageObject.FromString(File.ReadAllText(xmlFile));
						if (StorageObject != null)
						{
							if (GetFileRetry(BucketId + "/storage/" + StorageObjectId+ ".file", out temporaryFile))
							{
								StorageObject.TemporaryFilePath = temporaryFile;
							}
							else
							{
								StorageObject = null;
							}
						}
						else
						{
							EagleLog.Write("Failure reading file manifest: " + BucketId + "/storage/" + StorageObjectId + ".xml");
						}
						// The manifest copy is removed whether or not the data download worked.
						File.Delete(xmlFile);
					}
				}
				else
				{
					EagleLog.Write("Object not found in storage: " + BucketId + "/storage/" + StorageObjectId);
				}
			}
			catch (Exception ex)
			{
				EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
				// On an exception both temporary files are deleted, including a data file already
				// attached to the result.
				if (!string.IsNullOrEmpty(temporaryFile))
					File.Delete(temporaryFile);
				if (!string.IsNullOrEmpty(xmlFile))
					File.Delete(xmlFile);
				StorageObject = null;
			}
		}

		/// <summary>
		/// Downloads path to a fresh temporary file in up to three attempts. On failure tempFile
		/// holds the last temporary name tried, which callers check before deleting.
		/// </summary>
		private bool GetFileRetry(string path, out string tempFile)
		{
			tempFile = string.Empty;
			for (int i = 0; i < 3; i++)
			{
				// Each attempt uses a new temporary name, so a file from an earlier attempt is
				// never reused.
				tempFile = PathHelper.GetTempFileName();
				try
				{
					if (_ft.DownloadFile(path, tempFile))
						return true;
				}
				catch (Exception)
				{
					// Only a thrown download deletes its temporary file here.
					try
					{
						File.Delete(tempFile);
					}
					catch (Exception)
					{
					}
				}
				// Attempts are numbered from 1 in the log; for example, the second failure logs
				// Attempt 2 of 3.
				EagleLog.Write("Failure downloading file: " + path + ", Attempt " + (i+1) + " of 3");
				// The session is reset between attempts, and if either Disconnect or Connect fails
				// the remaining attempts are abandoned.
				if (!_ft.Disconnect())
					break;
				if (!_ft.Connect())
					break;
			}
			return false;
		}

		public void DeleteObject(string ServiceId, string StorageObjectId)
		{
			if (_ft == null)
				return;

			List<String> StorageObjectNames;
			// Listed names are compared ignoring case, but each delete uses StorageObjectId
			// exactly as passed.
			_ft.ListDirectories(ServiceId + "/storage", out StorageObjectNames);
			if (StorageObjectNames == null)
				return;

			foreach (String StorageObjectName in StorageObjectNames)
				if (StorageObjectName.ToLower() == StorageObjectId.ToLower() + ".xml")
					_ft.DeleteFile(ServiceId + "/storage/" + StorageObjectId + ".xml");
				else if (StorageObjectName.ToLower() == StorageObjectId.ToLower() + ".file")
					_ft.DeleteFile(ServiceId + "/storage/" + StorageObjectId + ".file");
		}

		/// <summary>
		/// Copies FileName from the remote root into the DataFolder folder under the product
		/// subfolder that PathHelper returns. Nothing happens unless both local folders exist and
		/// the root listing contains FileName exactly. An existing local copy is overwritten.
		/// </summary>
		public void GetNonObject(string DataFolder, string FileName)
		{
			if (_ft == null)
				return;

			if (!Directory.Exists(PathHelper.GetProductSubFolderPath(DataFolder)))
				return;

			if (!Directory.Exists(Path.Combine(PathHelper.GetProductSubFolderPath(DataFolder), DataFolder)))
				return;

			List<String> DirectoryPaths = null;
			_ft.ListDirectories("", out DirectoryPaths);
			if ((DirectoryPaths != null) && DirectoryPaths.Contains(FileName))
			{
				string tempFile = null;
				if (GetFileRetry(FileName, out tempFile))
				{
					// The destination joins DataFolder and FileName with a backslash inside the
					// second Path.Combine argument.
					string path = Path.Combine(PathHelper.GetProductSubFolderPath(DataFolder), DataFolder + "\\" + FileName);
					File.Copy(tempFile, path, true);
				}
				// The temporary download is removed whether or not the copy was made.
				if (File.Exists(tempFile))
				{
					File.Delete(tempFile);
				}
			}
		}
		#endregion
	}
}
