/*
 * Gives callers one entry point to a queue backend and defines the message object it carries. The
 * constructor always uses the file-based backend. QueueObject.Create stamps each message with a
 * sortable id and an MD5 of its body, and ToString and FromString turn it to and from a single XML
 * element. ReceiveMessage takes one message and removes it from the queue. It then checks the body
 * against the stored hash unless configuration turns that off. Connect must be called first,
 * because the backend gives empty or failing results until it is connected.
 */
using DalteVik.Helper;

namespace DalteVik.Queue
{
    public class QueueManager
    {
        /// <summary>
        /// Every call is forwarded to this backend, which is set in the constructor and not
        /// replaced.
        /// </summary>
        private IQueueSystem _qs = null;

        #region Constructor
        public QueueManager()
        {
            _qs = new QueueSystemFileBased();
        }
        #endregion

        public bool Connect()
        {
            return _qs.Connect();
        }

        public bool Disconnect()
        {
            return _qs.Disconnect();
        }

        /// <summary>
        /// Returns null when there is no readable message, when receiving or deleting throws, or
        /// when the body fails its hash check.
        /// </summary>
        public QueueObject ReceiveMessage(string QueueName)
        {
            QueueObject Qo = null;

            try
            {
                if (_qs != null)
                {
                    _qs.ReceiveMessage(QueueName, out Qo);
                }
            }
            catch (System.Exception ex)
            {
                EagleLog.Write("QueueObject Receiving Exception " + ex.ToString(), EagleLog.LogEntryType.Information);
                return null;
            }

            if (Qo == null)
            {
                return null;
            }

            // Now delete the message
            try
            {
                if (_qs != null)
                {
                    // The message is removed by Qo.Id, which matches its stored file name because
                    // SendMessage names the file after the Id. From here on the message is gone
                    // from the queue, so a null return below drops it.
                    _qs.DeleteMessage(QueueName, Qo.Id);
                }
            }
            catch            
            {
                return null;
            }

            // Optionally perform the MD5Hash checks
            EagleConfiguration ec = new EagleConfiguration();
            // The comparison is exact and case-sensitive, so only the string "True" skips the
            // check and a configured "true" still verifies.
            if (ec.Get3appsValue("econnect", "disableqhash", "False") == "True")
            {
                EagleLog.Write("QueueObject Receiving MD5Hash check skipped", EagleLog.LogEntryType.Information);
                return Qo;
            }
            // The hash is recomputed the way Create computed it, so any change to Body after
            // Create makes this fail.
            if (HashHelper.VerifyMd5Hash(StreamHelper.StringToStream(Qo.Body), Qo.BodyMd5))
            {
                // The hash checks out, send the message along
                return Qo;
            }
            else
            {
                EagleLog.Write("QueueObject Receiving failed to verify MD5Hash", EagleLog.LogEntryType.Information);
                return null;
            }
        }

        /// <summary>
        /// List active queues
        /// </summary>
        /// <param name="ClientQueues">A list of queues that are going to the customer</param>
        public void ListClientQueues(out System.Collections.Generic.List<string> ClientQueues)
        {
            if (_qs != null)
            {
                // Only queue names starting with "client-" are returned.
                _qs.ListQueues(out ClientQueues, "client-");
            }
            else
            {
                ClientQueues = new System.Collections.Generic.List<string>();
            }
        }

        public bool SendMessage(string RecipientQueueName, QueueObject Message)
        {
            if (_qs != null)
            {
                return _qs.SendMessage(RecipientQueueName, Message);
            }
            else
            {
                return false;
            }
        }
    }

    [System.Serializable]
    public class QueueObject
    {
        #region Static
        /// <summary>
        /// For example, sequence 42 gives an id of "0000000042_" followed by a new GUID. The
        /// ten-digit padding makes ordinal string order match numeric order, and the receiver
        /// relies on that to take the lowest sequence first.
        /// </summary>
        public static QueueObject Create(string SenderId, string Body, int Sequence)
        {
            QueueObject Qo = new QueueObject();
            Qo.SenderId = SenderId;
            Qo.Id = Sequence.ToString("0000000000") + "_" + System.Guid.NewGuid().ToString();
            Qo.Body = Body;
            Qo.BodyMd5 = HashHelper.GetMd5Hash(StreamHelper.StringToStream(Body));
            return Qo;
        }

        public static QueueObject FromString(string ObjectXml)
        {
            try
            {
                // Any input that fails to parse or deserialize gives null instead of an exception.
                // DTDs are rejected and no external resources are resolved.
                System.IO.StringReader sr = new System.IO.StringReader(ObjectXml);
                System.Xml.XmlTextReader tr = new System.Xml.XmlTextReader(sr);
                tr.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                tr.XmlResolver = null;
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer((typeof(QueueObject)));
                QueueObject qo = (QueueObject)ser.Deserialize(tr);
                tr.Close();
                sr.Close();
                return qo;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Member Variables
        private string _senderId = string.Empty;
        private string _id = string.Empty;
        private string _body = string.Empty;
        private string _bodyMd5 = string.Empty;
        #endregion

        #region Constructors
        public QueueObject()
        {
        }
        #endregion

        #region Operators
        /// <summary>
        /// Writes one XML element with no declaration and no namespace attributes. This is the text
        /// stored for each message and read back by FromString.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = System.Xml.NewLineHandling.None;
            System.Xml.Serialization.XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            // An empty prefix and namespace stop the serializer from adding its default xsi and
            // xsd declarations.
            ns.Add("", "");
            System.Xml.XmlWriter xml = System.Xml.XmlWriter.Create(sb, settings);
            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(this.GetType());
            ser.Serialize(xml, this, ns);
            xml.Flush();
            return sb.ToString();
        }
        #endregion

        #region Properties
        public string SenderId
        {
            get { return _senderId; }
            set { _senderId = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        public string BodyMd5
        {
            get { return _bodyMd5; }
            set { _bodyMd5 = value; }
        }
        #endregion
    }
}
