/*
 * An xUnit collection fixture that starts the queue server under mono and the FTP server under
 * python3, both as child processes. Each instance has its own scratch folder holding the FTP root,
 * the data file that the queue server reads and the log it writes. Tests change the server's
 * answers by rewriting the data file with SetData and read what it received through ServerLog. The
 * constructor waits until both ports accept connections, and Dispose kills both processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    // The stand-in queue server on the port that the shipped 3apps.ini names ([TCPIP] Port), and a
    // real FTP server (Debian's pyftpdlib, stubs/ftp-server.py) on 127.0.0.1:21 serving FtpRoot as user backend.
    public class Servers : IDisposable
    {
        public const int QueuePort = 9240;
        /// <summary>
        /// A new scratch folder for each fixture instance.
        /// </summary>
        public readonly string Folder = Run.NewFolder();
        public string FtpRoot { get { return Path.Combine(Folder, "ftp"); } }
        public string DataFile { get { return Path.Combine(Folder, "queue.json"); } }
        public string Log { get { return Path.Combine(Folder, "queue-server.log"); } }
        readonly Process _queue, _ftp;

        public Servers()
        {
            Assert.NotNull(Settings.WindowsFolder);
            Directory.CreateDirectory(Path.Combine(FtpRoot, "pub"));
            // The data file is written before the queue server starts, so the server has one to
            // read from its first request.
            SetData(new JObject { ["settings"] = new JObject(), ["queue"] = new JArray() });
            _queue = Start("mono", "\"" + Path.Combine(Run.Root, "stubs", "QueueServer", "bin", "QueueServer.exe") + "\" " + QueuePort + " \"" + DataFile + "\" \"" + Log + "\"");
            _ftp = Start("/usr/bin/python3", "\"" + Path.Combine(Run.Root, "stubs", "ftp-server.py") + "\" \"" + FtpRoot + "\"");
            try
            {
                // On a timeout both processes are killed before the exception is rethrown, so none
                // outlives a failed fixture.
                WaitFor(QueuePort);
                WaitFor(21);
            }
            catch (TimeoutException)
            {
                Dispose();
                throw;
            }
        }

        public void SetData(JObject data)
        {
            // file_root is set on every write and replaces any value the caller gave.
            data["file_root"] = FtpRoot;
            File.WriteAllText(DataFile, data.ToString());
        }

        public string ServerLog()
        {
            // "" until the queue server has written its log.
            return File.Exists(Log) ? File.ReadAllText(Log) : "";
        }

        static Process Start(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            Process p = Process.Start(info);
            // The redirected output is read in the background and discarded, so a full pipe cannot
            // block the child.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        public static void WaitFor(int port)
        {
            // Up to 100 tries, 100 ms apart: about ten seconds in all.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient c = new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("nothing listens on " + port);
        }

        public void Dispose()
        {
            foreach (Process p in new[] { _queue, _ftp })
            {
                // Kill throws InvalidOperationException when the process has already exited, and
                // that is ignored.
                try { p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { }
            }
        }
    }

    /// <summary>
    /// Binds the name "servers" to the fixture, so each class tagged with that collection gets the
    /// same Servers instance.
    /// </summary>
    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<Servers> { }
}
