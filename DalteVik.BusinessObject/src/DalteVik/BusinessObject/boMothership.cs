/*
 * Holds registration and licensing parameters for this installation in a business object that the
 * base class loads from and saves to a data folder and bucket. Most properties store plain strings
 * under numbered keys, and LastConnectionDateTime goes through DateTimeHelper. The three license
 * flags combine stored values with outside configuration: an application setting, when present,
 * takes the place of the stored value. LicenseBeak can also be forced on by an eConnect entry read
 * through EagleConfiguration.Get3appsValue. Identity creates and stores a GUID on first read, and
 * that GUID persists only once Save is called.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boMothership : BaseBusinessObject<boMothership>
    {
        public boMothership()
            : base(BusinessObjectType.Mothership, 1, "Parameters for Brironix Registration")
        {
        }

        public string CustomerNumber //#1
        {
            get { return Parameters.Get((int)Parameter.CustomerNumber); }
            set { Parameters.Set((int)Parameter.CustomerNumber, value); }
        }
        public string ContactPhone //#2
        {
            get { return Parameters.Get((int)Parameter.ContactPhone); }
            set { Parameters.Set((int)Parameter.ContactPhone, value); }
        }
        public string ContactName //#3
        {
            get { return Parameters.Get((int)Parameter.ContactName); }
            set { Parameters.Set((int)Parameter.ContactName, value); }
        }
        public string ContactEmail //#4
        {
            get { return Parameters.Get((int)Parameter.ContactEmail); }
            set { Parameters.Set((int)Parameter.ContactEmail, value); }
        }

        public string ConnectFrequency //#5
        {
            get { return Parameters.Get((int)Parameter.ConnectFrequency); }
            set { Parameters.Set((int)Parameter.ConnectFrequency, value); }
        }

        public DateTime LastConnectionDateTime //#6
        {
            // Passes DateTime.MinValue as DeserializeDateTime's second argument, unlike the
            // DateTime.MaxValue used by the other objects here.
            get { return Helper.DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.LastConnectionDateTime), DateTime.MinValue); }
            set { Parameters.Set((int)Parameter.LastConnectionDateTime, Helper.DateTimeHelper.SerializeDateTime(value)); }
        }
        public string LastConnectionStatus //#7
        {
            get { return Parameters.Get((int)Parameter.LastConnectionStatus); }
            set { Parameters.Set((int)Parameter.LastConnectionStatus, value); }
        }
        public string LastConnectionType //#8
        {
            get { return Parameters.Get((int)Parameter.LastConnectionType); }
            set { Parameters.Set((int)Parameter.LastConnectionType, value); }
        }
        public bool LicenseBeak //#9
        {
            get
            {
                bool flag = false;
                Helper.EagleConfiguration eagleConfiguration = new Helper.EagleConfiguration();
                // This check comes first. A forcelicense value of "true" in any letter case
                // returns true before the app setting or the stored value is consulted.
                if (eagleConfiguration.Get3appsValue("eConnect", "forcelicense", "FALSE").ToUpper() == "TRUE") return true;
                string value = System.Configuration.ConfigurationManager.AppSettings["LicenseBeak"];
                // A LicenseBeak app setting, when present, replaces the stored value entirely. An
                // unparsable setting such as "yes" yields false instead of falling back to the
                // stored flag.
                if (value == null)
                {
                    bool.TryParse(Parameters.Get((int)Parameter.LicenseBeak), out flag);
                }
                else
                {
                    bool.TryParse(value, out flag);
                }
                return flag;
            }
            // The setter writes only the stored parameter, so the getter can still return a
            // different value when the forcelicense entry or the app setting is present.
            set { Parameters.Set((int)Parameter.LicenseBeak, value.ToString()); }
        }
        public bool LicenseElistener //#10
        {
            get
            {
                bool flag = false;
                // Same precedence as LicenseBeak but without the forcelicense check: a
                // LicenseEListener app setting, if defined, wins over the stored flag, and an
                // unparsable one gives false.
                string value = System.Configuration.ConfigurationManager.AppSettings["LicenseEListener"];
                if (value == null)
                {
                    bool.TryParse(Parameters.Get((int)Parameter.LicenseElistener), out flag);
                }
                else
                {
                    bool.TryParse(value, out flag);
                }
                return flag;
            }
            set { Parameters.Set((int)Parameter.LicenseElistener, value.ToString()); }
        }
        public bool LicenseEscheduler //#11
        {
            get
            {
                bool flag = false;
                // A LicenseEscheduler app setting, if defined, wins over the stored flag in the
                // same way.
                string value = System.Configuration.ConfigurationManager.AppSettings["LicenseEscheduler"];
                if (value == null)
                {
                    bool.TryParse(Parameters.Get((int)Parameter.LicenseEscheduler), out flag);
                }
                else
                {
                    bool.TryParse(value, out flag);
                }
                return flag;
            }
            set { Parameters.Set((int)Parameter.LicenseEscheduler, value.ToString()); }
        }
        public string Identity
        {
            get
            {
                //if nothing in database create a GUID to identify this system
                string value = Parameters.Get((int)Parameter.Identity);
                // The getter writes through the setter, so reading Identity changes the object's
                // parameters. Save must follow, or the next load produces a different GUID.
                if (string.IsNullOrEmpty(value))
                {
                    value = Guid.NewGuid().ToString();
                    Identity = value;
                }
                return value;
            }
            set { Parameters.Set((int)Parameter.Identity, value); }
        }

        #region Loading and Saving

        public bool Load(string DataFolder, string BucketId)
        {
            // base.Load supplies the text. False means it did not parse to an object of this type,
            // and in that case no parameter is changed.
            return FromString(base.Load(DataFolder, BucketId));
        }
        public bool Save(string DataFolder, string BucketId)
        {
            return base.Save(DataFolder, BucketId);
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // A null parse or a type mismatch returns false before LoadInternal runs.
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
        /// The saved keys. Renumbering one would load stored values into another property.
        /// </summary>
        private enum Parameter
        {
            Invalid = 0,
            CustomerNumber = 1,
            ContactPhone = 2,
            ContactName = 3,
            ContactEmail = 4,
            ConnectFrequency = 5,
            LastConnectionDateTime = 6,
            LastConnectionStatus = 7,
            LastConnectionType = 8,
            LicenseBeak = 9,
            LicenseElistener = 10,
            LicenseEscheduler = 11,
            Identity = 12
        }
    }
}
