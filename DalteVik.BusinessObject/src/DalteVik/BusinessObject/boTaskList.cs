using System;
using System.Collections.Generic;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// The task list
	/// </summary>
	public class boTaskList : BaseBusinessObjectCollection<boTaskList, boTaskListEntry>
	{
		/// <summary>
		/// Parameters for the business object
		/// </summary>
		private enum Parameter
		{
			Invalid							= 0,
		}

		public boTaskList() : base(BusinessObjectType.TaskList, 1, "The Task List")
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
