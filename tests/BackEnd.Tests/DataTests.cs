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
using Xunit;

namespace BackEnd.Tests
{
    [Collection("servers")]
    public class DataTests
    {
        readonly Servers _servers;

        public DataTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void ClientStatusIsWrittenFromThisMachineAndItsLogsGoToTheFtpServer()
        {
            string clientId = PathHelper.GetClientId();
            Directory.CreateDirectory(Path.Combine(_servers.FtpRoot, clientId));
            new EagleConfiguration().Write3appsValue("eConnect", "lastsendlog", DateTime.MinValue.ToString());
            Assert.True(new ClientStatus().Generate(clientId));

            boClientStatus status = new boClientStatus();
            Assert.True(status.Load("client", clientId));
            Assert.Equal(Environment.MachineName, status.ClientMachineName);
            Assert.Equal("127.0.0.1", status.EagleServerTCPIPAddress);
            string[] uploaded = Directory.GetFiles(Path.Combine(_servers.FtpRoot, clientId, "logs"), "logFiles-*.zip");
            Assert.NotEmpty(uploaded);
        }

        [Theory]
        [InlineData("FTP")]
        [InlineData("SFTP")]
        public void QueueMessagesComeBackInOrder(string protocol)
        {
            EagleConfiguration config = new EagleConfiguration();
            config.Write3appsValue("eConnect", "LastProtocol", protocol);
            try
            {
                string queue = "client-" + Guid.NewGuid();
                QueueManager manager = new QueueManager();
                Assert.True(manager.Connect());
                Assert.True(manager.SendMessage(queue, QueueObject.Create("sender", "first", 1)));
                Assert.True(manager.SendMessage(queue, QueueObject.Create("sender", "second", 2)));
                Assert.Equal("first", manager.ReceiveMessage(queue).Body);
                Assert.Equal("second", manager.ReceiveMessage(queue).Body);
                Assert.Null(manager.ReceiveMessage(queue));
                manager.Disconnect();
            }
            finally
            {
                config.Write3appsValue("eConnect", "LastProtocol", "FTP");
            }
        }

        [Fact]
        public void QueueMessageWithAChangedBodyIsRefused()
        {
            string queue = "client-" + Guid.NewGuid();
            QueueManager manager = new QueueManager();
            Assert.True(manager.Connect());
            Assert.True(manager.SendMessage(queue, QueueObject.Create("sender", "third", 3)));
            string file = Directory.GetFiles(Path.Combine(_servers.FtpRoot, queue, "queue"), "*.xml").Single();
            File.WriteAllText(file, File.ReadAllText(file).Replace("third", "THIRD"));
            Assert.Null(manager.ReceiveMessage(queue));
            manager.Disconnect();
        }

        [Fact]
        public void StorageObjectIsPutListedGotAndDeleted()
        {
            string bucket = "client-" + Guid.NewGuid();
            string data = Path.Combine(Run.NewFolder(), "data.bin");
            File.WriteAllText(data, "stored " + Guid.NewGuid());
            StorageManager storage = new StorageManager();
            Assert.True(storage.Connect());
            Assert.True(storage.PutStorageObject(bucket, StorageObject.Create("report", data)));
            List<string> names;
            storage.ListObjectNames(bucket, out names);
            Assert.Equal(new[] { "report" }, names.ToArray());

            StorageObject got = storage.GetStorageObject(bucket, "report");
            Assert.Equal(File.ReadAllText(data), File.ReadAllText(got.TemporaryFilePath));

            storage.DeleteStorageObject(bucket, "report");
            storage.ListObjectNames(bucket, out names);
            Assert.Empty(names);
            storage.DeleteBucket(bucket);
            Assert.False(Directory.Exists(Path.Combine(_servers.FtpRoot, bucket)));
            storage.Disconnect();
        }

        [Fact]
        public void WindowsUpdateSearchWritesTheStatusItSees()
        {
            string clientId = PathHelper.GetClientId();
            WindowsUpdateSearch.SearchAsync(clientId, false);
            boWindowsUpdateStatus status = new boWindowsUpdateStatus();
            for (int i = 0; i < 100 && (!status.Load("client", clientId) || status.CheckingUpdates != false.ToString()); i++)
                Thread.Sleep(100);
            Assert.Equal(false.ToString(), status.UpdateServiceEnabled);
            Assert.Equal(false.ToString(), status.MsiInstallationInProgress);
        }
    }
}
