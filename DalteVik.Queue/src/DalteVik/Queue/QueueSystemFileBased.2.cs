/*
 * Implements the queue interface on a remote directory tree reached through a file-transfer
 * object: each queue is a directory holding a "queue" subdirectory, and each message is an XML
 * file named by its id inside it. Connect must run first, since it creates the shared transfer
 * object, and while that object is missing every other method does nothing or returns empty, false
 * or null. Send and receive go through local temporary files and call CreateQueue first, so
 * missing directories are made on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalteVik.Helper;

namespace DalteVik.Queue
{
    public class QueueSystemFileBased : IQueueSystem
    {
        private IFileTransfer _ft;

        public QueueSystemFileBased()
        {
        }

        #region IQueueSystem Members

        public bool Connect()
        {
            // A transfer object is fetched only once; later calls reuse it.
            if (_ft == null)
            {
                _ft = FileTransferFactory.GetFileTransferObject();
            }

            return _ft != null;
        }

        public bool Disconnect()
        {
            if (_ft == null) { return false; }
            return _ft.Disconnect();
        }

        public void ListQueues(out List<string> QueueNames, string QueueNamePrefix)
        {
            if (_ft == null)
            {
                QueueNames = new List<string>();
                return;
            }
            _ft.ListDirectories("", out QueueNames, QueueNamePrefix);
        }

        public void CreateQueue(string QueueName)
        {
            if (_ft == null) { return; }
            if (string.IsNullOrEmpty(QueueName)) { return; }
            List<string> QueueNames = null;
            _ft.ListDirectories("", out QueueNames);

            // The directory is made only when the listing came back and lacks the name; a null
            // listing skips creation.
            if (!(QueueNames == null || QueueNames.Contains(QueueName)))
            {
                _ft.MakeDirectory(QueueName);
            }
            QueueNames = null;
            _ft.ListDirectories(QueueName, out QueueNames);
            // The same check, made inside the queue directory, for the "queue" subdirectory.
            if (!(QueueNames == null || QueueNames.Contains("queue")))
            {
                _ft.MakeDirectory(QueueName + "/queue");
            }
        }

        public void DeleteQueue(string QueueName)
        {
            if (_ft == null) { return; }

            _ft.RemoveDirectory(QueueName, true);
        }

        public bool SendMessage(string QueueName, QueueObject Message)
        {
            if(_ft == null) { return false; }
            bool Result = false;
            try
            {
                CreateQueue(QueueName);
                string TempFile = PathHelper.GetTempFileName();
                File.WriteAllText(TempFile, Message.ToString());
                // For queue "orders" and id "42" the remote path is "orders/queue/42.xml";
                // DeleteMessage builds the same path.
                Result = _ft.UploadFile(QueueName + "/queue/" + Message.Id + ".xml", TempFile);
                File.Delete(TempFile);
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false instead of being thrown.
                EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
            }
            return Result;
        }

        public void ReceiveMessage(string QueueName, out QueueObject Message)
        {
            Message = null;
            if (_ft == null) { return; }
            try
            {
                CreateQueue(QueueName);
                List<string> MessageNames;
                if (_ft.ListDirectories(QueueName + "/queue", out MessageNames))
                {
                    foreach (string Name in MessageNames)
                    {
                        // Only names ending in ".xml", in any letter case, count as messages.
                        if (string.IsNullOrEmpty(Name) || !Name.ToLower().EndsWith(".xml")) { continue; }
                        string TempFile = PathHelper.GetTempFileName();
                        if (_ft.DownloadFile(QueueName + "/queue/" + Name, TempFile))
                        {
                            Message = QueueObject.FromString(File.ReadAllText(TempFile));
                        }
                        File.Delete(TempFile);
                        // The first file that parses ends the loop, so one message is returned and
                        // stays on the server until DeleteMessage removes it.
                        if (Message != null) { break; }
                    }
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
            }
        }

        public void DeleteMessage(string QueueName, string MessageId)
        {
            if (_ft == null) { return; }

            _ft.DeleteFile(QueueName + "/queue/" + MessageId + ".xml");
        }

        #endregion
    }
}
