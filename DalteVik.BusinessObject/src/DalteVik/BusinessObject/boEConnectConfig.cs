/*
 * Holds MasterId and ClientIntervalMinutes as strings in the inherited Parameters store, under the
 * private Parameter keys 1 and 2. ClientIntervalMinutes clamps on both read and write. Loading
 * parses the text, checks its Type, then calls LoadInternal.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boEConnectConfig : BaseBusinessObject<boEConnectConfig>
    {
        private enum Parameter
        {
            Invalid = 0,
            MasterId = 1,
            ClientIntervalMinutes = 2,
        };

        /// <summary>
        /// The data folder and bucket that a configuration is kept in.
        /// </summary>
        public enum ConfigTypeEnum { client };
        public enum ConfigSubTypeEnum { manager };

        public boEConnectConfig() : base(BusinessObjectType.EConnectConfig, 1, "Beak Configuration")
        {
        }

        public string MasterId
        {
            get
            {
                return Parameters.Get((int)Parameter.MasterId);
            }
            set
            {
                Parameters.Set((int)Parameter.MasterId, value);
            }
        }

        public int ClientIntervalMinutes
        {
            get
            {
                int Value = 0;
                Int32.TryParse(Parameters.Get((int)Parameter.ClientIntervalMinutes), out Value);
                // Clamps the value. Zero, which includes a missing or non-numeric entry because
                // TryParse then yields 0, becomes 10. Values 1 to 4 and negatives become 5, and
                // anything above 1440 (one day in minutes) becomes 1440. For example, "3" reads as
                // 5 and "2000" reads as 1440.
                if (Value == 0)
                {
                    Value = 10; // default
                }
                else if (Value < 5)
                {
                    Value = 5; // min value
                }
                else if (Value > 1440)
                {
                    Value = 1440; // max value
                }
                return Value;
            }
            set
            {
                // Uses the same clamping as the getter, so setting 0 stores "10" and setting 3
                // stores "5".
                if (value == 0)
                {
                    value = 10; // default
                }
                else if (value < 5)
                {
                    value = 5; // min value
                }
                else if (value > 1440)
                {
                    value = 1440; // max value
                }
                Parameters.Set((int)Parameter.ClientIntervalMinutes, value.ToString());
            }
        }

        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }
        public bool Save(string DataFolder, string BucketId)
        {
            return base.Save(DataFolder, BucketId);
        }
        public bool FromString(string BusinessObjectXml)
        {
            DalteVik.BusinessObject.InternalBusinessObject RetVal = DalteVik.BusinessObject.InternalBusinessObject.FromString(BusinessObjectXml);

            if (RetVal == null || RetVal.Type != (int)Type)
            {
                return false;
            }
            LoadInternal(RetVal);
            return true;
        }
    }
}
