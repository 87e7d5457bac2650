using System;
using System.Xml.Serialization;
using DalteVik.Helper;

namespace DalteVik.BusinessObject
{
    /// <summary>
    /// This class is intended for internal use, usually for serializing and deserializing data.
    /// It holds the identifier, type, version, name, parameters and child business objects
    /// that <see cref="BaseBusinessObject{T}"/> builds on.
    /// This is the base class shared between classes defined in this namespace.
    /// <seealso cref="BaseBusinessObject{T}"/>
    /// <seealso cref="BaseBusinessObjectCollection{T, U}"/>
    /// </summary>
    public class InternalBusinessObject : IBusinessObject
    {
        private CommonBusinessObjectLogic cbol;
        private SerializableDictionary<string, InternalBusinessObject> _businessObjects;

        public InternalBusinessObject()
        {
            cbol = new CommonBusinessObjectLogic();
            _businessObjects = new SerializableDictionary<string, InternalBusinessObject>();
        }

        /// <summary>
        /// Generates the equivalent string representation of the XML object
        /// </summary>
        public new string ToString()
        {
            SerialBusinessObject sbo = new SerialBusinessObject();
            CopyToSerial(this, sbo);
            return sbo.ToString();
        }

        /// <summary>
        /// Generates an instance of the <see cref="InternalBusinessObject"/> class from the XML representation
        /// supplied from <paramref name="BusinessObjectXml"/>
        /// </summary>
        /// <param name="BusinessObjectXml">The XML representation of the Business Object</param>
        /// <returns>An instance of the <see cref="InternalBusinessObject"/> class</returns>
        internal static InternalBusinessObject FromString(string BusinessObjectXml)
        {
            SerialBusinessObject sbo = Serializer<SerialBusinessObject>.FromString(BusinessObjectXml);
            InternalBusinessObject bboc = new InternalBusinessObject();
            CopyToBase(sbo, bboc);
            return bboc;
        }

        /// <summary>
        /// Copies the values of the Source business object to the Target instance.
        /// </summary>
        /// <param name="Source">The source object to be copied from</param>
        /// <param name="Target">The target object to be copied to</param>
        private static void Copy(IBusinessObject Source, IBusinessObject Target)
        {
            if (Source != null && Target != null)
            {
                Target.Id = Source.Id;
                Target.Type = Source.Type;
                Target.Version = Source.Version;
                Target.Name = Source.Name;
                Target.Parameters = Source.Parameters;
            }
        }

        /// <summary>
        /// Copies the values of the Source <see cref="InternalBusinessObject"/> to the Target instance,
        /// including its child business objects.
        /// </summary>
        /// <param name="Source">The source object to be copied from</param>
        /// <param name="Target">The target object to be copied to</param>
        internal static void CopyInternal(InternalBusinessObject Source, InternalBusinessObject Target)
        {
            Copy(Source, Target);
            if (Source != null && Target != null)
            {
                Target.BusinessObjects = Source.BusinessObjects;
            }
        }

        /// <summary>
        /// Copies the source <see cref="SerialBusinessObject"/> and assigns the values the
        /// target <see cref="InternalBusinessObject"/>
        /// </summary>
        /// <param name="sbo">The source <see cref="SerialBusinessObject"/></param>
        /// <param name="bboc">The target <see cref="InternalBusinessObject"/></param>
        private static void CopyToBase(SerialBusinessObject sbo,
            InternalBusinessObject bboc)
        {
            if (sbo == null)
            {
                bboc = null;
            }
            else
            {
                Copy(sbo, bboc);
                if (sbo.SerialBusinessObjects == null)
                {
                    bboc.BusinessObjects = null;
                }
                else
                {
                    if (bboc.BusinessObjects == null)
                    {
                        bboc.BusinessObjects = new SerializableDictionary<string,InternalBusinessObject>();
                    }
                    foreach (SerialBusinessObject i in sbo.SerialBusinessObjects.Values)
                    {
                        InternalBusinessObject ibo = new InternalBusinessObject();
                        CopyToBase(i, ibo);
                        bboc.BusinessObjects.Add(ibo.Id, ibo);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the source <see cref="InternalBusinessObject"/> and assigns the values the
        /// target <see cref="SerialBusinessObject"/>
        /// </summary>
        /// <param name="bboc">The source <see cref="InternalBusinessObject"/></param>
        /// <param name="sbo">The target <see cref="SerialBusinessObject"/></param>
        private static void CopyToSerial(InternalBusinessObject bboc,
            SerialBusinessObject sbo)
        {
            Copy(bboc, sbo);
            if (bboc.BusinessObjects == null)
            {
                sbo.SerialBusinessObjects = null;
            }
            else
            {
                if (sbo.SerialBusinessObjects == null)
                {
                    sbo.SerialBusinessObjects = new SerializableDictionary<string,SerialBusinessObject>();
                }
                foreach (InternalBusinessObject i in bboc.BusinessObjects.Values)
                {
                    SerialBusinessObject ibo = new SerialBusinessObject();
                    CopyToSerial(i, ibo);
                    sbo.SerialBusinessObjects.Add(ibo.Id, ibo);
                }
            }
        }

        internal string Id
        {
            get { return cbol.Id; }
            set { cbol.Id = value; }
        }

        internal int Type
        {
            get { return cbol.Type; }
            set { cbol.Type = value; }
        }

        internal int Version
        {
            get { return cbol.Version; }
            set { cbol.Version = value; }
        }

        internal string Name
        {
            get { return cbol.Name; }
            set { cbol.Name = value; }
        }

        internal SerializableDictionary<int, string> Parameters
        {
            get { return cbol.Parameters; }
            set { cbol.Parameters = value; }
        }

        internal SerializableDictionary<string, InternalBusinessObject> BusinessObjects
        {
            get { return _businessObjects; }
            set
            {
                if (value == null)
                {
                    _businessObjects = new SerializableDictionary<string, InternalBusinessObject>();
                }
                else
                {
                    _businessObjects = value;
                }
            }
        }

        string IBusinessObject.Id
        {
            get { return cbol.Id; }
            set { cbol.Id = value; }
        }

        int IBusinessObject.Type
        {
            get { return cbol.Type; }
            set { cbol.Type = value; }
        }

        int IBusinessObject.Version
        {
            get { return cbol.Version; }
            set { cbol.Version = value; }
        }

        string IBusinessObject.Name
        {
            get { return cbol.Name; }
            set { cbol.Name = value; }
        }

        SerializableDictionary<int, string> IBusinessObject.Parameters
        {
            get { return cbol.Parameters; }
            set { cbol.Parameters = value; }
        }
    }
}
