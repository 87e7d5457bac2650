/*
 * Describes one install job as typed properties over the inherited string-keyed Parameters store.
 * Strings pass straight through, while dates, flags, a delay and a station list are converted to
 * and from text on each access. Nothing is cached, so every get re-parses the stored text and
 * every set overwrites it. Load and FromString restore the whole object from serialized text of
 * type ParamZetupInstall.
 */
using System;
using System.Collections.Generic;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Parameters for an install
	/// </summary>
	public class boParamZetupInstall : BaseBusinessObject<boParamZetupInstall>
	{
		private enum Parameter
		{
			/// <summary>
			/// No member uses 2. The numbers are the keys into Parameters, so they must stay as
			/// they are for stored objects to read back into the same properties.
			/// </summary>
			Invalid							= 0,
			TaskId							= 1,
			ProductName						= 3,
			FileName						= 4,
            Version							= 5,
			Status							= 6,
			ScheduledStart					= 7,
			WaitForInactivity				= 8,
            InactivityDelay					= 9,
			WaitForRunning					= 10,
			InitialReboot					= 11,
			TargetStations					= 12,
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public boParamZetupInstall() : base(BusinessObjectType.ParamZetupInstall, 1, "Parameters for Zetup Install")
		{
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
		
		public string ProductName
		{
			get
			{
				return Parameters.Get((int)Parameter.ProductName);
			}
			set
			{
				Parameters.Set((int)Parameter.ProductName, value);
			}
		}
		
		public string FileName
		{
			get
			{
				return Parameters.Get((int)Parameter.FileName);
			}
			set
			{
				Parameters.Set((int)Parameter.FileName, value);
			}
		}
		
		public string Version
		{
			get
			{
				return Parameters.Get((int)Parameter.Version);
			}
			set
			{
				Parameters.Set((int)Parameter.Version, value);
			}
		}
		
		public string Status
		{
			get
			{
				return Parameters.Get((int)Parameter.Status);
			}
			set
			{
				Parameters.Set((int)Parameter.Status, value);
			}
		}
		
		public DateTime ScheduledStart
		{
			get
			{
				// Passes DateTime.MaxValue as the second argument to DeserializeDateTime, and the
				// setter writes through the matching SerializeDateTime so values round-trip
				// through that helper.
				return(DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.ScheduledStart), DateTime.MaxValue));
			}
			set
			{
				Parameters.Set((int)Parameter.ScheduledStart, DateTimeHelper.SerializeDateTime(value));
			}
		}
		
		public bool WaitForInactivity
		{
			get
			{
				bool result = false;
				// Boolean.TryParse accepts the "True"/"False" text the setter writes, and any
				// missing or other text reads as false.
				Boolean.TryParse(Parameters.Get((int)Parameter.WaitForInactivity), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.WaitForInactivity, value.ToString());
			}
		}
		
		public TimeSpan InactivityDelay
		{
			get
			{
				// TryParse overwrites this initial value on failure, so a missing or unparsable
				// delay reads as TimeSpan.Zero, not MaxValue. The setter's TimeSpan.ToString
				// output parses back unchanged.
				TimeSpan result = TimeSpan.MaxValue;
				TimeSpan.TryParse(Parameters.Get((int)Parameter.InactivityDelay), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.InactivityDelay, value.ToString());
			}
		}
		
		public bool WaitForRunning
		{
			get
			{
				bool result = false;
				Boolean.TryParse(Parameters.Get((int)Parameter.WaitForRunning), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.WaitForRunning, value.ToString());
			}
		}
		
		public bool InitialReboot
		{
			get
			{
				bool result = false;
				Boolean.TryParse(Parameters.Get((int)Parameter.InitialReboot), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.InitialReboot, value.ToString());
			}
		}
		
		/// <summary>
		/// Each call deserializes a new list from the stored XML, so edits to the returned list are
		/// not saved until SetTargetStations is called with it.
		/// </summary>
		public List<string> GetTargetStations()
		{
			SerializerHelper<List<string>> ser = new SerializerHelper<List<string>>();
			return(ser.ToObject(Parameters.Get((int)Parameter.TargetStations)));
		}
		
		public void SetTargetStations(List<string> value)
		{
			SerializerHelper<List<string>> ser = new SerializerHelper<List<string>>();
			Parameters.Set((int)Parameter.TargetStations, ser.ToXml(value));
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
