/*
 * Forwards every call to a single IStorageSystem back end, a StorageSystemFileBased created in the
 * constructor. The list methods fill their out parameters with empty lists first, and the back
 * end's own out assignment then replaces them. GetStorageObject also checks integrity: it hashes
 * the object's temporary file and compares the result with the stored MD5. On a mismatch it
 * deletes the file and returns null along with an error text.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DalteVik.Helper;

namespace DalteVik.Storage
{
	public class StorageManager
	{
		#region Member Properties
		/// <summary>
		/// Set once in the constructor; the null checks in the methods below skip the call when it
		/// is unset.
		/// </summary>
		private IStorageSystem _ss = null;
		#endregion

		#region Constructors
		public StorageManager()
		{
		    _ss = new StorageSystemFileBased();
		}
		#endregion

		#region Public Methods
		public bool Connect()
		{
			return _ss.Connect();
		}

		public bool Disconnect()
		{
			return _ss.Disconnect();
		}

		public void ListClientBuckets(out List<string> ClientBuckets)
		{
			// C# requires an out parameter to be assigned before return, so this covers the case
			// where _ss is null.
			ClientBuckets = new List<string>();

			// Asks only for buckets whose names begin with "client-".
			if (_ss != null)
				_ss.ListBuckets(out ClientBuckets, "client-");
		}

		public void ListObjectNames(string BucketId, out List<string> ObjectNames)
		{
			ObjectNames = new List<string>();

			if (_ss != null)
				_ss.ListObjectNames(BucketId, out ObjectNames);
		}

		public void ListObjects(string BucketId, out List<KeyValuePair<string,DateTime>> ObjectNames, out List<string> FileNames)
		{
			ObjectNames = new List<KeyValuePair<string,DateTime>>();
			FileNames = new List<string>();

			if (_ss != null)
				_ss.ListObjects(BucketId, out ObjectNames, out FileNames);
		}

		public bool PutStorageObject(string BucketId, StorageObject StorageObject)
		{
			if (_ss != null)
				return _ss.PutObject(BucketId, StorageObject);
			// Without a back end, nothing is stored and the result is false.
			return false;
		}

		public StorageObject GetStorageObject(string BucketId, string StorageObjectId)
		{
			string error = "";
			// The error text is discarded, so callers of this overload see only null on failure.
			return GetStorageObject(BucketId, StorageObjectId, out error);
		}

		public StorageObject GetStorageObject(string BucketId, string StorageObjectId, out string error)
		{
			StorageObject StorageObject = null;

			error = "";
			if (_ss != null)
				_ss.GetObject(BucketId, StorageObjectId, out StorageObject);

			// Null here means either no back end or an object that was not found. If the temporary
			// file does not exist, the method also falls through to null, with the error left
			// empty.
			if (StorageObject != null)
			{
				if (File.Exists(StorageObject.TemporaryFilePath))
				{
					FileStream fs = File.OpenRead(StorageObject.TemporaryFilePath);
					// The hash of the local file must equal the value held in StorageObjectMd5.
					if (HashHelper.VerifyMd5Hash(fs, StorageObject.StorageObjectMd5))
					{
						fs.Close();
						return StorageObject;
					}
					else
					{
						EagleLog.Write("MD5 sum does not match.");
						error = "Corrupted, try reloading.";
						fs.Close();
						// The stream is closed first so the file is no longer open when it is
						// deleted. The bad copy is then removed and null is returned.
						File.Delete(StorageObject.TemporaryFilePath);
					}
				}
			}
			return null;
		}

		public void DeleteStorageObject(string BucketId, string StorageObjectId)
		{
			if (_ss != null)
				_ss.DeleteObject(BucketId, StorageObjectId);
		}


		public void DeleteBucket(string BucketId)
		{
			if (_ss != null)
				_ss.DeleteBucket(BucketId);
		}

		public void GetNonObject(string DataFolder, string FileName)
		{
			if (_ss != null)
				_ss.GetNonObject(DataFolder, FileName);
		}

		public void PutTimeStamp(string BucketId, List<string> FileNames, string ObjectName, DateTime TimeStamp)
		{
			if (_ss != null)
				_ss.PutTimeStamp(BucketId, FileNames, ObjectName, TimeStamp);
		}
		#endregion
	}
}
