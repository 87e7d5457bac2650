using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// A collection of task statuses
	/// </summary>
	public class boTaskStatusCollection : BaseBusinessObjectCollection<boTaskStatusCollection, boTaskStatus>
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
		public boTaskStatusCollection() : base(BusinessObjectType.TaskStatusCollection, 1, "Task Status Collection")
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
