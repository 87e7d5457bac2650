/*
 * Carries the parameters for a ZZ status sync, exposing the queue id as a raw string under key 1
 * of the base class's Parameters store. Load and FromString follow the same path as the other
 * parameter objects: XML from the base class is parsed and rejected with false if null or of
 * another type number. Otherwise LoadInternal copies it in.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boParamZZStatusSync : BaseBusinessObject<boParamZZStatusSync>
    {
        //Constructor

        public boParamZZStatusSync()
            : base(BusinessObjectType.ParamZZStatusSync, 1, "Parameters for ZZ Status Sync")
        {
        }

        //Parameter List

        private enum Parameter
        {
            Invalid = 0,
            QueueId = 1,
            SynchronizeAction = 2
        } ;

        public string QueueId
        {
            get { return Parameters.Get((int) Parameter.QueueId); }
            set { Parameters.Set((int) Parameter.QueueId, value); }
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
