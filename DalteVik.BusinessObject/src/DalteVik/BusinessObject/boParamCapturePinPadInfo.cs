/*
 * Carries three parameters in a business object: a task id, a status and a scheduled start. It can
 * be filled from a data folder and bucket through Load, or from XML text through FromString.
 * ScheduledStart goes through DateTimeHelper with DateTime.MaxValue as the second argument when
 * reading; the other two are plain strings. FromString applies the text only when the parsed type
 * matches this object's Type.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boParamCapturePinPadInfo : BaseBusinessObject<boParamCapturePinPadInfo>
    {
        public string TaskId //#1
        {
            get { return Parameters.Get((int)Parameter.TaskId); }
            set { Parameters.Set((int)Parameter.TaskId, value); }
        }

        public DateTime ScheduledStart //3
        {
            get { return Helper.DateTimeHelper.DeserializeDateTime(Parameters.Get((int)Parameter.ScheduledStart), DateTime.MaxValue); }
            set { Parameters.Set((int)Parameter.ScheduledStart, Helper.DateTimeHelper.SerializeDateTime(value)); }
        }

        public string Status //#2
        {
            get { return Parameters.Get((int)Parameter.Status); }
            set { Parameters.Set((int)Parameter.Status, value); }
        }

        #region Loading and Saving

        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // A null parse or a mismatched type returns false and changes nothing.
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
        /// Uses the base class's parameterless constructor, so Type and the description come from
        /// there rather than from arguments as in the sibling classes.
        /// </summary>
        public boParamCapturePinPadInfo()
        {
        }

        /// <summary>
        /// Declared in a different order from the properties; the numbers, not the order, are the
        /// saved keys.
        /// </summary>
        private enum Parameter
        {
            Invalid = 0,
            TaskId = 1,
            Status = 2,
            ScheduledStart = 3
        }

    }
}
