/*
 * Holds the ID and MD5 checksum of one stored file, plus the local path of its temporary copy, and
 * converts itself to and from the XML manifest kept beside the data file. Create hashes a local
 * file to fill in the checksum, ToString produces the manifest text uploaded with the object, and
 * FromString rebuilds an instance from a downloaded manifest. The temporary path is never written
 * to XML. After FromString it is therefore empty until the caller sets it to the downloaded data
 * file.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

using DalteVik.Helper;


namespace DalteVik.Storage
{
    /// <summary>
    /// Represents a stored object. I say "stored" to differentiate this from other objects
    /// used in ECOSys, such as a con object. A storage object can be serialized to 
    /// an XML format and restored.
    /// </summary>
    [Serializable]
    public class StorageObject
    {
        /// <summary>
        /// Create a storage object.
        /// </summary>
        /// <param name="StorageObjectId"></param>
        /// <param name="TemporaryFilePath"></param>
        /// <returns></returns>
        public static StorageObject Create(string StorageObjectId, string TemporaryFilePath)
        {
            StorageObject so = new StorageObject();
            so.StorageObjectId = StorageObjectId;
            so.TemporaryFilePath = TemporaryFilePath;

            // The MD5 is taken over the file as it is at this moment. If the file changes before
            // upload, the manifest and the data disagree, and the download check in StorageManager
            // rejects the object.
            FileStream fs = File.OpenRead(TemporaryFilePath);
            so.StorageObjectMd5 = HashHelper.GetMd5Hash(fs);

            fs.Close();

            return so;
        }

        /// <summary>
        /// Create a new storage object from an XML string.
        /// </summary>
        /// <param name="xml">String containing storage object data in XML format.</param>
        /// <returns>Instance of storage object.</returns>
        public static StorageObject FromString(string xml)
        {
            try
            {
                System.IO.StringReader strRead = new System.IO.StringReader(xml);
                System.Xml.XmlTextReader xmlRead = new System.Xml.XmlTextReader(strRead);
                // With no resolver, external references in the XML, such as DTDs or external
                // entities, are not fetched.
                xmlRead.XmlResolver = null;
                xmlRead.DtdProcessing = System.Xml.DtdProcessing.Prohibit;

                System.Xml.Serialization.XmlSerializer Deserializer = new System.Xml.Serialization.XmlSerializer(typeof(StorageObject));

                StorageObject so = (StorageObject)Deserializer.Deserialize(xmlRead);

                xmlRead.Close();
                strRead.Close();

                return so;
            }
            catch
            {
                // Any parse or type error becomes null, which GetObject logs as a failed manifest
                // read.
                return null;
            }
        }

        /// <summary>
        /// Returns the storage object in XML format.
        /// </summary>
        /// <returns>Storage object in XML format.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Create a new XmlWriterSettings instance that omits an
            // XML declaration.
            XmlWriterSettings settings = new XmlWriterSettings();

            // Omitting the declaration and clearing the default xsi and xsd namespace attributes
            // (the empty prefix added below) keeps the manifest minimal. NewLineHandling.None
            // writes newline characters in values unchanged.
            settings.OmitXmlDeclaration = true;

            settings.NewLineHandling = NewLineHandling.None;

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();

            namespaces.Add("", "");

            XmlWriter xw = XmlWriter.Create(sb, settings);

            XmlSerializer serializer = new XmlSerializer(this.GetType());

            serializer.Serialize(xw, this, namespaces);

            xw.Flush();

            return sb.ToString();
        }

        /// <summary>
        /// Path of temporary file where the storage object has been stored.
        /// Note that this exists to support writing the storage object to storage.
        /// It does not get serialized.
        /// </summary>
        [XmlIgnore]
        public string TemporaryFilePath
        {
            get { return _temporaryFilePath; }
            set { _temporaryFilePath = value; }
        }

        /// <summary>
        /// Storage object ID.
        /// </summary>
        public string StorageObjectId
        {
            get { return _storageObjectId; }
            set { _storageObjectId = value; }
        }

        /// <summary>
        /// MD5 sum of storage object's file contents.
        /// </summary>
        public string StorageObjectMd5
        {
            get { return _storageObjectMd5; }
            set { _storageObjectMd5 = value; }
        }

        /// <summary>
        /// Fields start as empty strings rather than null so an unset object still serializes with
        /// empty elements.
        /// </summary>
        private string _storageObjectId = String.Empty;
        private string _storageObjectMd5 = String.Empty;
        private string _temporaryFilePath = String.Empty;
    }
}
