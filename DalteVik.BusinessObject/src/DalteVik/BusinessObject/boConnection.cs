/*
 * Holds one connection record as twelve string attributes, each stored in the inherited Parameters
 * store under the integer of its Parameter enum member. ParsBeakion builds an instance from a
 * positional string array, while Load and FromString rebuild one from serialized business-object
 * text whose type must match Connection. Every property is a plain string pass-through, so no
 * value is validated or converted here.
 */
using System;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// All of the attributes of a connection
	/// </summary>
	public class boConnection : BaseBusinessObject<boConnection>
	{
		/// <summary>
		/// Parameters for the business object
		/// </summary>
		private enum Parameter
		{
			/// <summary>
			/// Each member's integer is the key handed to Parameters.Get and Parameters.Set, so
			/// renumbering a member makes its property read a different stored slot.
			/// </summary>
			Invalid									=  0,
			TerminalNumber												=  1,
			LockinStore													=  2,
			IpAddress										=  3,
			Description											=  4,
			LicensedForPointOfSale					=  5,
			LicensedForOfflinePointOfSale							=  6,
			LicensedForBusinessAdvisor												=  7,
			LicensedForLaserCatPartExpert														=  8,
			LicensedForEagleMobileInventoryMaintenance	=  9,
			LicensedForEagleAnalyticsCompass								=  10,
			ActivityCount				= 11,
			MultiStore							= 12
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
        public boConnection() : base(BusinessObjectType.Connection, 1, "CONNECTION")
		{
		}
        /// <summary>
        /// Maps values by position: index 0 goes to TerminalNumber through index 11 to MultiStore,
        /// so the array order must match the enum order shifted down by one. A null array or one
        /// shorter than 12 gives null, and elements past index 11 are ignored.
        /// </summary>
        public static boConnection ParsBeakion(string[] values)
        {
            if (values == null || values.Length < 12) return null;

            var result = new boConnection();
            result.TerminalNumber = values[0];
            result.LockinStore = values[1];
            result.IpAddress = values[2];
            result.Description = values[3];
            result.LicensedForPointOfSale = values[4];
            result.LicensedForOfflinePointOfSale = values[5];
            result.LicensedForBusinessAdvisor = values[6];
            result.LicensedForLaserCatPartExpert = values[7];
            result.LicensedForEagleMobileInventoryMaintenance = values[8];
            result.LicensedForEagleAnalyticsCompass = values[9];
            result.ActivityCount = values[10];
            result.MultiStore = values[11];

            // A record whose Description is exactly "-- Not in NTA --" and whose LockinStore is
            // null or empty is dropped. For example, values with index 1 empty and index 3 set to
            // that text return null, while the same text with a store in index 1 still returns the
            // object.
            if (result.Description == "-- Not in NTA --" && string.IsNullOrEmpty(result.LockinStore))
            {
                return null;
            }

            return result;
        }

		#region Properties
		public 	string				TerminalNumber
		{
			get
			{
				return (Parameters.Get((int)Parameter.TerminalNumber));
			}
			set
			{
				Parameters.Set((int)Parameter.TerminalNumber, value);
			}
		}
		public 	string				LockinStore
		{
			get
			{
				return (Parameters.Get((int)Parameter.LockinStore));
			}
			set
			{
				Parameters.Set((int)Parameter.LockinStore, value);
			}
		}
		
		public 	string				IpAddress
		{
			get
			{
				return (Parameters.Get((int)Parameter.IpAddress));
			}
			set
			{
				Parameters.Set((int)Parameter.IpAddress, value);
			}
		}
		
		public 	string				Description
		{
			get
			{
				return (Parameters.Get((int)Parameter.Description));
			}
			set
			{
				Parameters.Set((int)Parameter.Description, value);
			}
		}
		
		public 	string				LicensedForPointOfSale
		{
			get
			{
				return (Parameters.Get((int)Parameter.LicensedForPointOfSale));
			}
			set
			{
				Parameters.Set((int)Parameter.LicensedForPointOfSale, value);
			}
		}
				
		public 	string				LicensedForOfflinePointOfSale
		{
			get
			{
				return (Parameters.Get((int)Parameter.LicensedForOfflinePointOfSale));
			}
			set
			{
				Parameters.Set((int)Parameter.LicensedForOfflinePointOfSale, value);
			}
		}
		
		public 	string				LicensedForBusinessAdvisor
		{
			get
			{
				return (Parameters.Get((int)Parameter.LicensedForBusinessAdvisor));
			}
			set
			{
				Parameters.Set((int)Parameter.LicensedForBusinessAdvisor, value);
			}
		}
		
		public 	string				LicensedForLaserCatPartExpert
		{
			get
			{
				return (Parameters.Get((int)Parameter.LicensedForLaserCatPartExpert));
			}
			set
			{
				Parameters.Set((int)Parameter.LicensedForLaserCatPartExpert, value);
			}
		}
		
		public 	string				LicensedForEagleMobileInventoryMaintenance
		{
			get
			{
				return (Parameters.Get((int)Parameter.LicensedForEagleMobileInventoryMaintenance));
			}
			set
			{
				Parameters.Set((int)Parameter.LicensedForEagleMobileInventoryMaintenance, value);
			}
		}
		
		public 	string				LicensedForEagleAnalyticsCompass
		{
			get
			{
				return (Parameters.Get((int)Parameter.LicensedForEagleAnalyticsCompass));
			}
			set
			{
				Parameters.Set((int)Parameter.LicensedForEagleAnalyticsCompass, value);
			}
		}
		
        public string ActivityCount
		{
			get
			{
				return (Parameters.Get((int)Parameter.ActivityCount));
			}
			set
			{
				Parameters.Set((int)Parameter.ActivityCount, value);
			}
		}
        public string MultiStore
		{
			get
			{
				return (Parameters.Get((int)Parameter.MultiStore));
			}
			set
			{
				Parameters.Set((int)Parameter.MultiStore, value);
			}
		}
		#endregion

		/// <summary>
		/// Load it
		/// </summary>
		public bool Load(string DataFolder, string BucketId)
		{
			// Returns whatever FromString decides about the text that base.Load produced, so a
			// wrong-type or unparsable payload gives false.
			return FromString(base.Load(DataFolder, BucketId));
		}		
		
		/// <summary>
		/// Parses the text into an InternalBusinessObject and copies it in through LoadInternal
		/// only when parsing succeeded and its Type equals this object's Connection type. Otherwise
		/// the current values stay untouched and false is returned.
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
