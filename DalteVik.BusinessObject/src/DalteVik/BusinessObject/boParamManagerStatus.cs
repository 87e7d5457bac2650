/*
 * Carries three string parameters, ManagerId, Result and Status, in the inherited Parameters store
 * keyed by the Parameter enum integers. Load and FromString restore them from serialized text only
 * when its type matches the type passed to the base constructor.
 */
using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Parameters for manager status
	/// </summary>
	public class boParamManagerStatus : BaseBusinessObject<boParamManagerStatus>
	{
		/// <summary>
		/// Parameters for the business object
		/// </summary>
		private enum Parameter
		{
			Invalid							= 0,
			ManagerId						= 1,
			Result							= 2,
			Status							= 3,
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public boParamManagerStatus() : base(BusinessObjectType.ParamClientStatus, 1, "Parameters for Manager Status")
		{
		}
			
		public string ManagerId
		{
			get
			{
				return Parameters.Get((int)Parameter.ManagerId);
			}
			set
			{
				Parameters.Set((int)Parameter.ManagerId, value);
			}
		}
		
		public string Result
		{
			get
			{
				return Parameters.Get((int)Parameter.Result);
			}
			set
			{
				Parameters.Set((int)Parameter.Result, value);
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

		/// <summary>
		/// Load it
		/// </summary>
		public bool Load(string DataFolder, string BucketId)
		{
			return FromString(base.Load(DataFolder, BucketId));
		}
		
		/// <summary>
		/// Rejects text that does not parse or whose Type differs from this object's Type,
		/// returning false without loading anything. On a match, LoadInternal copies the parsed
		/// values in.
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
