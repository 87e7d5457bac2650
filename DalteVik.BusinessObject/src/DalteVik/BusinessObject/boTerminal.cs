/*
 * Represents one terminal record: its number, its signed-in and default users, a store lock, a
 * security setting and a series of per-product license fields. All of these are held as plain
 * strings under numbered parameter keys. ParseTerminal builds a terminal from a string array by
 * position, mapping values[i] onto the property whose key is i + 1, without converting or checking
 * any value. Unlike sibling objects, the license fields are not parsed to bool here, so callers
 * see whatever text the source supplied. Load and FromString restore a terminal from saved XML,
 * accepting it only when its parsed type is Terminal.
 */
namespace DalteVik.BusinessObject
{
    public class boTerminal : BaseBusinessObject<boTerminal>
    {
        public boTerminal()
           : base(BusinessObjectType.Terminal, 1, "TERMINAL")
        {
        }

        public static boTerminal ParseTerminal(string[] values)
        {
            // A null array or fewer than 32 values gives null. Values beyond index 31 are ignored,
            // so a 40-element array fills every property from its first 32 entries.
            if (values == null || values.Length < 32)
            {
                return null;
            }
            else
            {
                // Each assignment goes through a property setter, so positions and keys stay
                // exactly one apart: values[0] lands under key 1 and values[31] under key 32.
                boTerminal t = new boTerminal();
                t.TerminalNumber = values[0];
                t.SignedInUser = values[1];
                t.DefaultUser = values[2];
                t.LockinStore = values[3];
                t.SpecialSecurity = values[4];
                // Positions 5 to 31 are license fields, copied as given with no check of their
                // content.
                t.LicensedForLaserCatPartExpert = values[5];
                t.LicensedForPointOfSale = values[6];
                t.LicensedForOfflinePointOfSale = values[7];
                t.LicensedForBusinessAdvisor = values[8];
                t.LicensedForBarCodeOCR = values[9];
                t.LicensedForEagleMobileInventoryMaintenance = values[10];
                t.LicensedForEagleMobileLocationMaintenance = values[11];
                t.LicensedForEagleMobilePhysicalInventory = values[12];
                t.LicensedForEagleMobilePurchasing = values[13];
                t.LicensedForEagleMobileReceiving = values[14];
                t.LicensedForEagleMobileOrderVerify = values[15];
                t.LicensedForLaserCatPartExpertAllLines = values[16];
                t.LicensedForLaserCatInterchange = values[17];
                t.LicensedForLaserCatInterchangeAllLines = values[18];
                t.LicensedForLaserCatManufacturerPrices = values[19];
                t.LicensedForLaserCatLaborGuide = values[20];
                t.LicensedForLaserCatServiceIntervals = values[21];
                t.LicensedForLaserCatServiceIntervalsPlus = values[22];
                t.LicensedForLaserCatTireBySize = values[23];
                t.LicensedForLaserCatTireAllLines = values[24];
                t.LicensedForLaserCatBuyerAssist = values[25];
                t.LicensedForLaserCatCovertoCover = values[26];
                t.LicensedForLaserCatVIN = values[27];
                t.LicensedForLaserCatItemExpert = values[28];
                t.LicensedForLaserCatItemExpertAllLines = values[29];
                t.LicensedForLaserCatRepairExpert = values[30];
                // This is the last required position, which is why the length check above demands
                // 32 entries.
                t.LicensedForEagleAnalyticsCompass = values[31];
                return t;
            }
        }

        /// <summary>
        /// Filled from values[0] and saved under key 1.
        /// </summary>
        public string TerminalNumber
        {
            get { return Parameters.Get((int)Parameter.TerminalNumber); }
            set { Parameters.Set((int)Parameter.TerminalNumber, value); }
        }
        /// <summary>
        /// Filled from values[1], key 2.
        /// </summary>
        public string SignedInUser
        {
            get { return Parameters.Get((int)Parameter.SignedInUser); }
            set { Parameters.Set((int)Parameter.SignedInUser, value); }
        }
        /// <summary>
        /// Filled from values[2], key 3.
        /// </summary>
        public string DefaultUser
        {
            get { return Parameters.Get((int)Parameter.DefaultUser); }
            set { Parameters.Set((int)Parameter.DefaultUser, value); }
        }
        /// <summary>
        /// Filled from values[3], key 4.
        /// </summary>
        public string LockinStore
        {
            get { return Parameters.Get((int)Parameter.LockinStore); }
            set { Parameters.Set((int)Parameter.LockinStore, value); }
        }
        /// <summary>
        /// Filled from values[4], key 5.
        /// </summary>
        public string SpecialSecurity
        {
            get { return Parameters.Get((int)Parameter.SpecialSecurity); }
            set { Parameters.Set((int)Parameter.SpecialSecurity, value); }
        }
        /// <summary>
        /// The first license field: values[5], key 6.
        /// </summary>
        public string LicensedForLaserCatPartExpert
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatPartExpert); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatPartExpert, value); }
        }
        /// <summary>
        /// Filled from values[6], key 7.
        /// </summary>
        public string LicensedForPointOfSale
        {
            get { return Parameters.Get((int)Parameter.LicensedForPointOfSale); }
            set { Parameters.Set((int)Parameter.LicensedForPointOfSale, value); }
        }
        /// <summary>
        /// Filled from values[7], key 8.
        /// </summary>
        public string LicensedForOfflinePointOfSale
        {
            get { return Parameters.Get((int)Parameter.LicensedForOfflinePointOfSale); }
            set { Parameters.Set((int)Parameter.LicensedForOfflinePointOfSale, value); }
        }
        /// <summary>
        /// Filled from values[8], key 9.
        /// </summary>
        public string LicensedForBusinessAdvisor
        {
            get { return Parameters.Get((int)Parameter.LicensedForBusinessAdvisor); }
            set { Parameters.Set((int)Parameter.LicensedForBusinessAdvisor, value); }
        }
        /// <summary>
        /// Filled from values[9], key 10.
        /// </summary>
        public string LicensedForBarCodeOCR
        {
            get { return Parameters.Get((int)Parameter.LicensedForBarCodeOCR); }
            set { Parameters.Set((int)Parameter.LicensedForBarCodeOCR, value); }
        }
        /// <summary>
        /// Filled from values[10], key 11.
        /// </summary>
        public string LicensedForEagleMobileInventoryMaintenance
        {
            get { return Parameters.Get((int)Parameter.LicensedForEagleMobileInventoryMaintenance); }
            set { Parameters.Set((int)Parameter.LicensedForEagleMobileInventoryMaintenance, value); }
        }
        /// <summary>
        /// Filled from values[11], key 12.
        /// </summary>
        public string LicensedForEagleMobileLocationMaintenance
        {
            get { return Parameters.Get((int)Parameter.LicensedForEagleMobileLocationMaintenance); }
            set { Parameters.Set((int)Parameter.LicensedForEagleMobileLocationMaintenance, value); }
        }
        /// <summary>
        /// Filled from values[12], key 13.
        /// </summary>
        public string LicensedForEagleMobilePhysicalInventory
        {
            get { return Parameters.Get((int)Parameter.LicensedForEagleMobilePhysicalInventory); }
            set { Parameters.Set((int)Parameter.LicensedForEagleMobilePhysicalInventory, value); }
        }
        /// <summary>
        /// Filled from values[13], key 14.
        /// </summary>
        public string LicensedForEagleMobilePurchasing
        {
            get { return Parameters.Get((int)Parameter.LicensedForEagleMobilePurchasing); }
            set { Parameters.Set((int)Parameter.LicensedForEagleMobilePurchasing, value); }
        }
        /// <summary>
        /// Filled from values[14], key 15.
        /// </summary>
        public string LicensedForEagleMobileReceiving
        {
            get { return Parameters.Get((int)Parameter.LicensedForEagleMobileReceiving); }
            set { Parameters.Set((int)Parameter.LicensedForEagleMobileReceiving, value); }
        }
        /// <summary>
        /// Filled from values[15], key 16.
        /// </summary>
        public string LicensedForEagleMobileOrderVerify
        {
            get { return Parameters.Get((int)Parameter.LicensedForEagleMobileOrderVerify); }
            set { Parameters.Set((int)Parameter.LicensedForEagleMobileOrderVerify, value); }
        }
        /// <summary>
        /// Filled from values[16], key 17.
        /// </summary>
        public string LicensedForLaserCatPartExpertAllLines
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatPartExpertAllLines); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatPartExpertAllLines, value); }
        }
        /// <summary>
        /// Filled from values[17], key 18.
        /// </summary>
        public string LicensedForLaserCatInterchange
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatInterchange); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatInterchange, value); }
        }
        /// <summary>
        /// Filled from values[18], key 19.
        /// </summary>
        public string LicensedForLaserCatInterchangeAllLines
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatInterchangeAllLines); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatInterchangeAllLines, value); }
        }
        /// <summary>
        /// Filled from values[19], key 20.
        /// </summary>
        public string LicensedForLaserCatManufacturerPrices
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatManufacturerPrices); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatManufacturerPrices, value); }
        }
        /// <summary>
        /// Filled from values[20], key 21.
        /// </summary>
        public string LicensedForLaserCatLaborGuide
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatLaborGuide); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatLaborGuide, value); }
        }
        /// <summary>
        /// Filled from values[21], key 22.
        /// </summary>
        public string LicensedForLaserCatServiceIntervals
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatServiceIntervals); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatServiceIntervals, value); }
        }
        /// <summary>
        /// Filled from values[22], key 23.
        /// </summary>
        public string LicensedForLaserCatServiceIntervalsPlus
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatServiceIntervalsPlus); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatServiceIntervalsPlus, value); }
        }
        /// <summary>
        /// Filled from values[23], key 24.
        /// </summary>
        public string LicensedForLaserCatTireBySize
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatTireBySize); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatTireBySize, value); }
        }
        /// <summary>
        /// Filled from values[24], key 25.
        /// </summary>
        public string LicensedForLaserCatTireAllLines
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatTireAllLines); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatTireAllLines, value); }
        }
        /// <summary>
        /// Filled from values[25], key 26.
        /// </summary>
        public string LicensedForLaserCatBuyerAssist
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatBuyerAssist); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatBuyerAssist, value); }
        }
        /// <summary>
        /// Filled from values[26], key 27.
        /// </summary>
        public string LicensedForLaserCatCovertoCover
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatCovertoCover); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatCovertoCover, value); }
        }
        /// <summary>
        /// Filled from values[27], key 28.
        /// </summary>
        public string LicensedForLaserCatVIN
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatVIN); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatVIN, value); }
        }
        /// <summary>
        /// Filled from values[28], key 29.
        /// </summary>
        public string LicensedForLaserCatItemExpert
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatItemExpert); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatItemExpert, value); }
        }
        /// <summary>
        /// Filled from values[29], key 30.
        /// </summary>
        public string LicensedForLaserCatItemExpertAllLines
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatItemExpertAllLines); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatItemExpertAllLines, value); }
        }
        /// <summary>
        /// Filled from values[30], key 31.
        /// </summary>
        public string LicensedForLaserCatRepairExpert
        {
            get { return Parameters.Get((int)Parameter.LicensedForLaserCatRepairExpert); }
            set { Parameters.Set((int)Parameter.LicensedForLaserCatRepairExpert, value); }
        }
        /// <summary>
        /// The last field, filled from values[31] and saved under key 32.
        /// </summary>
        public string LicensedForEagleAnalyticsCompass
        {
            get { return Parameters.Get((int)Parameter.LicensedForEagleAnalyticsCompass); }
            set { Parameters.Set((int)Parameter.LicensedForEagleAnalyticsCompass, value); }
        }

        #region Loading and Saving

        public bool Load(string DataFolder, string BucketId)
        {
            // The base class supplies the stored text; false means it did not parse to a Terminal.
            return FromString(base.Load(DataFolder, BucketId));
        }

        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject iBo = InternalBusinessObject.FromString(BusinessObjectXml);
            // A null parse or a different object type is rejected before LoadInternal, so a failed
            // load leaves every current value in place.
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

        /// <summary>
        /// Keys run from 1 to 32 in the same order as ParseTerminal's positions. Inserting or
        /// renumbering one would shift both the saved data and that mapping.
        /// </summary>
        private enum Parameter
        {
            Invalid = 0,
            TerminalNumber = 1,
            SignedInUser = 2,
            DefaultUser = 3,
            LockinStore = 4,
            SpecialSecurity = 5,
            LicensedForLaserCatPartExpert = 6,
            LicensedForPointOfSale = 7,
            LicensedForOfflinePointOfSale = 8,
            LicensedForBusinessAdvisor = 9,
            LicensedForBarCodeOCR = 10,
            LicensedForEagleMobileInventoryMaintenance = 11,
            LicensedForEagleMobileLocationMaintenance = 12,
            LicensedForEagleMobilePhysicalInventory = 13,
            LicensedForEagleMobilePurchasing = 14,
            LicensedForEagleMobileReceiving = 15,
            LicensedForEagleMobileOrderVerify = 16,
            LicensedForLaserCatPartExpertAllLines = 17,
            LicensedForLaserCatInterchange = 18,
            LicensedForLaserCatInterchangeAllLines = 19,
            LicensedForLaserCatManufacturerPrices = 20,
            LicensedForLaserCatLaborGuide = 21,
            LicensedForLaserCatServiceIntervals = 22,
            LicensedForLaserCatServiceIntervalsPlus = 23,
            LicensedForLaserCatTireBySize = 24,
            LicensedForLaserCatTireAllLines = 25,
            LicensedForLaserCatBuyerAssist = 26,
            LicensedForLaserCatCovertoCover = 27,
            LicensedForLaserCatVIN = 28,
            LicensedForLaserCatItemExpert = 29,
            LicensedForLaserCatItemExpertAllLines = 30,
            LicensedForLaserCatRepairExpert = 31,
            LicensedForEagleAnalyticsCompass = 32
        }
    }
}
