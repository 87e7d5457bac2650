/*
 * Removes characters that XmlConvert rejects and keeps valid surrogate pairs.
 */
using System.Text;
using System.Xml;

namespace DalteVik.Helper
{
    public static class XmlHelper
    {
        /// <summary>
        /// Drops the characters that XML 1.0 cannot hold, so that a value always serializes.
        /// </summary>
        public static string SanitizeXmlString(string value)
        {
            if (value == null)
                return null;
            StringBuilder result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                // Each half of a surrogate pair fails IsXmlChar on its own. A high surrogate at i
                // is therefore kept together with the low one at i+1 when they form a valid pair,
                // and ++i skips the low half. A lone surrogate is dropped.
                if (XmlConvert.IsXmlChar(value[i]))
                    result.Append(value[i]);
                else if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
                    result.Append(value[i]).Append(value[++i]);
            }
            return result.ToString();
        }
    }
}
