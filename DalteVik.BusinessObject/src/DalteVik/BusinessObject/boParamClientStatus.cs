/*
 * Holds client status parameters, a client id and a result, as raw strings in the base class's
 * Parameters store under keys 1 and 2. Load fetches XML for a data folder and bucket through the
 * base class and passes it to FromString. FromString loads it with LoadInternal only when it
 * parses and its type number equals this object's Type.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boParamClientStatus : BaseBusinessObject<boParamClientStatus>
    {
        //Constructor

        public boParamClientStatus()
            : base(BusinessObjectType.ParamClientStatus, 1, "Parameters for Client Status")
        {
        }

        //Parameter List

        private enum Parameter
        {
            Invalid = 0,
            ClientId = 1,
            Result = 2
        } ;

        public string ClientId
        {
            get { return Parameters.Get((int) Parameter.ClientId); }
            set { Parameters.Set((int) Parameter.ClientId, value); }
        }

        public string Result
        {
            get { return Parameters.Get((int) Parameter.Result); }
            set { Parameters.Set((int) Parameter.Result, value); }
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

            // Returning false here leaves the existing values untouched.
            if (Instance == null || Instance.Type != (int) Type)
            {
                return false;
            }
            LoadInternal(Instance);
            return true;
        }
    }
}
