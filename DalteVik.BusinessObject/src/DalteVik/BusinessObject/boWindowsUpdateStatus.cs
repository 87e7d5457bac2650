/*
 * Holds an operating-system update status as text values under fixed integer keys, each exposed as
 * a string property over the inherited Parameters store. Every property reads and writes through
 * Parameters.Get and Parameters.Set, using a member of the private Parameter enum as the key. Load
 * takes the text returned by the base Load for a folder and bucket and hands it to FromString.
 * FromString rebuilds the record only when the parsed object carries this record's type. Save
 * forwards to the base.
 */
using System;
using System.Collections.Generic;

namespace DalteVik.BusinessObject
{
    public class boWindowsUpdateStatus : BaseBusinessObject<boWindowsUpdateStatus>
    {
        /// <summary>
        /// Passes the WindowsUpdate type (49), the number 1 and a display text to the base.
        /// </summary>
        public boWindowsUpdateStatus() : base(BusinessObjectType.WindowsUpdate, 1, "The WindowsUpdate Status") { }

        /// <summary>
        /// The numbers of these members are the storage keys, so renumbering one moves its property
        /// to a different key. Invalid (0) is not used by any property.
        /// </summary>
        private enum Parameter
        {

            Invalid = 0,
            UpdateServiceEnabled = 1,
            AutomaticUpgradeEnabled = 2,
            MandatoryUpdates = 3,
            OptionalUpdates = 4,
            HiddenUpdates = 5,
            RebootRequiringUpdates = 6,
            EulaAcceptedUpdates = 7,
            DownloadedUpdates = 8,
            BetaVersionUpdates = 9,
            InstalledUpdates = 10,
            TotalUpdates = 11,
            UpdateDescription = 12,
            PendingReboot = 13,
            UpdateTime = 14,
            MsiInstallationInProgress = 15,
            CheckingUpdates = 16,
            StatusCode = 17,
            StatusDescription = 18

        }
        
        #region public methods
        /// <summary>
        /// Returns the SortedDictionary from Parameters.GetCopyOfDictionary, so entries come out in
        /// ascending key order, e.g. UpdateServiceEnabled (1) before TotalUpdates (11).
        /// </summary>
        public SortedDictionary<int, string> GetParameters()
        {
            SortedDictionary<int, string> temp = Parameters.GetCopyOfDictionary();
            return temp;
        }

        /// <summary>
        /// Forwards to Parameters. Each property getter below passes its own key to Parameters.Get,
        /// e.g. 13 for PendingReboot.
        /// </summary>
        public int GetLastIdRetrieved()
        {
            return Parameters.GetLastIdRetrieved();
        }


        /// <summary>
        /// Every property follows this pattern: the getter and setter cast the matching Parameter
        /// member to int and use it as the key, and values stay plain strings with no parsing or
        /// checking.
        /// </summary>
        public String UpdateServiceEnabled
        {
            get { return Parameters.Get((int)Parameter.UpdateServiceEnabled); }
            set { Parameters.Set((int)Parameter.UpdateServiceEnabled, value); }
        }
        public String AutomaticUpgradeEnabled
        {
            get { return Parameters.Get((int)Parameter.AutomaticUpgradeEnabled); }
            set { Parameters.Set((int)Parameter.AutomaticUpgradeEnabled, value); }
        }
        /// <summary>
        /// Declared third but stored under key 11, because the key comes from the enum and not from
        /// the order of the properties.
        /// </summary>
        public String TotalUpdates
        {
            get { return Parameters.Get((int)Parameter.TotalUpdates); }
            set { Parameters.Set((int)Parameter.TotalUpdates, value); }
        }
        public String MandatoryUpdates
        {
            get { return Parameters.Get((int)Parameter.MandatoryUpdates); }
            set { Parameters.Set((int)Parameter.MandatoryUpdates, value); }
        }
        public String OptionalUpdates
        {
            get { return Parameters.Get((int)Parameter.OptionalUpdates); }
            set { Parameters.Set((int)Parameter.OptionalUpdates, value); }
        }
        public String HiddenUpdates
        {
            get { return Parameters.Get((int)Parameter.HiddenUpdates); }
            set { Parameters.Set((int)Parameter.HiddenUpdates, value); }
        }
        public String RebootRequiringUpdates
        {
            get { return Parameters.Get((int)Parameter.RebootRequiringUpdates); }
            set { Parameters.Set((int)Parameter.RebootRequiringUpdates, value); }
        }
        public String EulaAcceptedUpdates
        {
            get { return Parameters.Get((int)Parameter.EulaAcceptedUpdates); }
            set { Parameters.Set((int)Parameter.EulaAcceptedUpdates, value); }
        }
        public String DownloadedUpdates
        {
            get { return Parameters.Get((int)Parameter.DownloadedUpdates); }
            set { Parameters.Set((int)Parameter.DownloadedUpdates, value); }
        }
        public String BetaVersionUpdates
        {
            get { return Parameters.Get((int)Parameter.BetaVersionUpdates); }
            set { Parameters.Set((int)Parameter.BetaVersionUpdates, value); }
        }
        public String InstalledUpdates
        {
            get { return Parameters.Get((int)Parameter.InstalledUpdates); }
            set { Parameters.Set((int)Parameter.InstalledUpdates, value); }
        }

        public String PendingReboot
        {
            get { return Parameters.Get((int)Parameter.PendingReboot); }
            set { Parameters.Set((int)Parameter.PendingReboot, value); }
        }
        public String UpdateDescription
        {
            get { return Parameters.Get((int)Parameter.UpdateDescription); }
            set { Parameters.Set((int)Parameter.UpdateDescription, value); }
        }
        public String MsiInstallationInProgress
        {
            get { return Parameters.Get((int)Parameter.MsiInstallationInProgress); }
            set { Parameters.Set((int)Parameter.MsiInstallationInProgress, value); }
        }
        public String UpdateTime
        {
            get { return Parameters.Get((int)Parameter.UpdateTime); }
            set { Parameters.Set((int)Parameter.UpdateTime, value); }
        }
        public String CheckingUpdates
        {
            get { return Parameters.Get((int)Parameter.CheckingUpdates); }
            set { Parameters.Set((int)Parameter.CheckingUpdates, value); }
        }
        public String StatusCode
        {
            get { return Parameters.Get((int)Parameter.StatusCode); }
            set { Parameters.Set((int)Parameter.StatusCode, value); }
        }
        public String StatusDescription
        {
            get { return Parameters.Get((int)Parameter.StatusDescription); }
            set { Parameters.Set((int)Parameter.StatusDescription, value); }
        }

        /// <summary>
        /// Succeeds only when the text from the base Load parses and matches this record's type,
        /// and returns false otherwise.
        /// </summary>
        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }

        /// <summary>
        /// Forwards to the base Save with the same folder and bucket pair that Load takes.
        /// </summary>
        public bool Save(string DataFolder, string BucketId)
        {
            return base.Save(DataFolder, BucketId);
        }

        /// <summary>
        /// Parses the text with InternalBusinessObject.FromString and moves the result into this
        /// record through LoadInternal.
        /// </summary>
        public bool FromString(string BusinessObjectXml)
        {
            InternalBusinessObject ibo = InternalBusinessObject.FromString(BusinessObjectXml);
            // A null parse result, or a Type number other than this record's own, rejects the text
            // before LoadInternal runs, so a failed call leaves the record as it was.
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

        /// <summary>
        /// Public status numbers, separate from the Parameter keys. The values are sparse, and
        /// casting an unlisted int to an enum still succeeds in C#, so text converted to this enum
        /// needs a check such as Enum.IsDefined.
        /// </summary>
        public enum WindowsUpdateStatusCode
        {
            Uninitialized = 0,
            WinUpdException = 8,
            WaitingToInstall = 22,
            Pretending = 111,
            Uptodate = 400,
            Out_of_Date = 420,
            CheckingUpdates = 440,
            UpdatesAvailable = 460,
            InstallingUpdates = 824,
            RebootRequired = 826,
            Disabled = 999


        }
    

     


    }

}
