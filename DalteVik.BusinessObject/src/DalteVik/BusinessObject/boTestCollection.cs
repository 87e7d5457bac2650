/*
 * A collection record of boTest items with no keyed values of its own. Load, Save and FromString
 * follow the same type-checked pattern as the single records.
 */
using System;

namespace DalteVik.BusinessObject
{
    public class boTestCollection : BaseBusinessObjectCollection<boTestCollection, boTest>
    {
        private enum Parameter
        {
            Invalid = 0
        }

        public boTestCollection() : base(BusinessObjectType.TestCollection, 1, "Test Collection") { }

        #region public methods
        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }

        public bool Save(string DataFolder, string BucketId)
        {
            return base.Save(DataFolder, BucketId);
        }

        /// <summary>
        /// Returns false without loading anything when the text fails to parse or its Type differs
        /// from this collection's.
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
