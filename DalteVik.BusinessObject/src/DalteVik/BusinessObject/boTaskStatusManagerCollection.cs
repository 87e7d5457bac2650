using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// A collection of task status collections
	/// </summary>
	public class boTaskStatusManagerCollection : BaseBusinessObjectCollection<boTaskStatusManagerCollection, boTaskStatusCollection>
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
		public boTaskStatusManagerCollection() : base(BusinessObjectType.TaskStatusCollection, 1, "Task Status Manager Collection")
		{
		}

		/// <summary>
		/// Load it
		/// </summary>
		public bool Load(string DataFolder, string BucketId)
		{
			return FromString(base.Load(DataFolder, BucketId));
		}
		
		/// <summary>
		/// Save it
		/// </summary>
		public bool Save(string DataFolder, string BucketId)
		{
			return base.Save(DataFolder, BucketId);
		}					
		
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
