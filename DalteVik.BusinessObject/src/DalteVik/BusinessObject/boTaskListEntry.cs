/*
 * Represents one scheduled task in a task list, stored as text in the inherited Parameters store
 * under the Parameter enum integers. Enum properties save their number and read back Invalid for
 * missing or unknown numbers, flags save "True"/"False", and dates go through DateTimeHelper. The
 * schedule object, the state object and the dependency list are nested serialized objects rebuilt
 * fresh on every get. Load and FromString restore the entry from serialized text of type
 * TaskListEntry.
 */
using System;
using System.Collections.Generic;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// All of the attributes of a task list entry
	/// </summary>
	public class boTaskListEntry : BaseBusinessObject<boTaskListEntry>
	{
		/// <summary>
		/// Parameters for the business object
		/// </summary>
		private enum Parameter
		{
			/// <summary>
			/// No member uses 8. Each integer is the storage key for its property, so renumbering
			/// would make saved entries read into the wrong properties.
			/// </summary>
			Invalid							= 0,
			TaskName						= 1,
			ScheduleObject					= 2,
			StateObject						= 3,
			Enabled							= 4,
			PendingAction					= 5,
			CustomAction					= 6,
			ParameterObjectString			= 7,
			CurrentState					= 9,
			TaskType						= 10,
			DependsOnTaskListEntries		= 11,
			StatusString					= 12,
			LastRunDateTime					= 13,
			OriginalDateTime				= 14,
			Retry							= 15,
			DateAdded						= 16,
		}
		/// <summary>
		/// CurrentStateEnum, PendingActionEnum and TaskTypeEnum are all persisted as their integer
		/// text, so their numbers must not change.
		/// </summary>
		public enum CurrentStateEnum
		{
			Invalid = 0,
			Disabled = 1,
			Scheduled = 2,
			Running = 3,
			Inactive = 4,
			InProcess = 5,
			Stopped = 6,
			NonScheduled = 7,
			Ran = 8,
			Error = 9,
			Ready = 10,
		};		
		public enum PendingActionEnum
		{
			Invalid = 0,
			None = 1,
			Start = 2,
			Stop = 3,
		};
		public enum TaskTypeEnum
		{
			Invalid = 0,
			Client = 1,
			Master = 2,
			Transient = 3,
			User = 4,
			Internal = 5,
			System = 6,
			Takeover = 7,
			Disabled = 8,
		};		

		/// <summary>
		/// Constructor
		/// </summary>
		public boTaskListEntry() : base(BusinessObjectType.TaskListEntry, 1, "Task List Entry")
		{
		}
			
		/// <summary>
		/// TaskName
		/// </summary>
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
		
		public CurrentStateEnum CurrentState
		{
			get
			{
				// int.TryParse leaves 0 on failure, so missing text reads as Invalid. A stored "3"
				// reads as Running, and an undefined number such as "42" also reads as Invalid.
				int returnValue = 0;
				int.TryParse(Parameters.Get((int)Parameter.CurrentState), out returnValue);
				if (Enum.IsDefined(typeof(CurrentStateEnum), returnValue))
				{
					return ((CurrentStateEnum)returnValue);
				}
				return (CurrentStateEnum.Invalid);
			}
			set
			{
				Parameters.Set((int)Parameter.CurrentState, ((int)value).ToString());
			}
		}
				
        /// <summary>
        /// CustomAction
        /// </summary>
        public string CustomAction
        {
            get
            {
                return Parameters.Get((int)Parameter.CustomAction);
            }
            set
            {
                Parameters.Set((int)Parameter.CustomAction, value);
            }
        }

		/// <summary>
		/// ScheduleObject
		/// </summary>
		public boTaskListSchedule GetScheduleObject()
		{
			// The result of FromString is ignored, so when no schedule is stored or the text is
			// rejected, the caller still gets a new, unloaded schedule object rather than null.
			boTaskListSchedule boTLS = new boTaskListSchedule();
			boTLS.FromString(Parameters.Get((int)Parameter.ScheduleObject));
			return (boTLS);
		}
		public void SetScheduleObject(boTaskListSchedule value)
		{
			// A null schedule is ignored, which leaves the previously stored schedule in place.
			if (value != null)
			{
				Parameters.Set((int)Parameter.ScheduleObject, value.ToString());
			}
		}

		/// <summary>
		/// StateObject
		/// </summary>
		public boTaskListState GetStateObject()
		{
			boTaskListState boTLS = new boTaskListState();
			boTLS.FromString(Parameters.Get((int)Parameter.StateObject));
			return(boTLS);
		}
		public void SetStateObject(boTaskListState value)
		{
			// Unlike SetScheduleObject, there is no null check here, so value must be non-null.
			Parameters.Set((int)Parameter.StateObject, value.ToString());
		}

		public string ParameterObjectString
		{
			get
			{
				return Parameters.Get((int)Parameter.ParameterObjectString);
			}
			set
			{
				Parameters.Set((int)Parameter.ParameterObjectString, value);
			}
		}

		/// <summary>
		/// Enabled
		/// </summary>
		public bool Enabled
		{
			get
			{
				bool result = false;
				Boolean.TryParse(Parameters.Get((int)Parameter.Enabled), out result);
				return (result);
			}
			set
			{
				Parameters.Set((int)Parameter.Enabled, value.ToString());
			}
		}
		
        /// <summary>
        /// Uses the same number-as-text scheme: "2" reads as Start, and missing or undefined text
        /// reads as Invalid, which is distinct from None.
        /// </summary>
        public PendingActionEnum PendingAction
		{
			get
			{
				int returnValue = 0;
				int.TryParse(Parameters.Get((int)Parameter.PendingAction), out returnValue);
				if (Enum.IsDefined(typeof(PendingActionEnum), returnValue))
				{
					return ((PendingActionEnum)returnValue);
				}
				return (PendingActionEnum.Invalid);
			}
			set
			{
				Parameters.Set((int)Parameter.PendingAction, ((int)value).ToString());
			}
		}

		/// <summary>
		/// LastRunDateTime
		/// </summary>
		public DateTime LastRunDateTime
		{
			get
			{
				// LastRunDateTime and OriginalDateTime pass DateTime.MaxValue as the second
				// argument to DeserializeDateTime.
				return(DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.LastRunDateTime), DateTime.MaxValue));
			}
			set
			{
				Parameters.Set((int)Parameter.LastRunDateTime, DateTimeHelper.SerializeDateTime(value));
			}
		}

		/// <summary>
		/// Original Scheduled DateTime
		/// </summary>
		public DateTime OriginalDateTime
		{
			get
			{
				return(DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.OriginalDateTime), DateTime.MaxValue));
			}
			set
			{
				Parameters.Set((int)Parameter.OriginalDateTime, DateTimeHelper.SerializeDateTime(value));
			}
		}

		/// <summary>
		/// Date Added
		/// </summary>
		public DateTime DateAdded
		{
			get
			{
				// Unlike the other date properties, this one passes DateTime.Now as the second
				// argument to DeserializeDateTime.
				return(DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.DateAdded), DateTime.Now));
			}
			set
			{
				Parameters.Set((int)Parameter.DateAdded, DateTimeHelper.SerializeDateTime(value));
			}
		}

		/// <summary>
		/// TaskType
		/// </summary>
		public TaskTypeEnum TaskType
		{
			get
			{
				int returnValue = 0;
				int.TryParse(Parameters.Get((int)Parameter.TaskType), out returnValue);
				if (Enum.IsDefined(typeof(TaskTypeEnum), returnValue))
				{
					return ((TaskTypeEnum)returnValue);
				}
				return (TaskTypeEnum.Invalid);
			}
			set
			{
				Parameters.Set((int)Parameter.TaskType, ((int)value).ToString());
			}
		}
		
		/// <summary>
		/// Dependency List
		/// </summary>
		public List<boTaskListEntry> DependsOnTaskListEntries
		{
			get
			{
				// The whole dependency list, including each nested entry, is serialized into this
				// one parameter. The getter returns a new list each time, so changes to it are
				// stored only by assigning it back.
				SerializerHelper<List<boTaskListEntry>> ser = new SerializerHelper<List<boTaskListEntry>>();
				return (ser.ToObject(Parameters.Get((int)Parameter.DependsOnTaskListEntries)));
			}
			set
			{
				SerializerHelper<List<boTaskListEntry>> ser = new SerializerHelper<List<boTaskListEntry>>();
				Parameters.Set((int)Parameter.DependsOnTaskListEntries, ser.ToXml(value));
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
		/// Retry
		/// </summary>
		public bool Retry
		{
			get
			{
				bool result = false;
				// Missing or non-boolean text reads as false.
				Boolean.TryParse(Parameters.Get((int)Parameter.Retry), out result);
				return (result);
			}
			set
			{
				Parameters.Set((int)Parameter.Retry, value.ToString());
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
		/// Loads only text that parses and whose Type equals TaskListEntry; otherwise it returns
		/// false without changing the entry.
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
