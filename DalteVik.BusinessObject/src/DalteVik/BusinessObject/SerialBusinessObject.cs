/*
 * A serializable business object that passes its id, type, version, name and parameters through to
 * a private CommonBusinessObjectLogic. It also holds child objects of its own type under text
 * keys, so records can nest to any depth.
 */
using System;
using Helper = DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    [Serializable]
    public class SerialBusinessObject : Helper.Serializer<SerialBusinessObject>, IBusinessObject
    {
        /// <summary>
        /// All IBusinessObject members read and write this instance, including its rule that turns
        /// a null Parameters into an empty dictionary.
        /// </summary>
        private CommonBusinessObjectLogic cbol = new CommonBusinessObjectLogic();
        #region public methods
        public String Id
        {
            get { return cbol.Id; }
            set { cbol.Id = value; }
        }
        public int Type
        {
            get { return cbol.Type; }
            set { cbol.Type = value; }
        }
        public int Version
        {
            get { return cbol.Version; }
            set { cbol.Version = value; }
        }
        public String Name
        {
            get { return cbol.Name; }
            set { cbol.Name = value; }
        }

        public Helper.SerializableDictionary<int, String> Parameters
        {
            get { return cbol.Parameters; }
            set { cbol.Parameters = value; }
        }
        private Helper.SerializableDictionary<String, SerialBusinessObject> _serialBusinessObjects = new Helper.SerializableDictionary<String, SerialBusinessObject>();

        public Helper.SerializableDictionary<String, SerialBusinessObject> SerialBusinessObjects
        {
            get { return _serialBusinessObjects; }
            // Assigning null installs an empty dictionary, so SerialBusinessObjects is never null
            // and children can be added without a check.
            set
            {
                if (value == null)
                {
                    _serialBusinessObjects = new Helper.SerializableDictionary<String, SerialBusinessObject>();
                }
                else
                {
                    _serialBusinessObjects = value;
                }
            }
        }
        #endregion
    }
}
