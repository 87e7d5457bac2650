/*
 * Carries a task-list message of three strings, Action, TaskListEntryString and StatusString, in
 * the inherited Parameters store keyed by the Parameter enum integers. Load and FromString rebuild
 * it from serialized text whose type is TaskListMessage.
 */
using System;
using System.Collections.Generic;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Task List Message
	/// </summary>
	public class boTaskListMessage : BaseBusinessObject<boTaskListMessage>
	{
		private enum Parameter
		{
			Invalid							= 0,
			Action							= 1,
			TaskListEntryString				= 2,
			StatusString					= 3,
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public boTaskListMessage() : base(BusinessObjectType.TaskListMessage, 1, "Task List Message")
		{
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
		
		/// <summary>
		/// The entry travels as opaque text; turning it into an entry object is left to callers.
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
		
		public string StatusString
		{
			get
			{
				return Parameters.Get((int)Parameter.StatusString);
			}
			set
			{
				Parameters.Set((int)Parameter.StatusString, value);
			}
		}
	
		/// <summary>
		/// Load it
		/// </summary>
		public bool Load(string DataFolder, string BucketId)
		{
			return FromString(base.Load(DataFolder, BucketId));
		}
		
		/// <summary>
		/// Any unparsable or wrong-type text returns false and leaves current values unchanged.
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
