/*
 * Holds the single Printer parameter for a test print as a business object of type ParamTestPrint.
 * It is filled from a data folder and bucket via Load, or from XML via FromString. Text whose
 * parsed type differs is rejected and leaves the current value in place.
 */
namespace DalteVik.BusinessObject
{
    public class boParamTestPrintEx : BaseBusinessObject<boParamTestPrintEx>
    {
        public boParamTestPrintEx()
            : base(BusinessObjectType.ParamTestPrint, 1, "Parameters for Test Print")
        {
        }

        public string Printer //#1
        {
            get { return Parameters.Get((int)Parameter.Printer); }
            set { Parameters.Set((int)Parameter.Printer, value); }
        }

        #region Loading and Saving

        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // Returns false without loading anything for a null parse or another object type.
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
            Printer = 1
        }

    }
}
