/*
 * Checks the helpers for the settings file, INI files, the client id, the current-action record
 * and version comparison. xUnit builds a new instance for each test, so the constructor's assert
 * on Settings.WindowsFolder runs before every test. The settings tests show that section and key
 * names match regardless of case, and that writing to a key that already exists keeps its first
 * spelling. The client-id test deletes and rewrites ComputerId.txt, then restores it in finally.
 */
using System;
using System.IO;
using DalteVik.Helper;
using Xunit;

namespace BackEnd.Tests
{
    public class HelperTests
    {
        public HelperTests()
        {
            Assert.NotNull(Settings.WindowsFolder);
        }

        [Fact]
        public void SettingsAreReadWrittenAndDeletedInTheFileThatWindirNames()
        {
            EagleConfiguration config = new EagleConfiguration();
            // The settings file that EagleConfiguration uses is the one named by
            // Settings.File3apps.
            Assert.Equal(Settings.File3apps, config.Get3appsPath());
            Assert.Equal("127.0.0.1", config.Get3appsValue("tcpip", "hostip", "none"));
            // A key that is missing gives back the default value that was passed in.
            Assert.Equal("none", config.Get3appsValue("TCPIP", "Missing", "none"));

            Assert.True(config.Write3appsValue("Test", "First", "one"));
            // Writing under a different case replaces the same key's value. Get3appKeys then lists
            // First and Second, with the first spelling kept.
            Assert.True(config.Write3appsValue("test", "FIRST", "uno"));
            config.Write3appsValue("Test", "Second", "two");
            Assert.Equal("uno", config.Get3appsValue("TEST", "first", ""));
            Assert.Equal(new[] { "First", "Second" }, config.Get3appKeys("Test").ToArray());

            // After the delete, reading the key falls back to the default.
            config.Delete3AppsValue("Test", "Second");
            Assert.Equal("gone", config.Get3appsValue("Test", "Second", "gone"));
            Assert.Equal(9231, config.GetBeakPort());
        }

        [Fact]
        public void IniFileIsMadeWhenMissing()
        {
            string file = Path.Combine(Run.NewFolder(), "new.ini");
            // Writing to a file that does not exist creates it, and reading it back works with
            // names in another case.
            Assert.True(IniHelper.WriteIniFileString(file, "Forward", "DirectoryFor3apps.ini", "/tmp/x"));
            Assert.Equal("/tmp/x", IniHelper.GetIniFileString(file, "forward", "directoryfor3apps.ini", ""));
        }

        [Fact]
        public void ClientIdIsTheComputerIdAndABadIdIsRefused()
        {
            string file = Path.Combine(PathHelper.GetProductDataPath(), "ComputerId.txt");
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                // With the id file gone, GetComputerGuid still returns an id. The client id is
                // client- followed by it, and Substring(7) drops the seven characters of client-.
                File.Delete(file);
                string id = PathHelper.GetComputerGuid();
                Assert.Equal("client-" + id, PathHelper.GetClientId());
                Assert.Equal(id, PathHelper.GetClientId().Substring(7));

                File.WriteAllText(file, "not-a-guid");
                // A file that does not hold a GUID makes GetClientId throw, and the exception
                // carries the bad text.
                ComputerIdException e = Assert.Throws<ComputerIdException>(() => PathHelper.GetClientId());
                Assert.Equal("not-a-guid", e.ComputerId);
            }
            finally
            {
                // Puts back the saved id file, or removes the one this test made.
                if (saved != null) File.WriteAllText(file, saved); else File.Delete(file);
            }
        }

        [Fact]
        public void CurrentActionIsWrittenAndReadBack()
        {
            // The read-back below returns the second number, 104, as the product value.
            CurrentActionHelper.WriteCurrentAction("polling", 12, 104, "4.610.0.0", "2", "install");
            Assert.True(CurrentActionHelper.IsExisting());
            Assert.Equal("polling", CurrentActionHelper.getCurrentAction());
            string name, version, bytes, rate, size, path, product;
            CurrentActionHelper.getCurrentActionValues(out name, out version, out bytes, out rate, out size, out path, out product);
            Assert.Equal(new[] { "polling", "4.610.0.0", "104" }, new[] { name, version, product });

            // An error written afterwards replaces what getCurrentAction returns.
            CurrentActionHelper.WriteCurrentError("Station not registered");
            Assert.Equal("Station not registered", CurrentActionHelper.getCurrentAction());
        }

        /// <summary>
        /// Parts are compared as numbers, and a missing part counts as 0. So 4.9 is less than 4.610
        /// because 9 &lt; 610, 10.0 is greater than 9.99 because 10 &gt; 9, and 4.610 equals
        /// 4.610.0.0.
        /// </summary>
        [Theory]
        [InlineData("4.610.0.0", "4.610.0.0", 0)]
        [InlineData("4.610", "4.610.0.0", 0)]
        [InlineData("4.9.0.0", "4.610.0.0", -1)]
        [InlineData("10.0", "9.99", 1)]
        public void VersionsCompareByNumberPartByPart(string a, string b, int expected)
        {
            Assert.Equal(expected, MsiHelper.CompareVersionStrings(a, b));
        }
    }
}
