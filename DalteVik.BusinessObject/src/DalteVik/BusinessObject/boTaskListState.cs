/*
 * Holds the runtime state of a task list entry: an integer process id, the process start time and
 * the last status text, each kept in the base class's Parameters store. ProcessId and
 * ProcessStartDateTime convert on read and write, while LastStatus stays raw text. Load and
 * FromString take saved XML only when it parses and carries this object's type number, then copy
 * it in with LoadInternal.
 */
using System;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public class boTaskListState : BaseBusinessObject<boTaskListState>
    {
        //Constructor

        public boTaskListState()
            : base(BusinessObjectType.TaskListState, 1, "Task List State")
        {
        }

        //Parameter List

        private enum Parameter
        {
            /// <summary>
            /// Keys 2 and 4 match the ProcessId and ProcessStartDateTime keys in
            /// boParamBaseTaskProcess, but here the id is typed as an int. Keys 1 and 3 are not
            /// used.
            /// </summary>
            Invalid = 0,
            ProcessId = 2,
            ProcessStartDateTime = 4,
            LastStatus = 5
        } ;

        public int ProcessId
        {
            get
            {
                var ret = 0;
                // Missing or non-integer text leaves ret at 0, so that is what is returned.
                int.TryParse(Parameters.Get((int) Parameter.ProcessId), out ret);
                return ret;
            }
            set { Parameters.Set((int) Parameter.ProcessId, value.ToString()); }
        }

        public DateTime ProcessStartDateTime
        {
            get
            {
                // DateTime.MaxValue is passed as the fallback, unlike the MinValue that
                // boTaskListSchedule uses for its dates.
                return DateTimeHelper.DeserializeDateTime(Parameters.Get((int) Parameter.ProcessStartDateTime),
                                                          DateTime.MaxValue);
            }
            set
            {
                Parameters.Set((int) Parameter.ProcessStartDateTime,
                               DateTimeHelper.SerializeDateTime(value));
            }
        }

        public string LastStatus
        {
            get { return Parameters.Get((int) Parameter.LastStatus); }
            set { Parameters.Set((int) Parameter.LastStatus, value); }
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

            if (Instance == null || Instance.Type != (int) Type)
            {
                return false;
            }
            LoadInternal(Instance);
            return true;
        }
    }
}
