/*
 * Receives, lists and sends queue messages through a file-based queue system created in the
 * constructor. ReceiveMessage reads a message and deletes it from the queue. It then returns the
 * message only if the body matches the stored MD5 or configuration turns that check off. A failed
 * read, a failed delete or a hash mismatch all give null.
 */
using DalteVik.Helper;
using System;
using System.Collections.Generic;

namespace DalteVik.Queue
{
    public class QueueManager
    {
        private IQueueSystem _qs = null;

        public QueueManager()
        {
            _qs = new QueueSystemFileBased();
        }

        public bool Connect()
        {
           return _qs.Connect();
        }

        public bool Disconnect()
        {
            return _qs.Disconnect();
        }

        public QueueObject ReceiveMessage(string QueueName)
        {
            QueueObject TheMessage = null;
            try
            {
                if (_qs != null)
                {
                    _qs.ReceiveMessage(QueueName, out TheMessage);
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write("QueueObject Receiving Exception " + ex.ToString(), EagleLog.LogEntryType.Exception);
                return null;
            }
            if (TheMessage == null) { return null; }
            try
            {
                if (_qs != null)
                {
                    // Deletion happens before the hash check, so a message that fails verification
                    // is still removed from the queue. If the delete throws, null is returned even
                    // though the message was read.
                    _qs.DeleteMessage(QueueName, TheMessage.Id);
                }
            }
            catch
            {
                return null;
            }

            EagleConfiguration Config = new EagleConfiguration();
            // The flag must be exactly the text True; values such as true or TRUE leave the check
            // on.
            if (Config.Get3appsValue("econnect", "disableqhash", "False") == "True")
            {
                EagleLog.Write("QueueObject Receiving MD5Hash check skipped", EagleLog.LogEntryType.Exception);
                return TheMessage;
            }

            // The body is turned into a stream by StreamHelper, hashed, and compared with the
            // message's BodyMd5.
            if (HashHelper.VerifyMd5Hash(StreamHelper.StringToStream(TheMessage.Body), TheMessage.BodyMd5))
            {
                return TheMessage;
            }
            else
            {
                EagleLog.Write("QueueObject Receiving failed to verify MD5Hash", EagleLog.LogEntryType.Exception);
                return null;
            }
        }

        public void ListClientQueues(out List<string> ClientQueues)
        {
            if (_qs != null)
            {
                // Only queues whose names begin with client- are listed.
                _qs.ListQueues(out ClientQueues, "client-");
            }
            else
            {
                ClientQueues = new List<string>();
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
}
