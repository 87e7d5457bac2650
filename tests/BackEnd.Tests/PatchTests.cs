/*
 * Tests that patch folders are run correctly. Patch builds a temporary folder holding command.3ec,
 * which has a header line and numbered steps, plus the source file that the IN step copies. It
 * also creates old.txt under the configured Temp directory so the DE step has a file to remove.
 * Three tests run PatchExecutor directly on such folders, varying the header's expiry or the
 * steps, then check the files under Temp and the PatchTest configuration section. The last test
 * zips a patch into the FTP root and lets the settings and queue-sync tasks fetch and apply it.
 * Each test uses a fresh GUID key so its files and setting stay apart from other runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using DalteVik.BusinessObject;
using DalteVik.CommonLibrary;
using DalteVik.Helper;
using DalteVik.Task;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Classes in the "servers" collection share one Servers fixture, and xUnit does not run them
    /// in parallel with each other.
    /// </summary>
    [Collection("servers")]
    public class PatchTests
    {
        readonly Servers _servers;

        public PatchTests(Servers servers)
        {
            _servers = servers;
        }

        // A patch folder: command.3ec with its header and steps, and the file that IN installs.
        static string Patch(string expires, string key)
        {
            string folder = Run.NewFolder();
            File.WriteAllText(Path.Combine(folder, "patched.txt"), "patched " + key);
            string md5;
            using (MD5 hash = MD5.Create())
                md5 = BitConverter.ToString(hash.ComputeHash(File.ReadAllBytes(Path.Combine(folder, "patched.txt")))).Replace("-", "").ToLower();
            // TEMP paths are prefixed with the key, so each run's files sit in their own subfolder
            // of Temp.
            File.WriteAllLines(Path.Combine(folder, "command.3ec"), new[]
            {
                "100|1.0|Test patch|tester|20200101|" + expires + "|0.0|1|9",
                "1|IN |TEMP|" + key + "/patched.txt|patched.txt|O|" + md5,
                "2|3A|PatchTest|" + key + "|added",
                "3|DE|TEMP|" + key + "/old.txt"
            });
            // Temp comes from the configuration's Directories section, with "" as the default.
            string temp = new EagleConfiguration().Get3appsValue("Directories", "Temp", "");
            Directory.CreateDirectory(Path.Combine(temp, key));
            File.WriteAllText(Path.Combine(temp, key, "old.txt"), "old");
            return folder;
        }

        [Fact]
        public void PatchInstallsAFileAddsASettingAndDeletesAFile()
        {
            Assert.NotNull(Settings.WindowsFolder);
            string key = "k" + Guid.NewGuid().ToString("N");
            // The expiry 20991231 lies well in the future, so the header is accepted.
            PatchExecutor patch = new PatchExecutor(Patch("20991231", key));
            // An older file stands where IN installs, beside a backup left by an earlier run.
            string temp = new EagleConfiguration().Get3appsValue("Directories", "Temp", "");
            // An older file at the target and a leftover .temp copy; the asserts below expect the
            // first to be overwritten and the second to be gone.
            File.WriteAllText(Path.Combine(temp, key, "patched.txt"), "older");
            File.WriteAllText(Path.Combine(temp, key, "patched.txt.temp"), "left by an earlier run");
            Assert.True(patch.ValidateHeader());
            Assert.True(patch.Execute());
            Assert.Equal("patched " + key, File.ReadAllText(Path.Combine(temp, key, "patched.txt")));
            Assert.False(File.Exists(Path.Combine(temp, key, "patched.txt.temp")));
            Assert.False(File.Exists(Path.Combine(temp, key, "old.txt")));
            Assert.Equal("added", new EagleConfiguration().Get3appsValue("PatchTest", key, ""));
        }

        [Fact]
        public void AnEmptyOrShortStepOrACopyThatFailsItsHashFailsThePatch()
        {
            Assert.NotNull(Settings.WindowsFolder);
            string key = "k" + Guid.NewGuid().ToString("N");
            // Four failing cases: no lines at all, a DE step with no path, a 3A step with no
            // value, and an IN step whose hash does not match the file.
            foreach (string[] steps in new[]
            {
                new string[0],
                new[] { "100|1.0|Test patch|tester|20200101|20991231|0.0|1|9", "1|DE|TEMP" },
                new[] { "100|1.0|Test patch|tester|20200101|20991231|0.0|1|9", "1|3A|PatchTest|" + key },
                new[] { "100|1.0|Test patch|tester|20200101|20991231|0.0|1|9", "1|IN |TEMP|" + key + "/hashed.txt|patched.txt|O|0123456789abcdef0123456789abcdef" }
            })
            {
                // A fresh folder per case, whose command.3ec is overwritten on the next line;
                // Patch also recreates old.txt each time.
                string folder = Patch("20991231", key);
                File.WriteAllLines(Path.Combine(folder, "command.3ec"), steps);
                // The joined steps are the assertion message, so a failure names its case.
                Assert.False(new PatchExecutor(folder).Execute(), string.Join(" / ", steps));
            }
            string temp = new EagleConfiguration().Get3appsValue("Directories", "Temp", "");
            // The IN step with the wrong hash left no file at its target.
            Assert.False(File.Exists(Path.Combine(temp, key, "hashed.txt")));
        }

        [Fact]
        public void ExpiredPatchIsRefusedAndChangesNothing()
        {
            Assert.NotNull(Settings.WindowsFolder);
            string key = "k" + Guid.NewGuid().ToString("N");
            // The expiry 20200102 is already past, so Execute returns false.
            PatchExecutor patch = new PatchExecutor(Patch("20200102", key));
            List<string> log = new List<string>();
            // Subscribed before Execute so that the "Patch Expired" line is captured.
            patch.LogEntry += (s, e) => log.Add(e.LogLine);
            Assert.False(patch.Execute());
            Assert.Contains("Patch Expired", log);
            // An empty value shows that the 3A step never ran.
            Assert.Equal("", new EagleConfiguration().Get3appsValue("PatchTest", key, ""));
        }

        [Fact]
        public void QueuePatchEntryIsDownloadedAndApplied()
        {
            string key = "k" + Guid.NewGuid().ToString("N");
            // The queue entry's patch directory "/pub" and name point at this zip in the FTP root.
            string zip = Path.Combine(_servers.FtpRoot, "pub", "patch-" + key + ".zip");
            ZipFile.CreateFromDirectory(Patch("20991231", key), zip);
            // CheckInSeconds "0" lets the queue sync fetch the queue at once. The entry's command
            // "100" matches the header's first field, and the server log is expected to show
            // patch_number=100.
            _servers.SetData(new JObject
            {
                ["settings"] = new JObject { ["CheckInSeconds"] = "0" },
                ["queue"] = new JArray(new JObject
                {
                    ["queue_sequence"] = 401, ["scheduled_datetime"] = "2020-01-01T00:00:00", ["queue_action"] = "patch", ["command"] = "100",
                    ["patch"] = new JObject { ["protocol"] = "FTP", ["user"] = "backend", ["password"] = "backend", ["directory"] = "/pub", ["name"] = Path.GetFileName(zip) }
                })
            });
            // With the current-action file gone, no install counts as under way, so the queue is
            // fetched.
            File.Delete(PathHelper.GetCurrentActionFileName());
            // Settings must be fetched before the queue sync so that CheckInSeconds 0 is in
            // effect.
            new TaskZZSettingsGet(new boTaskListEntry { TaskName = TaskZZSettingsGet.TaskName }).DoWork();
            new TaskZZQueueSync(new boTaskListEntry { TaskName = TaskZZQueueSync.TaskName, ParameterObjectString = new boParamZZQueueSync().ToString() }).DoWork();
            Assert.True(_servers.ServerLog().Contains("request=ClientPatchPOST|patch_number=100"), _servers.ServerLog());
            // The server records 9000 for entry 401 once the patch has been applied.
            Assert.Contains("queue entry 401 9000", _servers.ServerLog());
            Assert.Equal("added", new EagleConfiguration().Get3appsValue("PatchTest", key, ""));
        }
    }
}
