/*
 * Carries a queue id and a synchronize action as string parameters keyed by the Parameter enum
 * integers. The action is exposed as QueueSynchronizeActionEnum and stored as its number.
 */
using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Queue SynchronizeAction
	/// </summary>
	public class boParamQueueSync : BaseBusinessObject<boParamQueueSync>
	{
		private enum Parameter
		{
			Invalid							= 0,
			QueueId							= 1,
			SynchronizeAction				= 2,
		}
		public enum QueueSynchronizeActionEnum
		{
			Invalid = 0,
			Client = 1,
			Manager = 2,
		};		

		/// <summary>
		/// Constructor
		/// </summary>
		public boParamQueueSync() : base(BusinessObjectType.ParamQueueSync, 1, "Parameters for Queue Sync")
		{
		}
			
		public string QueueId
		{
			get
			{
				return Parameters.Get((int)Parameter.QueueId);
			}
			set
			{
				Parameters.Set((int)Parameter.QueueId, value);
			}
		}
				
		/// <summary>
		/// The setter writes the enum's number as text and the getter reverses it. A stored "2"
		/// reads back as Manager, while a missing, non-numeric or undefined value such as "5" reads
		/// as Invalid, because int.TryParse leaves 0 on failure and IsDefined rejects unknown
		/// numbers.
		/// </summary>
		public QueueSynchronizeActionEnum SynchronizeAction
		{
			get
			{
				int returnValue = 0;
				int.TryParse(Parameters.Get((int)Parameter.SynchronizeAction), out returnValue);
				if (Enum.IsDefined(typeof(QueueSynchronizeActionEnum), returnValue))
				{
					return ((QueueSynchronizeActionEnum)returnValue);
				}
				return (QueueSynchronizeActionEnum.Invalid);
			}
			set
			{
				Parameters.Set((int)Parameter.SynchronizeAction, ((int)value).ToString());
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
