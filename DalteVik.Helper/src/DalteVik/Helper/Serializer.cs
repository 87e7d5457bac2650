/*
 * Base class for types that turn themselves into XML and back. ToString writes the instance as T
 * with no XML declaration and no namespace attributes. FromString parses such text into a new T,
 * returning default(T) for null, empty or unparseable text and recording the error message in a
 * static field that every caller using the same T shares.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace DalteVik.Helper
{
    public class Serializer<T>
    {
        /// <summary>
        /// The last error is cleared only when parsing is attempted; empty input returns default(T)
        /// and leaves any earlier message in place.
        /// </summary>
        public static T FromString(string xml)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                    return default(T);

                LastFromStringException = string.Empty;
                StringReader stringReader = new StringReader(xml);

                XmlTextReader xmlTextReader = new XmlTextReader(stringReader);
                // A null XmlResolver stops external entities and DTDs from being fetched while the
                // text is parsed.
                xmlTextReader.XmlResolver = null;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                T returnValue = (T)xmlSerializer.Deserialize(xmlTextReader);

                xmlTextReader.Close();
                stringReader.Close();

                return returnValue;
            }
            catch(Exception e)
            {
                LastFromStringException = e.Message;
                EagleLog.Write("Error deserializing object. " + e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Static in a generic class, so there is one value per T, shared by all callers of
        /// FromString for that T.
        /// </summary>
        public static string LastFromStringException = string.Empty;

        public override string ToString()
        {
            StringBuilder serializedBuilder = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.None;

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            XmlWriter serializationWriter = XmlWriter.Create(serializedBuilder, settings);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            // Serializes this as type T, so the instance must be assignable to T or Serialize
            // throws.
            xmlSerializer.Serialize(serializationWriter, this, ns);
            serializationWriter.Flush();
            return serializedBuilder.ToString();
        }
    }
}
