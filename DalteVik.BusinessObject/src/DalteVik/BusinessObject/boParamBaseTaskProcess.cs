/*
 * Wraps the parameters of a started process (a started flag, process id, start time, file name and
 * arguments) as string properties over the base class's Parameters store. Each property is keyed
 * by a number from the private Parameter enum. Values are stored and returned as raw text with no
 * parsing. Load reads XML through the base class and hands it to FromString, which accepts it only
 * if it parses and its type number matches this object's Type, then copies it in with
 * LoadInternal.
 */
using System;
using System.Diagnostics;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    public class boParamBaseTaskProcess : BaseBusinessObject<boParamBaseTaskProcess>
    {
        //Constructor

        public boParamBaseTaskProcess()
            : base(BusinessObjectType.ParamGenericCommand, 1, "Parameters for Base Task Process")
        {
        }

        //Parameter List

        private enum Parameter
        {
            /// <summary>
            /// The numbers are the keys passed to Parameters.Get and Set, and 3 is not used.
            /// Renumbering a member makes its property read and write a different slot.
            /// </summary>
            Invalid = 0,
            Started = 1,
            ProcessId = 2,
            ProcessStartDateTime = 4,
            FileName = 5,
            Arguments = 6
        } ;

        public string Started
        {
            get { return Parameters.Get((int) Parameter.Started); }
            set { Parameters.Set((int) Parameter.Started, value); }
        }

        public string ProcessId
        {
            get { return Parameters.Get((int) Parameter.ProcessId); }
            set { Parameters.Set((int) Parameter.ProcessId, value); }
        }

        public string ProcessStartDateTime
        {
            get { return Parameters.Get((int) Parameter.ProcessStartDateTime); }
            set { Parameters.Set((int) Parameter.ProcessStartDateTime, value); }
        }

        public string FileName
        {
            get { return Parameters.Get((int) Parameter.FileName); }
            set { Parameters.Set((int) Parameter.FileName, value); }
        }

        public string Arguments
        {
            get { return Parameters.Get((int) Parameter.Arguments); }
            set { Parameters.Set((int) Parameter.Arguments, value); }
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

            // A null parse or an object with another type number returns false and leaves this
            // instance's values as they were.
            if (Instance == null || Instance.Type != (int) Type)
            {
                return false;
            }
            LoadInternal(Instance);
            return true;
        }
    }
}
