/*
 * Dictionary that XmlSerializer can read and write as a list of item elements, each with a key
 * child and a value child. The contents of key and value are produced by XmlSerializers for TKey
 * and TValue. ReadXml adds the items it can parse and passes over a node that fails, so one bad
 * item does not stop the read. WriteXml cleans string keys and values through XmlHelper before
 * writing them and lets any serialization error propagate to the caller.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;

namespace DalteVik.Helper
{
    /// <summary>
    /// Root element name used when the dictionary itself is serialized as the top-level object.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region IXmlSerializable Members
        /// <summary>
        /// IXmlSerializable accepts null here when no schema is supplied.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Must be read before Read(): an empty <dictionary/> has no end element, so after
            // moving past it there is nothing left to consume.
            bool wasEmpty = reader.IsEmptyElement;

            reader.Read();

            if (wasEmpty)
                return;

            // Depth of the item elements; the recovery code in the catch uses it to climb back to
            // item level.
            int depth = reader.Depth;
            // The loop ends at the end element of the wrapper.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                try
                {
                    reader.ReadStartElement("item");
                    reader.ReadStartElement("key");

                    TKey key = (TKey)keySerializer.Deserialize(reader);

                    reader.ReadEndElement();
                    reader.ReadStartElement("value");

                    TValue value = (TValue)valueSerializer.Deserialize(reader);

                    reader.ReadEndElement();

                    // A duplicate key throws from Add and is handled by the catch, so the first
                    // value is kept and never overwritten.
                    this.Add(key, value);

                    reader.ReadEndElement();
                    // MoveToContent skips whitespace between items, so the loop test sees either
                    // the next element or the wrapper's end.
                    reader.MoveToContent();
                }
                catch (Exception)
                {
                    // The node that failed, a whole item or another element, is passed over so
                    // that the reading goes on with the next one.
                    while (reader.Depth > depth && reader.Read()) { }
                    if (reader.Depth == depth)
                        reader.Skip();
                    reader.MoveToContent();
                }
            }
            // Consumes the wrapper's end element so that the caller's reader continues after the
            // dictionary.
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty prefix and namespace pair keeps the serializer from adding xsi and xsd
            // namespace declarations to each key and value.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            // Locks on the object that Keys returns; this only excludes other code that locks the
            // same object.
            lock (this.Keys)
            {
                foreach (TKey key in Keys)
                {
                    writer.WriteStartElement("item");

                    writer.WriteStartElement("key");

                    try
                    {
                        // String keys are cleaned as text before they are written; keys of other
                        // types go to the serializer unchanged.
                        if (typeof(TKey) == typeof(string))
                        {
                            keySerializer.Serialize(writer, XmlHelper.SanitizeXmlString(key.ToString()), ns);
                        }
                        else
                        {
                            keySerializer.Serialize(writer, key, ns);
                        }
                    }
                    catch (Exception)
                    {
                        // A key that cannot be written fails the write rather than leave it empty.
                        throw;
                    }

                    writer.WriteEndElement();
                    writer.WriteStartElement("value");

                    try
                    {
                        TValue value = this[key];

                        if (typeof(TValue) == typeof(string))
                        {
                            // The cast through object is needed to turn a generic TValue into a
                            // string.
                            valueSerializer.Serialize(writer, XmlHelper.SanitizeXmlString((string)(object)value), ns);
                        }
                        else
                        {
                            valueSerializer.Serialize(writer, value, ns);
                        }
                    }
                    catch (Exception)
                    {
                        // A value that cannot be written fails the write rather than leave it empty.
                        throw;
                    }

                    // The first call closes value and the second closes item.
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
            }
        }
        #endregion
    }
}
