/*
 * Typed collection of boNTermsEntry items, stored as one business object through
 * BaseBusinessObjectCollection and loaded from or saved to a data folder and bucket. The
 * two-argument Load forwards to the three-argument one and discards the file timestamp passed out.
 * Both overloads apply the loaded text through FromString, which accepts it only when its type is
 * NTermsCollection.
 */
namespace DalteVik.BusinessObject
{
    public class boNTermsCollection : BaseBusinessObjectCollection<boNTermsCollection, boNTermsEntry>
    {
        public boNTermsCollection()
           : base(BusinessObjectType.NTermsCollection, 1, "NTERMS Collection")
        {
        }

        public bool Load(string DataFolder, string BucketId)
        {
            string unused = null;
            return Load(DataFolder, BucketId, out unused);
        }

        public bool Load(string DataFolder, string BucketId, out string FileDateTime)
        {
            // Assigned for form only; base.Load takes it as an out argument and sets it on return.
            FileDateTime = null;
            string xml = base.Load(DataFolder, BucketId, out FileDateTime);
            return FromString(xml);
        }

        public bool Save(string DataFolder, string BucketId)
        {
            return base.Save(DataFolder, BucketId);
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // Returns false and leaves the current state untouched when the text does not parse or
            // holds another object type.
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

        private enum Parameter 
        { 
            Invalid = 0
        }

    }
}
