/*
 * Backs the IBusinessObject members with plain fields, and SerialBusinessObject uses it to hold
 * its id, type, version, name and key-value parameters.
 */
using System;

namespace DalteVik.BusinessObject
{
    internal class CommonBusinessObjectLogic : IBusinessObject
    {
        #region private variables

        /// <summary>
        /// Each instance starts with a fresh GUID as uppercase text, so each new object gets its
        /// own id until another one is assigned.
        /// </summary>
        private String _id = Guid.NewGuid().ToString().ToUpper();
        private int _type = 0;
        private int _version = 0;
        private String _name = String.Empty;
        private Helper.SerializableDictionary<int, String> _parameters = new Helper.SerializableDictionary<int, String>();

        #endregion
        #region public methods
        public String Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Helper.SerializableDictionary<int, String> Parameters
        {
            get { return _parameters; }
            // Assigning null installs an empty dictionary, so Parameters is never null for
            // callers.
            set
            {
                if (value == null)
                {
                    _parameters = new Helper.SerializableDictionary<int, String>();
                }
                else
                {
                    _parameters = value;
                }
            }
        }
        #endregion
    }
}
