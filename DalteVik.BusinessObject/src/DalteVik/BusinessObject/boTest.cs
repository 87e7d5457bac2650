/*
 * A test record that stores bool, int, date, enum and object values as text under integer keys,
 * converting on every get and set. Getters fall back to a default when the stored text is missing
 * or does not parse. Load and FromString rebuild the record from text in the same type-checked way
 * as the other records.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boTest : BaseBusinessObject<boTest>
    {
        private enum Parameter
        {
            Invalid = 0,
            ExampleString = 1,
            ExampleBool = 2,
            ExampleInt = 3,
            ExampleDateTime = 4,
            ExampleEnumeration = 5,
            ExampleObject = 6
        }

        public enum ExampleEnumerationEnum
        {
            Invalid = 0,
            Valid = 1
        }

        public boTest():base(BusinessObjectType.TestObject, 1, "Test Object"){ }

        #region public methods
        public string ExampleString
        {
            get { return Parameters.Get((int)Parameter.ExampleString); }
            set { Parameters.Set((int)Parameter.ExampleString, value); }
        }

        /// <summary>
        /// The setter writes "True" or "False", and a missing or unreadable value reads as false.
        /// </summary>
        public bool ExampleBool
        {
            get { bool temp = false; bool.TryParse(Parameters.Get((int)Parameter.ExampleBool), out temp); return temp; }
            set { Parameters.Set((int)Parameter.ExampleBool, value.ToString()); }
        }

        /// <summary>
        /// Reads 0 when the text does not parse, e.g. "abc" or a missing key.
        /// </summary>
        public int ExampleInt
        {
            get { int temp = 0; int.TryParse(Parameters.Get((int)Parameter.ExampleInt), out temp); return temp; }
            set { Parameters.Set((int)Parameter.ExampleInt, value.ToString()); }
        }

        public DateTime ExampleDateTime
        {
            // Conversion in both directions is left to DateTimeHelper, with DateTime.MaxValue
            // passed alongside the stored text.
            get { return DalteVik.Helper.DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.ExampleDateTime), DateTime.MaxValue); }
            set { Parameters.Set((int)Parameter.ExampleDateTime, DalteVik.Helper.DateTimeHelper.SerializeDateTime(value)); }
        }

        public ExampleEnumerationEnum ExampleEnumeration
        {
            // Stored as the enum's number. Text that parses to an undefined number, e.g. "7", or
            // that does not parse at all, reads as Invalid.
            get
            {
                int temp = 0; int.TryParse(Parameters.Get((int)Parameter.ExampleEnumeration), out temp);
                if (Enum.IsDefined(typeof(ExampleEnumerationEnum), temp))
                {
                    return (ExampleEnumerationEnum)temp;
                }
                else
                {
                    return ExampleEnumerationEnum.Invalid;
                }
            }
            set { Parameters.Set((int)Parameter.ExampleEnumeration, ((int)value).ToString()); }
        }

        /// <summary>
        /// Reads back the text written by SetExampleObject, using the ToObject method of the same
        /// SerializerHelper&lt;object&gt; type.
        /// </summary>
        public object GetExampleObject()
        {
            Helper.SerializerHelper<object> helper = new Helper.SerializerHelper<object>();
            return helper.ToObject(Parameters.Get((int)Parameter.ExampleObject));
        }

        public void SetExampleObject(object value)
        {
            Helper.SerializerHelper<object> helper = new Helper.SerializerHelper<object>();
            Parameters.Set((int)Parameter.ExampleObject, helper.ToXml(value));
        }

        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }

        /// <summary>
        /// Rejects null parse results and records of another type before LoadInternal runs.
        /// </summary>
        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject ibo = InternalBusinessObject.FromString(BusinessObjectXml);
            if (ibo == null || ibo.Type != (int)Type)
            {
                return false;
            }
            else
            {

                LoadInternal(ibo);
                return true;
            }

        }
        #endregion

    }
}
