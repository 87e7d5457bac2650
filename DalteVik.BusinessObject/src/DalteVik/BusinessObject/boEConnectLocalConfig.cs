/*
 * Holds local EConnect settings as numbered string parameters and saves the whole serialized
 * object to BeakLocalConfig.xml in the product data folder. Each property converts between its
 * typed value and the string stored under its Parameter key: strings pass through unchanged, the
 * bool goes through ToString and TryParse, and the DateTimes go through DateTimeHelper. Load reads
 * the file and hands the text to FromString, which applies it only when it parses to an object of
 * this type. Save writes ToString() back to the same file, so values set on an instance reach disk
 * only after Save is called.
 */
using System;
using System.IO;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public class boEConnectLocalConfig : BaseBusinessObject<boEConnectLocalConfig>
    {



        #region Accessing Parameters

        public string BeakLoadPath //1
        {
            get { return Parameters.Get((int)Parameter.BeakLoadPath); }
            set { Parameters.Set((int)Parameter.BeakLoadPath, value); }
        }

        public string BeakLoadExtension //11
        {
            get { return Parameters.Get((int)Parameter.BeakLoadExtension); }
            set { Parameters.Set((int)Parameter.BeakLoadExtension, value); }
        }

        public bool LaunchExcelAfterExport //2
        {
            get
            {
                bool x = false;
                // Anything other than a parsable "True" or "False" in any letter case reads as
                // false, and that includes a missing value; the setter writes "True" or "False".
                bool.TryParse(Parameters.Get((int)Parameter.LaunchExcelAfterExport), out x);
                return x;
            }
            set { Parameters.Set((int)Parameter.LaunchExcelAfterExport, value.ToString()); }
        }
        public string EagleForWindowsLoadPath //3
        {
            get { return Parameters.Get((int)Parameter.EagleForWindowsLoadPath); }
            set { Parameters.Set((int)Parameter.EagleForWindowsLoadPath, value); }
        }

        public string CompassLoadPath //10
        {
            get { return Parameters.Get((int)Parameter.CompassLoadPath); }
            set { Parameters.Set((int)Parameter.CompassLoadPath, value); }
        }

        public DateTime FtpLastSuccessDateTime //4
        {
            // Reads and writes through DateTimeHelper's DeserializeDateTime and SerializeDateTime
            // pair, with DateTime.MaxValue as the second argument when reading.
            get { return DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.FtpLastSuccessDateTime), DateTime.MaxValue); }
            set { Parameters.Set((int)Parameter.FtpLastSuccessDateTime, DateTimeHelper.SerializeDateTime(value)); }
        }
        public DateTime FtpLastFailureDateTime //5
        {
            get { return DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.FtpLastFailureDateTime), DateTime.MaxValue); }
            set { Parameters.Set((int)Parameter.FtpLastFailureDateTime, DateTimeHelper.SerializeDateTime(value)); }
        }
        public string FtpLastFailureMessage //6
        {
            get { return Parameters.Get((int)Parameter.FtpLastFailureMessage); }
            set { Parameters.Set((int)Parameter.FtpLastFailureMessage, value); }
        }
        public string SecureAccessLoadPath
        {
            get { return Parameters.Get((int)Parameter.SecureAccessLoadPath); }
            set { Parameters.Set((int)Parameter.SecureAccessLoadPath, value); }
        }
        public string LaserCatLoadPath //#8
        {
            get { return Parameters.Get((int)Parameter.LaserCatLoadPath); }
            set { Parameters.Set((int)Parameter.LaserCatLoadPath, value); }
        }

        public string PEDSLoadPath //#12
        {
            get { return Parameters.Get((int)Parameter.PEDSLoadPath); }
            set { Parameters.Set((int)Parameter.PEDSLoadPath, value); }
        }

        public string PatchLoadPath //#13
        {
            get { return Parameters.Get((int)Parameter.PatchLoadPath); }
            set { Parameters.Set((int)Parameter.PatchLoadPath, value); }
        }
        
        #endregion

        /// <summary>
        /// Registers the object as BusinessObjectType.BeakLocalConfig. FromString later compares a
        /// parsed object's Type against this value.
        /// </summary>
        public boEConnectLocalConfig()
            : base(BusinessObjectType.BeakLocalConfig, 1, "EConnect Local Configuration")
        {
        }

        #region Loading and Saving

        public void Load()
        {
            // When the file does not exist, the empty string is parsed instead. If that parse
            // yields no object of this type, the instance keeps its current values, and
            // FromString's false result is not checked.
            string file = Path.Combine(PathHelper.GetProductDataPath(), "BeakLocalConfig.xml");
            string s = string.Empty;
            if (File.Exists(file))
            {
                s = File.ReadAllText(file);
            }
            FromString(s);
        }
        public void Save()
        {
            string file = Path.Combine(PathHelper.GetProductDataPath(), "BeakLocalConfig.xml");
            // Overwrites the whole file with the current state. The file name must match the one
            // Load uses, or saved values will not round-trip.
            File.WriteAllText(file, this.ToString());
        }


        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // A null parse, or an object of another type, is rejected without touching the current
            // parameters; for example, feeding a boIncremental's XML here returns false.
            if (iBo == null || iBo.Type != (int)Type)
            {
                return false;
            }
            else
            {
                LoadInternal(iBo);
                return true;
            }
        }

        #endregion

        /// <summary>
        /// The numbers are the keys under which values are saved. Renumbering an entry would make
        /// files already written load into a different property.
        /// </summary>
        private enum Parameter
        {
            Invalid = 0,
            BeakLoadPath = 1,
            LaunchExcelAfterExport = 2,
            EagleForWindowsLoadPath = 3,
            FtpLastSuccessDateTime = 4,
            FtpLastFailureDateTime = 5,
            FtpLastFailureMessage = 6,
            SecureAccessLoadPath = 7,
            LaserCatLoadPath = 8,
            OverrideFTPServer = 9,
            CompassLoadPath = 10,
            BeakLoadExtension = 11,
            PEDSLoadPath = 12,
            PatchLoadPath = 13
        }
    }
}
