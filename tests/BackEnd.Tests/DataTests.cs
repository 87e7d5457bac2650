/*
 * Integration tests that run against the Servers fixture shared through the servers collection.
 * That fixture provides an FTP root folder on disk, and the SFTP side uses /home/backend with the
 * backend account. The tests cover client status with log upload, queue messages and storage
 * objects over both protocols, the SFTP host-key check, and the Windows Update status. The
 * protocol is chosen through the [eConnect] LastProtocol setting, which Over sets and then resets.
 * Tests that change shared settings or files put them back in finally blocks, and fresh GUID names
 * keep queues, buckets and files from colliding between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DalteVik.BusinessObject;
using DalteVik.CommonLibrary;
using DalteVik.Helper;
using DalteVik.Queue;
using DalteVik.Storage;
using DalteVik.Task;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit does not run tests that share a collection in parallel with each other, and it hands
    /// them the same Servers instance.
    /// </summary>
    [Collection("servers")]
    public class DataTests
    {
        /// <summary>
        /// Gives the FTP root folder, under which the client, queue and bucket folders are checked.
        /// </summary>
        readonly Servers _servers;

        public DataTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void ClientStatusIsWrittenFromThisMachineAndItsLogsGoToTheFtpServer()
        {
            string clientId = PathHelper.GetClientId();
            // The logs folder checked below lies under this client folder on the FTP root.
            Directory.CreateDirectory(Path.Combine(_servers.FtpRoot, clientId));
            // Setting the last send time to DateTime.MinValue makes the log send due at once.
            new EagleConfiguration().Write3appsValue("eConnect", "lastsendlog", DateTime.MinValue.ToString());
            Assert.True(new ClientStatus().Generate(clientId));

            boClientStatus status = new boClientStatus();
            Assert.True(status.Load("client", clientId));
            Assert.Equal(Environment.MachineName, status.ClientMachineName);
            Assert.Equal("127.0.0.1", status.EagleServerTCPIPAddress);
            string logs = Path.Combine(_servers.FtpRoot, clientId, "logs");
            string[] uploaded = Directory.GetFiles(logs, "logFiles-*.zip");
            Assert.NotEmpty(uploaded);

            // Unset, the time between sends stays a day and five logs are kept.
            EagleConfiguration config = new EagleConfiguration();
            config.Write3appsValue("eConnect", "SendLogInterval", null);
            config.Write3appsValue("eConnect", "SendLogMaxFiles", null);
            try
            {
                // After waiting just over a second, a second Generate must not upload again,
                // because the last send is more recent than the one-day interval.
                Thread.Sleep(1100);
                Assert.True(new ClientStatus().Generate(clientId));
                Assert.Equal(uploaded.Length, Directory.GetFiles(logs, "logFiles-*.zip").Length);
                // Resetting the last send time makes the next Generate send the logs again.
                config.Write3appsValue("eConnect", "lastsendlog", DateTime.MinValue.ToString());
                Assert.True(new ClientStatus().Generate(clientId));
                Assert.NotEmpty(Directory.GetFiles(logs, "logFiles-*.zip"));
            }
            finally
            {
                // Restores an interval of 1440 minutes, which is one day, and a limit of five kept
                // files.
                config.Write3appsValue("eConnect", "SendLogInterval", "1440");
                config.Write3appsValue("eConnect", "SendLogMaxFiles", "5");
            }
        }

        // Runs a transfer job over FTP or SFTP, as [eConnect] LastProtocol names it, and goes back to FTP.
        static void Over(string protocol, Action job)
        {
            EagleConfiguration config = new EagleConfiguration();
            config.Write3appsValue("eConnect", "LastProtocol", protocol);
            try
            {
                job();
            }
            finally
            {
                // Always switches back to FTP, even when the job throws, so later tests run over
                // the default protocol.
                config.Write3appsValue("eConnect", "LastProtocol", "FTP");
            }
        }

        [Theory]
        [InlineData("FTP")]
        [InlineData("SFTP")]
        public void QueueMessagesComeBackInOrder(string protocol)
        {
            Over(protocol, () =>
            {
                string queue = "client-" + Guid.NewGuid();
                // A connection that was closed opens again, as the transfers' retries do.
                IFileTransfer transfer = FileTransferFactory.GetFileTransferObject();
                // Disconnecting a connection that was never opened must not stop the next Connect
                // from working.
                transfer.Disconnect();
                Assert.True(transfer.Connect());
                transfer.Disconnect();
                QueueManager manager = new QueueManager();
                Assert.True(manager.Connect());
                Assert.True(manager.SendMessage(queue, QueueObject.Create("sender", "first", 1)));
                Assert.True(manager.SendMessage(queue, QueueObject.Create("sender", "second", 2)));
                Assert.Equal("first", manager.ReceiveMessage(queue).Body);
                Assert.Equal("second", manager.ReceiveMessage(queue).Body);
                // An empty queue gives null instead of a message.
                Assert.Null(manager.ReceiveMessage(queue));
                manager.Disconnect();
            });
        }

        [Fact]
        public void QueueMessageWithAChangedBodyIsRefused()
        {
            string queue = "client-" + Guid.NewGuid();
            QueueManager manager = new QueueManager();
            Assert.True(manager.Connect());
            Assert.True(manager.SendMessage(queue, QueueObject.Create("sender", "third", 3)));
            // Each message is stored as one XML file under the queue's folder on the FTP root;
            // here its text is changed in place.
            string file = Directory.GetFiles(Path.Combine(_servers.FtpRoot, queue, "queue"), "*.xml").Single();
            File.WriteAllText(file, File.ReadAllText(file).Replace("third", "THIRD"));
            // A body that no longer matches is refused: ReceiveMessage returns null instead of the
            // changed message.
            Assert.Null(manager.ReceiveMessage(queue));
            manager.Disconnect();
        }

        [Theory]
        [InlineData("FTP")]
        [InlineData("SFTP")]
        public void StorageObjectIsPutListedGotAndDeleted(string protocol)
        {
            // The local folder where buckets appear for each protocol, used below to plant a stray
            // file.
            string root = protocol == "FTP" ? _servers.FtpRoot : "/home/backend";
            Over(protocol, () =>
            {
                string bucket = "client-" + Guid.NewGuid();
                string data = Path.Combine(Run.NewFolder(), "data.bin");
                File.WriteAllText(data, "stored " + Guid.NewGuid());
                StorageManager storage = new StorageManager();
                Assert.True(storage.Connect());
                // An object of a bucket that is not there is nothing to delete.
                storage.DeleteStorageObject("client-" + Guid.NewGuid(), "report");
                Assert.True(storage.PutStorageObject(bucket, StorageObject.Create("report", data)));
                List<string> names;
                storage.ListObjectNames(bucket, out names);
                Assert.Equal(new[] { "report" }, names.ToArray());

                StorageObject got = storage.GetStorageObject(bucket, "report");
                // The object that comes back holds, in its temporary file, the same content that
                // was put.
                Assert.Equal(File.ReadAllText(data), File.ReadAllText(got.TemporaryFilePath));

                storage.DeleteStorageObject(bucket, "report");
                storage.ListObjectNames(bucket, out names);
                Assert.Empty(names);
                // A file at the top of the bucket goes with it.
                File.WriteAllText(Path.Combine(root, bucket, "stray.txt"), "stray");
                // DeleteBucket removes the folder even though it holds a file that was not put
                // through storage.
                storage.DeleteBucket(bucket);
                Assert.False(Directory.Exists(Path.Combine(root, bucket)));
                storage.Disconnect();
            });
        }

        [Fact]
        public void SftpDownloadTrustsTheHostKeyItFirstSawAndNoOther()
        {
            string name = "sftp-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine("/home/backend", name), "over sftp");
            string known = Path.Combine(PathHelper.GetProductDataPath(), "sftp_known_hosts");
            // Saves any existing known-hosts file so it can be restored afterwards.
            string kept = File.Exists(known) ? File.ReadAllText(known) : null;
            string folder = Run.NewFolder();
            try
            {
                File.Delete(known);
                // With no known-hosts file, the first download accepts the host key and records it
                // under 127.0.0.1.
                Assert.True(TaskZZActionState.AquireSFTP(null, null, "/home/backend", name, "backend", "backend", Path.Combine(folder, "first"), 30));
                Assert.Equal("over sftp", File.ReadAllText(Path.Combine(folder, "first")));
                Assert.StartsWith("127.0.0.1 ", File.ReadAllText(known));
                // Replaces the entry with a different key for the same host, so the next download
                // must fail.
                File.WriteAllText(known, "127.0.0.1 ssh-rsa " + Convert.ToBase64String(new byte[] { 1, 2, 3 }) + "\n");
                Assert.False(TaskZZActionState.AquireSFTP(null, null, "/home/backend", name, "backend", "backend", Path.Combine(folder, "second"), 30));
            }
            finally
            {
                if (kept == null) File.Delete(known); else File.WriteAllText(known, kept);
                File.Delete(Path.Combine("/home/backend", name));
            }
        }

        [Fact]
        public void WindowsUpdateSearchWritesTheStatusItSees()
        {
            string clientId = PathHelper.GetClientId();
            WindowsUpdateSearch.SearchAsync(clientId, false);
            boWindowsUpdateStatus status = new boWindowsUpdateStatus();
            // Polls up to 100 times at 100 ms each, about ten seconds, until the status loads and
            // CheckingUpdates reads False.
            for (int i = 0; i < 100 && (!status.Load("client", clientId) || status.CheckingUpdates != false.ToString()); i++)
                Thread.Sleep(100);
            Assert.Equal(false.ToString(), status.UpdateServiceEnabled);
            Assert.Equal(false.ToString(), status.MsiInstallationInProgress);
        }
    }
}
