/*
 * Stores queues as directories over a file-transfer connection. Each queue is a directory with a
 * "queue" subdirectory, and each message is one XML file named after its id. Connect obtains the
 * transfer object once, and until then every other method returns an empty, false or null result.
 * Sending and receiving both create the queue first, so neither needs it to exist beforehand.
 * Receiving only reads, and removing a message is left to DeleteMessage.
 */
using DalteVik.Helper;

namespace DalteVik.Queue
{
    public class QueueSystemFileBased : IQueueSystem
    {
        /// <summary>
        /// This stays null until Connect obtains a transfer object, and every other method tests it
        /// to see whether it is connected.
        /// </summary>
        private IFileTransfer _ft = null;

        public QueueSystemFileBased()
        {
        }

        public bool Connect()
        {
            if (_ft == null)
            {
                _ft = FileTransferFactory.GetFileTransferObject();
            }

            // Later calls reuse the object already obtained.
            return _ft != null;
        }

        public bool Disconnect()
        {
            if (_ft == null)
            {
                return false;
            }

            return _ft.Disconnect();
        }

        public void ListQueues(out System.Collections.Generic.List<string> QueueNames, string QueueNamePrefix)
        {
            if (_ft == null)
            {
                QueueNames = new System.Collections.Generic.List<string>();
            }
            else
            {
                // Queue names are the root directory names, filtered by the given prefix.
                _ft.ListDirectories("", out QueueNames, QueueNamePrefix);
            }
        }

        public void CreateQueue(string QueueName)
        {
            if (_ft == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(QueueName))
            {
                return;
            }

            System.Collections.Generic.List<string> Queues = null;
            // If this listing comes back null, the queue directory is not made.
            _ft.ListDirectories("", out Queues);

            if (Queues != null)
            {
                if (!Queues.Contains(QueueName))
                {
                    _ft.MakeDirectory(QueueName);
                }
            }

            Queues = null;
            _ft.ListDirectories(QueueName, out Queues);
            if (Queues != null)
            {
                if (!Queues.Contains("queue"))
                {
                    // Messages live in this subdirectory.
                    _ft.MakeDirectory(QueueName + "/queue");
                }
            }
        }

        public void DeleteQueue(string QueueName)
        {
            if (_ft == null)
            {
                return;
            }
            _ft.RemoveDirectory(QueueName, true);
        }

        public bool SendMessage(string QueueName, QueueObject Message)
        {
            if (_ft == null)
            {
                return false;
            }
            bool Result = false;
            try
            {
                this.CreateQueue(QueueName);
                string TempFile = PathHelper.GetTempFileName();
                System.IO.File.WriteAllText(TempFile, Message.ToString());
                // The remote path is <queue>/queue/<Id>.xml, which is the same path DeleteMessage
                // builds from the Id.
                Result = _ft.UploadFile(QueueName + @"/queue/" + Message.Id + ".xml", TempFile);
                System.IO.File.Delete(TempFile);
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and reported as false instead of being thrown.
                EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
            }
            return Result;
        }

        public void ReceiveMessage(string QueueName, out QueueObject Message)
        {
            System.Collections.Generic.List<string> Files;
            Message = null;
            if (_ft == null)
            {
                return;
            }

            try
            {
                this.CreateQueue(QueueName);
                // A false return from the listing leaves Message null.
                if (_ft.ListDirectories(QueueName + @"/queue", out Files))
                {
                    // Message ids begin with the zero-padded sequence: the oldest is received first,
                    // whatever order the server lists them in (an SFTP listing is unsorted).
                    Files.Sort(System.StringComparer.Ordinal);
                    foreach (string FileName in Files)
                    {
                        if (string.IsNullOrEmpty(FileName))
                        {
                            continue;
                        }

                        // Only want xml files
                        if (!FileName.ToLower().EndsWith(".xml"))
                        {
                            continue;
                        }

                        string TempFile = PathHelper.GetTempFileName();
                        if (_ft.DownloadFile(QueueName + @"/queue/" + FileName, TempFile))
                        {
                            // A file that fails to download or parse leaves Message null, so the
                            // loop moves on to the next file. That file stays in the queue.
                            Message = QueueObject.FromString(System.IO.File.ReadAllText(TempFile));
                        }
                        System.IO.File.Delete(TempFile);
                        if (Message != null)
                        {
                            // The loop stops at the first message that reads back, so later files
                            // stay untouched.
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
            }
        }

        public void DeleteMessage(string QueueName, string MessageId)
        {
            if (_ft == null)
            {
                return;
            }
            // Builds the same path SendMessage uploaded to.
            _ft.DeleteFile(QueueName + "/queue/" + MessageId + ".xml");
        }
    }
}
