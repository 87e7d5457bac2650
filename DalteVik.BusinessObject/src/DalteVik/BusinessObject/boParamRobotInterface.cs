/*
 * Holds three string parameters, Status, Result and FieldDictionary, each read and written through
 * the inherited Parameters store under its Parameter enum integer, with no parsing or validation.
 */
using System;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Parameters for the robot interface
	/// </summary>
	public class boParamRobotInterface : BaseBusinessObject<boParamRobotInterface>
	{
		/// <summary>
		/// Parameters for the business object
		/// </summary>
		private enum Parameter
		{
			Invalid							= 0,
			Status							= 1,
			Result							= 2,
			FieldDictionary					= 3,
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public boParamRobotInterface() : base(BusinessObjectType.ParamRobotInterface, 1, "Parameters for Robot Interface")
		{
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

		/// <summary>
		/// Kept as one opaque string; any structure inside it is left to callers to interpret.
		/// </summary>
		public string FieldDictionary
		{
			get
			{
				return Parameters.Get((int)Parameter.FieldDictionary);
			}
			set
			{
				Parameters.Set((int)Parameter.FieldDictionary, value);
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
		/// Parses the text and loads it only when it parses and its Type equals
		/// ParamRobotInterface. Any other input returns false and leaves existing values as they
		/// were.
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
