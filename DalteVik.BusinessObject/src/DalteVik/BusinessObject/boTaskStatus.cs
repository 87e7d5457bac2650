/*
 * Reports one client's status for one task: ClientId, TaskId, Status and Timestamp as plain
 * strings plus a DownloadComplete flag, all kept as text in the inherited Parameters store. Load
 * and FromString rebuild the object from serialized text of type TaskStatus.
 */
using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Task Status
	/// </summary>
	public class boTaskStatus : BaseBusinessObject<boTaskStatus>
	{
		private enum Parameter
		{
			Invalid							= 0,
			ClientId						= 1,
			TaskId							= 2,
			Status							= 3,
			Timestamp						= 4,
			DownloadComplete				= 5,
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public boTaskStatus() : base(BusinessObjectType.TaskStatus, 1, "Task Status")
		{
		}
			
		/// <summary>
		/// ClientId
		/// </summary>
		public string ClientId
		{
			get
			{
				return Parameters.Get((int)Parameter.ClientId);
			}
			set
			{
				Parameters.Set((int)Parameter.ClientId, value);
			}
		}
		
		/// <summary>
		/// Task Id
		/// </summary>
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
		/// Task Status
		/// </summary>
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
		
		/// <summary>
		/// Date and Time of Latest Status
		/// </summary>
		public string Timestamp
		{
			// Kept as unparsed text with no date conversion, so callers must agree on its format.
			get
			{
				return Parameters.Get((int)Parameter.Timestamp);
			}
			set
			{
				Parameters.Set((int)Parameter.Timestamp, value);
			}
		}

		/// <summary>
		/// Download has completed
		/// </summary>
		public bool DownloadComplete
		{
			get
			{
				// The setter stores "True" or "False". A missing or unparsable value reads as
				// false, so absence means the download is not complete.
				bool result = false;
				Boolean.TryParse(Parameters.Get((int)Parameter.DownloadComplete), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.DownloadComplete, value.ToString());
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
		/// Accepts the text only when it parses and its Type equals TaskStatus; otherwise false is
		/// returned and nothing is loaded.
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
