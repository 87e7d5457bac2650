/*
 * Holds a persisted collection of connection objects and adds load, save and delete wrappers over
 * the base collection class, plus a type check on incoming serialized text.
 */
using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// A collection of connections
	/// </summary>
	public class boConnectionCollection : BaseBusinessObjectCollection<boConnectionCollection, boConnection>
	{
		/// <summary>
		/// Parameters for the business object
		/// </summary>
		private enum Parameter
		{
			Invalid							= 0
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public boConnectionCollection() : base(BusinessObjectType.ConnectionCollection, 1, "CONNECTION Collection")
		{
		}
		
		/// <summary>
		/// Does the same as the parameterless constructor but also stamps the given InstanceId onto
		/// BusinessObjectDetail before any load or save.
		/// </summary>
		public boConnectionCollection(string InstanceId) : base(BusinessObjectType.ConnectionCollection, 1, "CONNECTION Collection")
		{
			BusinessObjectDetail.InstanceId = InstanceId;
		}

		/// <summary>
		/// This convenience overload discards the file timestamp reported by the three-argument
		/// Load.
		/// </summary>
		public bool Load(string DataFolder, string BucketId)
		{
			string FileDateTime = null;
			return Load(DataFolder, BucketId, out FileDateTime);
		}

		/// <summary>
		/// Load it
		/// </summary>
		public bool Load(string DataFolder, string BucketId, out string FileDateTime)
		{
			FileDateTime = null;
			// FileDateTime is filled by base.Load even when the text later fails the type check in
			// FromString.
			string ClientStatusCollectionXml = base.Load(DataFolder, BucketId, out FileDateTime);
			return FromString(ClientStatusCollectionXml);
		}
		
		/// <summary>
		/// Load it
		/// </summary>
		public bool LoadFile(string file)
		{	
			return FromString(base.LoadFile(file));
		}
		
		/// <summary>
		/// Save it
		/// </summary>
		public bool Save(string DataFolder, string BucketId)
		{
			return base.Save(DataFolder, BucketId);
		}					
		
		/// <summary>
		/// Delete it
		/// </summary>
		public void Delete(string DataFolder, string BucketId)
		{
			base.Delete(DataFolder, BucketId);
		}					
		
		/// <summary>
		/// Accepts the text only when it parses and its Type is ConnectionCollection. Otherwise it
		/// returns false and leaves the current contents unchanged.
		/// </summary>
		public bool FromString(string BusinessObjectXml)
		{	
			InternalBusinessObject ibo = InternalBusinessObject.FromString(BusinessObjectXml);
			if (ibo == null || ibo.Type != (int)Type)
			{
				return false;
			}
				
			LoadInternal(ibo);
			
			return true;
		}			
	}
}
