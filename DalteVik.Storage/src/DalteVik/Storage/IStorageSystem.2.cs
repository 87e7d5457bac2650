/*
 * Defines the contract for a storage back end that keeps named objects in buckets identified by
 * strings. It covers connecting and disconnecting, listing buckets by name prefix, creating and
 * deleting buckets, and listing, putting, getting and deleting objects.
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
        /// Fills two separate out lists: pairs of a string with a DateTime, and a list of file
        /// names.
        /// </summary>
        void ListObjects(string BucketId, out List<KeyValuePair<String, DateTime>> StorageObjects, out List<String> FileNames);
		void ListObjectNames(string BucketId, out List<string> StorageObjectNames);
		bool PutObject(string BucketId, StorageObject StorageObject);
		void GetObject(string BucketId, string StorageObjectId, out StorageObject StorageObject);
		void DeleteObject(string BucketId, string StorageObjectId);

		void GetNonObject(string DataFolder, string FileName);

        bool PutTimeStamp(string BucketId, List<string> FileNames, string ObjectName, DateTime TimeStamp);
    }
}
