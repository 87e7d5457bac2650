/*
 * Runs the update helper as a separate program with a log path and checks which outside commands
 * it starts. Each assertion compares the log's lines with the exact command lines expected. An
 * empty log means nothing was started.
 */
using System.IO;
using Xunit;

namespace BackEnd.Tests
{
    public class UpdateHelperTests
    {
        [Fact]
        public void InstallRunsMsiexecQuietlyWithItsLogBesideTheFile()
        {
            string dir = Run.NewFolder(), log = Path.Combine(dir, "outside.log"), msi = Path.Combine(dir, "pos.msi");
            File.WriteAllText(msi, "msi");
            Run.Program("eConnectUpdateHelper.exe", log, "/install", msi);
            // The installer log is named after the package with ".log" appended, and the run is
            // quiet with reboots suppressed.
            Assert.Equal(new[] { "msiexec /qn /i " + msi + " /log " + msi + ".log REBOOT=ReallySuppress" }, Run.Lines(log));
        }

        [Fact]
        public void ExeInstallRunsTheInstallerQuietly()
        {
            string dir = Run.NewFolder(), log = Path.Combine(dir, "outside.log"), exe = Path.Combine(dir, "setup.exe");
            // The stub is copied in as setup.exe and marked executable so the helper can start it;
            // the expected line begins with the bare file name.
            File.Copy(Path.Combine(Run.Root, "stubs", "outside-program"), exe);
            System.Diagnostics.Process.Start("chmod", "+x " + exe).WaitForExit();
            Run.Program("eConnectUpdateHelper.exe", log, "/ExeInstall", exe);
            Assert.Equal(new[] { "setup.exe /install /quiet /norestart /log " + exe + ".log" }, Run.Lines(log));
        }

        [Theory]
        [InlineData("/install")]
        [InlineData("/exeinstall")]
        [InlineData("/install", "missing.msi")]
        [InlineData("/exeinstall", "missing.exe")]
        public void MissingFileOrArgumentStartsNothing(params string[] args)
        {
            string dir = Run.NewFolder(), log = Path.Combine(dir, "outside.log");
            // Covers both switches, each with no file argument and with a file that does not
            // exist; the lower-case "/exeinstall" also exercises the case of the switch. Each case
            // must still exit with 0 and start nothing.
            Assert.Equal(0, Run.Program("eConnectUpdateHelper.exe", log, args));
            Assert.Empty(Run.Lines(log));
        }
    }
}
