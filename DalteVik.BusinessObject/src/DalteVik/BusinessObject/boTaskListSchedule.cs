/*
 * Stores a task schedule in the base class's Parameters store and turns it into typed values and a
 * readable summary. Each property maps one private Parameter number to a string: enums and ints
 * are written as integer text, booleans as True or False, and dates through DateTimeHelper.
 * Getters fall back on bad stored text instead of throwing, giving Invalid, 0, false, a clamped
 * default or a date fallback. GetDescription combines ScheduleType, RunEveryValue,
 * RunEveryInterval and StartTime, and describes whatever the store holds, so Load or FromString
 * must run first for it to describe saved data.
 */
using System;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public class boTaskListSchedule : BaseBusinessObject<boTaskListSchedule>
    {
        /// <summary>
        /// ScheduleType stores these numeric values, so they must stay fixed; a stored number
        /// outside this list reads back as Invalid.
        /// </summary>
        public enum ScheduleTypeEnum
        {
            Invalid = 0,
            NotScheduled = 1,
            RunOnStartup = 2,
            RunEvery = 3,
            RunOnce = 4,
            RunAfterReboot = 5,
            Daily = 6,
            Hourly = 7,
            Weekly = 8,
            Monthly = 9
        } ;

        /// <summary>
        /// RunEveryInterval stores these numbers, and GetDescription prints the member name, so
        /// Minutes appears as "Minutes".
        /// </summary>
        public enum ScheduleIntervalEnum
        {
            Invalid = 0,
            Seconds = 1,
            Minutes = 2,
            Hours = 3,
            Days = 4,
            Weeks = 5,
            Months = 6,
            Years = 7
        } ;

        //Constructor

        public boTaskListSchedule()
            : base(BusinessObjectType.TaskListSchedule, 1, "Task List Schedule")
        {
        }

        /// <summary>
        /// Builds the summary in two parts: a phrase chosen by ScheduleType, then a start-time
        /// suffix. For example, RunEvery with value 5, interval Minutes and StartTime tomorrow at
        /// 08:00 gives "Run Every 5 Minutes, After 8:00:00 AM tomorrow". The time and date formats
        /// come from the current culture.
        /// </summary>
        public string GetDescription()
        {
            string result;
            switch (ScheduleType)
            {
                case ScheduleTypeEnum.RunAfterReboot:
                    result = "Run Once After Reboot";
                    break;
                case ScheduleTypeEnum.RunOnStartup:
                    result = "Run Once On Startup";
                    break;
                case ScheduleTypeEnum.RunEvery:
                    result = "Run Every " + RunEveryValue.ToString() + " " + RunEveryInterval;
                    break;
                case ScheduleTypeEnum.RunOnce:
                    result = "Run One Time Only";
                    break;
                case ScheduleTypeEnum.NotScheduled:
                    return "Not Scheduled";
                // Daily, Hourly, Weekly, Monthly and Invalid land here and return with no
                // start-time suffix, the same as NotScheduled.
                default:
                    return "Not Scheduled";
            }
            // A StartTime at exactly midnight counts as unset, and so does any date before today.
            // Both cases take the As Soon As Possible branch, so a past start time is never
            // printed.
            if (StartTime.TimeOfDay != DateTime.MinValue.TimeOfDay && StartTime.Date >= DateTime.Now.Date)
            {
                if (StartTime.Date == DateTime.Now.Date)
                {
                    result = result + ", After " + StartTime.ToLongTimeString() + " today";
                }
                else
                {
                    // A date exactly one day after today prints as "tomorrow"; any later date
                    // prints in the culture's short date format.
                    result = result + ", After " + StartTime.ToLongTimeString() + (StartTime.Date == DateTime.Now.Date.AddDays(1) ? " tomorrow" : " on " + StartTime.ToShortDateString());
                }
            }
            else
            {
                result = result + ", As Soon As Possible";
            }
            return result;
        }

        //Parameter List

        private enum Parameter
        {
            /// <summary>
            /// These numbers are the storage keys, and 4, 8 and 12 are not used. Changing a number
            /// points its property at another slot.
            /// </summary>
            Invalid = 0,
            ScheduleType = 1,
            RunEveryValue = 2,
            RunEveryInterval = 3,
            StartTime = 5,
            RandomDelayEnabled = 6,
            RandomDelayValue = 7,
            StopTimeEnabled = 9,
            StopTime = 10,
            KillAfterValue = 11,
            RunOnDaysEnabled = 13,
            RunOnDaySunEnabled = 14,
            RunOnDayMonEnabled = 15,
            RunOnDayTueEnabled = 16,
            RunOnDayWedEnabled = 17,
            RunOnDayThuEnabled = 18,
            RunOnDayFriEnabled = 19,
            RunOnDaySatEnabled = 20,
            DateAdded = 21
        } ;

        public ScheduleTypeEnum ScheduleType
        {
            get
            {
                var ret = 0;
                // If the text is missing or not an integer, ret stays 0 and the check below
                // returns Invalid. A number outside the enum, such as 12, also gives Invalid.
                int.TryParse(Parameters.Get((int) Parameter.ScheduleType), out ret);
                if (Enum.IsDefined(typeof (ScheduleTypeEnum), ret))
                {
                    return (ScheduleTypeEnum) ret;
                }
                return ScheduleTypeEnum.Invalid;
            }
            set { Parameters.Set((int) Parameter.ScheduleType, ((int) value).ToString()); }
        }

        public int RunEveryValue
        {
            get
            {
                var ret = 0;
                // Missing or unparsable text reads as 0, and neither the getter nor the setter
                // enforces a range.
                int.TryParse(Parameters.Get((int) Parameter.RunEveryValue), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunEveryValue, value.ToString()); }
        }

        public ScheduleIntervalEnum RunEveryInterval
        {
            get
            {
                var ret = 0;
                int.TryParse(Parameters.Get((int) Parameter.RunEveryInterval), out ret);
                if (Enum.IsDefined(typeof (ScheduleIntervalEnum), ret))
                {
                    return (ScheduleIntervalEnum) ret;
                }
                return ScheduleIntervalEnum.Invalid;
            }
            set { Parameters.Set((int) Parameter.RunEveryInterval, ((int) value).ToString()); }
        }

        public DateTime StartTime
        {
            get
            {
                // DateTime.MinValue is the fallback here. Its midnight time of day is what
                // GetDescription treats as no start time.
                return DateTimeHelper.DeserializeDateTime(Parameters.Get((int) Parameter.StartTime), DateTime.MinValue);
            }
            set { Parameters.Set((int) Parameter.StartTime, DateTimeHelper.SerializeDateTime(value)); }
        }

        public DateTime DateAdded
        {
            // DateTime.Now is passed as the fallback, unlike the MinValue used for StartTime and
            // StopTime.
            get { return DateTimeHelper.DeserializeDateTime(Parameters.Get((int) Parameter.DateAdded), DateTime.Now); }
            set { Parameters.Set((int) Parameter.DateAdded, DateTimeHelper.SerializeDateTime(value)); }
        }


        public bool RandomDelayEnabled
        {
            get
            {
                var ret = false;
                // bool.TryParse accepts True or False in any letter case, and anything else,
                // including empty text, reads as false. The setter writes "True" or "False".
                bool.TryParse(Parameters.Get((int) Parameter.RandomDelayEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RandomDelayEnabled, value.ToString()); }
        }

        public int RandomDelayValue
        {
            get
            {
                var ret = 0;
                int.TryParse(Parameters.Get((int) Parameter.RandomDelayValue), out ret);
                // Clamping happens only on read: 0 or unparsable text becomes 15, negatives become
                // 1, and anything above 999 becomes 999. So a stored -5 reads as 1 and 2000 reads
                // as 999, while the setter stores the value unclamped.
                if (ret == 0) ret = 15;
                else if (ret < 1) ret = 1;
                else if (ret > 999) ret = 999;
                return ret;
            }
            set { Parameters.Set((int) Parameter.RandomDelayValue, value.ToString()); }
        }

        public bool StopTimeEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.StopTimeEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.StopTimeEnabled, value.ToString()); }
        }

        public DateTime StopTime
        {
            get
            {
                return DateTimeHelper.DeserializeDateTime(Parameters.Get((int) Parameter.StopTime), DateTime.MinValue);
            }
            set { Parameters.Set((int) Parameter.StopTime, DateTimeHelper.SerializeDateTime(value)); }
        }


        public int KillAfterValue
        {
            get
            {
                var ret = 0;
                int.TryParse(Parameters.Get((int) Parameter.KillAfterValue), out ret);
                // Uses the same clamp as RandomDelayValue, but with a default of 60 when the
                // stored value is 0 or unparsable.
                if (ret == 0) ret = 60;
                else if (ret < 1) ret = 1;
                else if (ret > 999) ret = 999;
                return ret;
            }
            set { Parameters.Set((int) Parameter.KillAfterValue, value.ToString()); }
        }

        /// <summary>
        /// Stored under its own key, separate from the seven per-day flags below; nothing in this
        /// class combines them.
        /// </summary>
        public bool RunOnDaysEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDaysEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDaysEnabled, value.ToString()); }
        }

        public bool RunOnDaySunEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDaySunEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDaySunEnabled, value.ToString()); }
        }

        public bool RunOnDayMonEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDayMonEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDayMonEnabled, value.ToString()); }
        }

        public bool RunOnDayTueEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDayTueEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDayTueEnabled, value.ToString()); }
        }

        public bool RunOnDayWedEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDayWedEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDayWedEnabled, value.ToString()); }
        }

        public bool RunOnDayThuEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDayThuEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDayThuEnabled, value.ToString()); }
        }

        public bool RunOnDayFriEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDayFriEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDayFriEnabled, value.ToString()); }
        }

        public bool RunOnDaySatEnabled
        {
            get
            {
                var ret = false;
                bool.TryParse(Parameters.Get((int) Parameter.RunOnDaySatEnabled), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.RunOnDaySatEnabled, value.ToString()); }
        }

        //Utility functions
        public bool Load(string DataFolder, string BucketId)
        {
            var BusinessObjectXml = base.Load(DataFolder, BucketId);

            return FromString(BusinessObjectXml);
        }

        public bool FromString(string BusinessObjectXml)
        {
            var Instance = InternalBusinessObject.FromString(BusinessObjectXml);

            // Rejecting null or a different type number keeps XML saved for another business
            // object out of these schedule slots.
            if (Instance == null || Instance.Type != (int) Type)
            {
                return false;
            }
            LoadInternal(Instance);
            return true;
        }
    }
}
