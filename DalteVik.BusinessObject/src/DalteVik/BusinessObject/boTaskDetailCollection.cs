using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// A collection of task details
	/// </summary>
	public class boTaskDetailCollection : BaseBusinessObjectCollection<boTaskDetailCollection, boTaskDetail>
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
		public boTaskDetailCollection() : base(BusinessObjectType.TaskDetailCollection, 1, "Task Detail Collection")
		{
		}
		/// <summary>
		/// Load it
		/// </summary>
		public bool Load(string DataFolder, string BucketId)
		{
			string TaskDetailCollectionXml = base.Load(DataFolder, BucketId);
			if (string.IsNullOrEmpty(TaskDetailCollectionXml))
			{
				System.Threading.Thread.Sleep(1000);
				TaskDetailCollectionXml = base.Load(DataFolder, BucketId);
			}
			return FromString(TaskDetailCollectionXml);
		}
		
		/// <summary>
		/// Save it
		/// </summary>
		public bool Save(string DataFolder, string BucketId)
		{
			bool result = false;
			result = base.Save(DataFolder, BucketId);
			if (!result)
			{
				// Retry once
				result = base.Save(DataFolder, BucketId);
			}
			return(result);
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
