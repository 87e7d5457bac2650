/*
 * Collection counterpart of boClientStatus, built on BaseBusinessObjectCollection. Load and
 * LoadFile fetch text through the base class, and FromString keeps it only when it parses and its
 * Type matches this collection's. Save delegates to the base class.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boClientStatusCollection : BaseBusinessObjectCollection<boClientStatusCollection, boClientStatus>
    {
        private enum Parameter
        {
            Invalid = 0,
        }

        public boClientStatusCollection() : base(BusinessObjectType.ClientStatusCollection, 1, "Client Status Collection")
        { 
        }
        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }

        /// <summary>
        /// Same acceptance rules as Load, but reads from a single file path.
        /// </summary>
        public bool LoadFile(string file)
        {
            return FromString(base.LoadFile(file));
        }
        public bool Save(string DataFolder, string BucketId)
        {
            return base.Save(DataFolder,BucketId);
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
