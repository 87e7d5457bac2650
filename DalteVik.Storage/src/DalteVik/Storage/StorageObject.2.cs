/*
 * Describes a stored object by its id and MD5 hash, plus a local temporary file path that is kept
 * out of the XML. Create fills in the MD5 by hashing the file at the given path. ToString and
 * FromString convert the object to compact XML and back, so a round trip loses the temporary path,
 * which comes back empty.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DalteVik.Storage
{
    [Serializable]
	public class StorageObject
	{
        public static StorageObject Create(string StorageObjectId, string TemporaryFilePath)
        {
            StorageObject so = new StorageObject();
            so.StorageObjectId = StorageObjectId;
            so.TemporaryFilePath = TemporaryFilePath;
            // File.OpenRead throws if the file is missing, and nothing here catches that
            // exception.
            FileStream fs = File.OpenRead(TemporaryFilePath);
            so.StorageObjectMd5 = Helper.HashHelper.GetMd5Hash(fs);
            fs.Close();
            return so;
        }

		public static StorageObject FromString(string xml)
		{
			try
			{
				StringReader sr = new StringReader(xml);
				XmlTextReader tr = new XmlTextReader(sr);
				// DTDs are refused and no resolver is set, so the input cannot bring in external
				// entities.
				tr.DtdProcessing = DtdProcessing.Prohibit;
				tr.XmlResolver = null;
				XmlSerializer serializer = new XmlSerializer(typeof(StorageObject));
				StorageObject so = (StorageObject)serializer.Deserialize(tr);
				tr.Close();
				sr.Close();

				return so;
			}
			catch
			{
				// Any malformed or mismatched XML produces null instead of an exception.
				return null;
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			// With no declaration and an empty namespace mapping, the output is a single root
			// element with no xmlns attributes.
			settings.OmitXmlDeclaration = true;
			settings.NewLineHandling = NewLineHandling.None;
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			ns.Add("", ""); //no namespaces
			XmlWriter tw = XmlWriter.Create(sb, settings);
			XmlSerializer serializer = new XmlSerializer(this.GetType());
			serializer.Serialize(tw, this, ns);
			tw.Flush();
			return sb.ToString();
		}

		#region Member Properties
		private string _storageObjectId = string.Empty;

		private string _storageObjectMd5 = string.Empty;

		private string _temporaryFilePath = string.Empty;

		/// <summary>
		/// Excluded from serialization, so an object built by FromString keeps this value as an
		/// empty string.
		/// </summary>
		[XmlIgnore]
		public string TemporaryFilePath
		{
			get { return _temporaryFilePath; }
			set { _temporaryFilePath = value; }
		}

		public string StorageObjectId
		{
			get { return _storageObjectId; }
			set { _storageObjectId = value; }
		}

		public string StorageObjectMd5
		{
			get { return _storageObjectMd5; }
			set { _storageObjectMd5 = value; }
		}
		#endregion
	}
}
