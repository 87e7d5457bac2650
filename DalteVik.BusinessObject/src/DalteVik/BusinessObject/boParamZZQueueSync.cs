/*
 * Holds a queue id as a business object of type ParamZZQueueSync, loaded from a data folder and
 * bucket or from XML text. FromString applies the text only when it parses to this type. Otherwise
 * it returns false and leaves the current value unchanged.
 */
namespace DalteVik.BusinessObject
{
    public class boParamZZQueueSync : BaseBusinessObject<boParamZZQueueSync>
    {
        public boParamZZQueueSync()
            : base(BusinessObjectType.ParamZZQueueSync, 1, "Parameters for ZZ Queue Sync")
        {
        }

        public string QueueId //#1
        {
            get { return Parameters.Get((int)Parameter.QueueId); }
            set { Parameters.Set((int)Parameter.QueueId, value); }
        }

        #region Loading and Saving

        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // Rejects a null parse or a foreign type before LoadInternal runs.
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

        private enum Parameter
        {
            Invalid = 0,
            QueueId = 1,
            SynchronizeAction = 2
        }

    }
}
