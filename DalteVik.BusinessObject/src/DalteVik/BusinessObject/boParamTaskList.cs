/*
 * Carries the parameters of a task-list request as five plain strings, TaskName, Action, TaskId,
 * TaskListEntryString and ScheduleString, stored in the inherited Parameters store under the
 * Parameter enum integers. Load fetches serialized text from storage, and FromString accepts it
 * only if its type is ParamTaskList.
 */
using System;
using System.Collections.Generic;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Parameters for the task list
	/// </summary>
	public class boParamTaskList : BaseBusinessObject<boParamTaskList>
	{
		/// <summary>
		/// Parameters for the business object
		/// </summary>
		private enum Parameter
		{
			/// <summary>
			/// These integers are the storage keys for the properties below, so changing one makes
			/// saved objects load into a different property.
			/// </summary>
			Invalid							= 0,
			TaskName						= 1,
			Action							= 2,
			TaskId							= 3,
			TaskListEntryString				= 4,
			ScheduleString					= 5,
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public boParamTaskList() : base(BusinessObjectType.ParamTaskList, 1, "Parameters for Task List")
		{
		}
			
		public string TaskName
		{
			get
			{
				return Parameters.Get((int)Parameter.TaskName);
			}
			set
			{
				Parameters.Set((int)Parameter.TaskName, value);
			}
		}
		
		public string Action
		{
			get
			{
				return Parameters.Get((int)Parameter.Action);
			}
			set
			{
				Parameters.Set((int)Parameter.Action, value);
			}
		}
		
		public string TaskId
		{
			get
			{
				return Parameters.Get((int)Parameter.TaskId);
			}
			set
			{
				Parameters.Set((int)Parameter.TaskId, value);
			}
		}
		
		/// <summary>
		/// Holds whatever text the caller supplies, unparsed; turning it into an entry object
		/// happens outside this class.
		/// </summary>
		public string TaskListEntryString
		{
			get
			{
				return Parameters.Get((int)Parameter.TaskListEntryString);
			}
			set
			{
				Parameters.Set((int)Parameter.TaskListEntryString, value);
			}
		}
		
		public string ScheduleString
		{
			get
			{
				return Parameters.Get((int)Parameter.ScheduleString);
			}
			set
			{
				Parameters.Set((int)Parameter.ScheduleString, value);
			}
		}

		/// <summary>
		/// Load it
		/// </summary>
		public bool Load(string DataFolder, string BucketId)
		{
			return FromString(base.Load(DataFolder, BucketId));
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
