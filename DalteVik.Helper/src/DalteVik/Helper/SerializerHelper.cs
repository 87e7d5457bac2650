/*
 * Instance counterpart of Serializer<T> that turns a given T into XML text and back with the same
 * settings. Writing omits the XML declaration and namespace attributes, and reading uses no
 * external resolver. ToObject returns default(T) for empty or invalid text and keeps the error
 * message on this instance, while ToXml lets serialization errors propagate to the caller.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace DalteVik.Helper
{
    public class SerializerHelper<T>
    {
        /// <summary>
        /// Holds only the latest failure message; a successful call does not clear it.
        /// </summary>
        public String LastToObjectException = string.Empty;
        public string ToXml(T t)
        {
            System.Text.StringBuilder serializedBuilder = new System.Text.StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.None;

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace pair keeps xsi and xsd declarations out of the output.
            ns.Add("", "");

            XmlWriter serializationWriter = XmlWriter.Create(serializedBuilder, settings);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            xmlSerializer.Serialize(serializationWriter, t, ns);
            serializationWriter.Flush();
            return serializedBuilder.ToString();
        }

        public T ToObject(String s)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                    return default(T);

                StringReader stringReader = new StringReader(s);

                XmlTextReader xmlTextReader = new XmlTextReader(stringReader);
                // A null XmlResolver stops external entities and DTDs from being fetched.
                xmlTextReader.XmlResolver = null;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                T returnValue = (T)xmlSerializer.Deserialize(xmlTextReader);

                xmlTextReader.Close();
                stringReader.Close();

                return returnValue;
            }
            catch (Exception ex)
            {
                LastToObjectException = ex.Message;
                return default(T);
            }
        }
    }
}
