/*
 * Records the state of one update task, such as file, version, and download and install progress,
 * as typed views over the inherited Parameters store. UpdateType and ProductName depend on each
 * other: the type comes from its stored number or, failing that, from the stored product text, and
 * the product name is derived from the type whenever the type is known. Boolean flags are stored
 * as "True"/"False" text and the enum as its number. Load and FromString restore the object from
 * serialized text of type TaskDetail.
 */
using System;

using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
	/// <summary>
	/// Update task detail
	/// </summary>
	public class boTaskDetail : BaseBusinessObject<boTaskDetail>
	{
		private enum Parameter
		{
			Invalid							= 0,
			TaskId							= 1,
			ProductName						= 2,
			FileName						= 3,
			Version							= 4,
			LoadedDateTime					= 5,
			NotLoaded						= 6,
			DownloadStarted					= 7,
			DownloadStartedDateTime			= 8,
			InstallStarted					= 9,
			InstallStartedDateTime			= 10,
			Status							= 11,
			UpdateType						= 12,
			Param						= 13,
		}

		/// <summary>
		/// Stored as its integer text in the UpdateType parameter, so the numbers must stay fixed
		/// for saved objects to map back to the same member.
		/// </summary>
		public enum UpdateTypeEnum
		{
			Invalid = 0,
			Beak = 1,
			TestZetup = 2,
			EagleForWindows = 3,
			SecureAccess = 4,
			LaserCat = 5,
			Compass = 6,
			PEDS = 7,
			Patch = 8,
		};

		/// <summary>
		/// Constructor
		/// </summary>
		public boTaskDetail() : base(BusinessObjectType.TaskDetail, 1, "Update Object")
		{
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
		/// Update Product
		/// </summary>
		public string ProductName
		{
			// Any defined, non-zero UpdateType overrides the stored ProductName with a fixed
			// display name. For example, a stored UpdateType of "8" yields "Patch" whatever
			// ProductName holds, and Beak yields "eConnect". The stored text is returned only when
			// UpdateType resolves to Invalid.
			get
			{
				switch (UpdateType)
				{
					case UpdateTypeEnum.Beak:
						return "eConnect";
					case UpdateTypeEnum.TestZetup:
						return "Zetup";
					case UpdateTypeEnum.EagleForWindows:
						return "Eagle for Windows";
					case UpdateTypeEnum.SecureAccess:
						return "SecureAccess";
					case UpdateTypeEnum.LaserCat:
						return "LaserCat";
					case UpdateTypeEnum.Compass:
						return "Compass";
					case UpdateTypeEnum.PEDS:
						return "PEDS";
					case UpdateTypeEnum.Patch:
						return "Patch";
				}

				return(Parameters.Get((int)Parameter.ProductName));
			}
			set
			{
				Parameters.Set((int)Parameter.ProductName, value);
			}
		}
		
		/// <summary>
		/// Base Filename
		/// </summary>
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
		
		/// <summary>
		/// Version of this file
		/// </summary>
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
		
		/// <summary>
		/// Date of last download
		/// </summary>
		public string LoadedDateTime
		{
			get
			{
				return Parameters.Get((int)Parameter.LoadedDateTime);
			}
			set
			{
				Parameters.Set((int)Parameter.LoadedDateTime, value);
			}
		}
		
		/// <summary>
		/// Not Loaded Flag
		/// </summary>
		public bool NotLoaded
		{
			get
			{
				// Missing or unparsable text reads as false, the same as an explicit "False".
				bool result = false;
				Boolean.TryParse(Parameters.Get((int)Parameter.NotLoaded), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.NotLoaded, value.ToString());
			}
		}
		
		/// <summary>
		/// DownloadStarted Flag
		/// </summary>
		public bool DownloadStarted
		{
			get
			{
				bool result = false;
				Boolean.TryParse(Parameters.Get((int)Parameter.DownloadStarted), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.DownloadStarted, value.ToString());
			}
		}
		
		/// <summary>
		/// Download Started Date and Time
		/// </summary>
		public string DownloadStartedDateTime
		{
			get
			{
				return Parameters.Get((int)Parameter.DownloadStartedDateTime);
			}
			set
			{
				Parameters.Set((int)Parameter.DownloadStartedDateTime, value);
			}
		}
		
		/// <summary>
		/// InstallStarted Flag
		/// </summary>
		public bool InstallStarted
		{
			get
			{
				bool result = false;
				Boolean.TryParse(Parameters.Get((int)Parameter.InstallStarted), out result);
				return(result);
			}
			set
			{
				Parameters.Set((int)Parameter.InstallStarted, value.ToString());
			}
		}
		
		/// <summary>
		/// Install Started Date and Time
		/// </summary>
		public string InstallStartedDateTime
		{
			get
			{
				return Parameters.Get((int)Parameter.InstallStartedDateTime);
			}
			set
			{
				Parameters.Set((int)Parameter.InstallStartedDateTime, value);
			}
		}
		
		/// <summary>
		/// Update status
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
		/// Update type
		/// </summary>
		public UpdateTypeEnum UpdateType
		{
			get
			{
				int returnValue = 0;
				int.TryParse(Parameters.Get((int)Parameter.UpdateType), out returnValue);
				// Zero is excluded on top of the IsDefined check, so an explicit "0" still falls
				// back to the product text instead of returning Invalid straight away.
				if ((Enum.IsDefined(typeof(UpdateTypeEnum), returnValue))
					&& (returnValue != 0))
				{
					return ((UpdateTypeEnum)returnValue);
				}

				// Check ProductName which works for objects persisted previous to this version
				switch (Parameters.Get((int)Parameter.ProductName))
				{
					// Reads the raw ProductName parameter rather than the ProductName property,
					// whose getter calls UpdateType and would recurse. Six texts are recognised,
					// so PEDS and Patch are reachable only through a stored number. For example,
					// no UpdateType and a ProductName of "Zetup" gives TestZetup.
					case "Beak":
						return(UpdateTypeEnum.Beak);
					case "Zetup":
						return (UpdateTypeEnum.TestZetup);
					case "Eagle for Windows":
						return (UpdateTypeEnum.EagleForWindows);
					case "SecureAccess":
						return (UpdateTypeEnum.SecureAccess);
					case "LaserCat":
						return (UpdateTypeEnum.LaserCat);
					case "Compass":
						return (UpdateTypeEnum.Compass);
				}

				return (UpdateTypeEnum.Invalid);
			}
			set
			{
				// Writes the number, so once a non-zero type is set the product-text fallback is
				// no longer consulted.
				Parameters.Set((int)Parameter.UpdateType, ((int)value).ToString());
			}
		}

		/// <summary>
		/// Update parameter
		/// </summary>
		public string Param
		{
			get
			{
				return Parameters.Get((int)Parameter.Param);
			}
			set
			{
				Parameters.Set((int)Parameter.Param, value);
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
		/// Accepts the text only when it parses and its Type equals TaskDetail; on false nothing is
		/// loaded.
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
