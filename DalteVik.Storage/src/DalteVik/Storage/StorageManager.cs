/*
 * Gives the rest of the application one entry point to persistent storage by forwarding every call
 * to a file-based IStorageSystem created in the constructor. Connect must succeed first, because
 * the backing system returns early or does nothing until it holds a file transfer object. Listing,
 * deletion and timestamp calls are passed straight through. Reading an object adds a check: the
 * downloaded data file is hashed and compared with the MD5 stored in the object's manifest, and a
 * file that doesn't match is deleted so no corrupted copy is handed back.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DalteVik.Helper;


namespace DalteVik.Storage
{
    /// <summary>
    /// This class is a facade to the rest of the application for dealing with storage.
    /// By "storage", we mean persistent, third-party storage, such as the cloud.
    /// </summary>
    public class StorageManager
    {
        /// <summary>
        /// Storage system being used.
        /// </summary>
        private IStorageSystem _ss = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public StorageManager()
        {
            // This is the only backing system used, and _ss is never reassigned afterwards, so it
            // stays non-null for the object's lifetime.
            _ss = new StorageSystemFileBased();
        }

        /// <summary>
        /// Connect.
        /// </summary>
        /// <returns>True if connection succeeds, false otherwise.</returns>
        public bool Connect()
        {
            // Returns true once the backing system holds a transfer object; calling it again keeps
            // the existing one.
            return _ss.Connect();
        }

        /// <summary>
        /// Disconnect.
        /// </summary>
        public bool Disconnect()
        {
            // Returns false if Connect never succeeded, since the backing system then has nothing
            // to close.
            return _ss.Disconnect();
        }

        /// <summary>
        /// List client buckets in storage.
        /// </summary>
        /// <param name="ClientBuckets">List to which bucket names will be added</param>
        public void ListClientBuckets(out List<string> ClientBuckets)
        {
            // The list is created first so callers get an empty list rather than null; the backing
            // call replaces it with its own list.
            ClientBuckets = new List<string>();

            // Only root folders whose names match the client- prefix are reported, because the
            // prefix is passed to the transfer layer's listing.
            if (_ss != null)
                _ss.ListBuckets(out ClientBuckets, "client-");
        }

        /// <summary>
        /// List objects names in bucket.
        /// </summary>
        /// <param name="BucketId">Bucket ID.</param>
        /// <param name="ObjectNames">List to which storage object names will be added</param>
        public void ListObjectNames(string BucketId, out List<string> ObjectNames)
        {
            // Names come from matching .xml and .file entries; the bucket-level entry with an
            // empty name is filtered out by the backing system.
            ObjectNames = new List<string>();

            if (_ss != null)
                _ss.ListObjectNames(BucketId, out ObjectNames);
        }

        /// <summary>
        /// List objects in bucket.
        /// </summary>
        /// <param name="BucketId">Bucket ID.</param>
        /// <param name="ObjectNames">List to which storage object names will be added</param>
        /// <param name="FileNames"></param>
        public void ListObjects(string BucketId, out List<KeyValuePair<string, DateTime>> ObjectNames, out List<string> FileNames)
        {
            // Each pair holds an object name and its newest timestamp marker time, or
            // DateTime.MinValue when it has none. The list ends with an empty-named pair for the
            // bucket-wide marker, and FileNames receives the raw storage folder listing.
            ObjectNames = new List<KeyValuePair<string, DateTime>>();

            FileNames = new List<string>();

            if (_ss != null)
                _ss.ListObjects(BucketId, out ObjectNames, out FileNames);
        }

        /// <summary>
        /// Put a storage object in storage.
        /// </summary>
        /// <param name="BucketId">Bucket ID, typically it's the service ID.</param>
        /// <param name="StorageObject">Storage object to be put in storage.</param>
        /// <returns>True if storage object is added, false otherwise.</returns>
        public bool PutStorageObject(string BucketId, StorageObject StorageObject)
        {
            // Returns false instead of throwing when no backing system is present; the backing
            // PutObject also reports upload failures as false.
            if (_ss != null)
                return _ss.PutObject(BucketId, StorageObject);
            else
                return false;
        }

        /// <summary>
        /// Get a storage object from storage.
        /// </summary>
        /// <param name="BucketId">Bucket ID, typically it's the service ID.</param>
        /// <param name="StorageObjectId">Storage object ID.</param>
        /// <returns>Storage object if it exists, null otherwise.</returns>
        public StorageObject GetStorageObject(string BucketId, string StorageObjectId)
        {
            string error = "";
            // Discards the error text. Callers that must tell a corrupt download from a missing
            // object use the three-argument overload.
            return GetStorageObject(BucketId, StorageObjectId, out error);
        }

        /// <summary>
        /// Get a storage object from storage.
        /// </summary>
        /// <param name="BucketId">Bucket ID, typically it's the service ID.</param>
        /// <param name="StorageObjectId">Storage object ID.</param>
        /// <returns>Storage object if it exists, null otherwise.</returns>
        public StorageObject GetStorageObject(string BucketId, string StorageObjectId, out string error)
        {
            StorageObject so = null;
            error = "";

            if (_ss != null)
                _ss.GetObject(BucketId, StorageObjectId, out so);

            if (so != null)
            {
                // A null result or a missing data file gives null with error left empty, so an
                // empty error means the object was not found or not downloaded.
                if (File.Exists(so.TemporaryFilePath))
                {
                    //validate MD5 hash
                    FileStream fs = File.OpenRead(so.TemporaryFilePath);

                    // The hash is taken over the whole temporary data file and compared with the
                    // MD5 that the manifest recorded at upload time.
                    if (HashHelper.VerifyMd5Hash(fs, so.StorageObjectMd5))
                    {                        
                        fs.Close();
                        // On success the temporary data file is kept; the caller owns it and
                        // reaches it through TemporaryFilePath.
                        return so;
                    }
                    else
                    {
                        DalteVik.Helper.EagleLog.Write("MD5 sum does not match.", DalteVik.Helper.EagleLog.LogEntryType.Information);
                        error = "Corrupted, try reloading.";

                        fs.Close();
                        // The corrupt copy is removed so it can't be reused, and the next call
                        // downloads it again.
                        File.Delete(so.TemporaryFilePath);
                    }
                }
            }

            return null;            
        }

        /// <summary>
        /// Delete a storage object from storage.
        /// </summary>
        /// <param name="BucketId">Bucket ID, typically it's the service ID.</param>
        /// <param name="StorageObjectId">Storage object ID.</param>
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

        /// <summary>
        /// Downloads a file from the store's root into a local data folder; the backing method
        /// skips the download unless the local folders already exist.
        /// </summary>
        public void GetNonObject(string DataFolder, string FileName)
        {
            if (_ss != null)
                _ss.GetNonObject(DataFolder, FileName);            
        }

        /// <summary>
        /// Writes or moves the timestamp marker for ObjectName, or for the whole bucket when
        /// ObjectName is empty. FileNames is searched for existing markers, so it must be the
        /// bucket's storage listing, such as the one ListObjects returns.
        /// </summary>
        public void PutTimeStamp(string BucketId, List<string> FileNames, string ObjectName, DateTime TimeStamp)
        {
            if (_ss != null)
                _ss.PutTimeStamp(BucketId, FileNames, ObjectName, TimeStamp);     
        }
    }
}
