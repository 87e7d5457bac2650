/*
 * Defines the operations StorageManager calls on a backing store: connecting, listing and managing
 * buckets, storing and fetching objects with their manifests, copying loose files into local
 * folders, and keeping timestamp markers.
 */
using System;
using System.Collections.Generic;


namespace DalteVik.Storage
{
    public interface IStorageSystem
    {
        bool Connect();

        bool Disconnect();

        void ListBuckets(out List<string> BucketIds, string BucketNamePrefix);

        void CreateBucket(string BucketId);

        void DeleteBucket(string BucketId);

        /// <summary>
        /// Each pair is an object name with its newest timestamp, and FileNames returns the raw
        /// storage listing.
        /// </summary>
        void ListObjects(string BucketId, out List<KeyValuePair<string, DateTime>> StorageObjects, out List<string> FileNames);

        void ListObjectNames(string BucketId, out List<string> StorageObjectNames);

        bool PutObject(string BucketId, StorageObject StorageObject);

        void GetObject(string BucketId, string StorageObjectId, out StorageObject StorageObject);

        void DeleteObject(string BucketId, string StorageObjectId);   
     
        void GetNonObject(string DataFolder, string FileName);

        bool PutTimeStamp(string BucketId, List<string> FileNames, string ObjectName, DateTime TimeStamp);
    }
}
