/*
 * Tests drive the tray form and its program from outside, reading private fields and invoking
 * private handlers through reflection because they are not public. The main test walks the form
 * through its life: it builds the context menu, then updates the status as the current-action file
 * is written, replaced and deleted. It then launches the console, handles a shutdown close and
 * runs the exit item. A separate test checks that the tray program started with "/x" returns exit
 * code 0.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DalteVik.Helper;
using DalteVik.Tray;
using Xunit;

namespace BackEnd.Tests
{
    public class TrayTests
    {
        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field fails here with a
        /// NullReferenceException rather than a clear assertion.
        /// </summary>
        static T Field<T>(object form, string name)
        {
            return (T)typeof(FormClientTray).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Call(object form, string name)
        {
            // Passes null for both parameters, which fits handlers with the (object sender,
            // EventArgs e) shape that never read them.
            typeof(FormClientTray).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
        }

        static string Status(FormClientTray tray)
        {
            // UpdateIconStatus runs first so that miStatus shows what the current-action file
            // holds at this moment, not at the last timer tick.
            typeof(FormClientTray).GetMethod("UpdateIconStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, null);
            return Field<MenuItem>(tray, "miStatus").Text;
        }

        static bool Pgrep(string commandLine)
        {
            // Polls up to 50 times with 100 ms pauses, about five seconds, because a newly started
            // process may not be listed yet; pgrep exits with 0 only when some command line
            // matches.
            for (int i = 0; i < 50; i++)
            {
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start("pgrep", "-f " + commandLine))
                {
                    p.WaitForExit();
                    if (p.ExitCode == 0) return true;
                }
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void SlashXExitsAtOnce()
        {
            Assert.Equal(0, Run.Program("eConnectTray.exe", Path.Combine(Run.NewFolder(), "outside.log"), "/x"));
        }

        [Fact]
        public void StatusFollowsTheCurrentActionAndCloseEndsTheTray()
        {
            Assert.NotNull(Settings.WindowsFolder);
            // Without the current-action file the status is expected to read "Idle " with a
            // trailing space, as the later asserts show.
            File.Delete(PathHelper.GetCurrentActionFileName());
            using (FormClientTray tray = new FormClientTray())
            {
                // The menu is expected to hold exactly five items in this order, with "-" for each
                // of the two separators.
                Assert.Equal(new[] { "Current Action : Initializing", "-", "Launch eConsole " + PathHelper.GetEConnectProductVersion(), "-", "Close Tray Icon" },
                    System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<MenuItem>(Field<ContextMenu>(tray, "cm").MenuItems), m => m.Text)));
                Assert.Equal("Current Action : Idle ", Status(tray));

                CurrentActionHelper.WriteCurrentAction("Downloading", 7, 104, "1.0", "1", "install");
                Assert.Equal("Current Action : Downloading", Status(tray));

                // The pause gives the "polling" write a later time than the "Downloading" one; the
                // status is still expected to show Downloading afterwards.
                System.Threading.Thread.Sleep(20);
                CurrentActionHelper.WriteCurrentAction("polling", -1, -1, "", "", "");
                Assert.Equal("Current Action : Downloading", Status(tray));

                File.Delete(PathHelper.GetCurrentActionFileName());
                Assert.Equal("Current Action : Idle ", Status(tray));

                // Launch eConsole starts the console from the tray's own folder.
                string console = Path.Combine(PathHelper.GetExecutablePath(), "eConnectConsole.exe");
                Call(tray, "miConsole_Click");
                Assert.True(Pgrep(console), "the console was not started");
                // Stops the launched console so that it does not outlive the test.
                System.Diagnostics.Process.Start("pkill", "-f " + console).WaitForExit();
                // Windows shutting down ends the tray.
                FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
                typeof(FormClientTray).GetMethod("FormClientTray_FormClosing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { null, shutdown });
                // A shutdown close must not be cancelled, or the tray would hold up the shutdown.
                Assert.False(shutdown.Cancel);
                tray.Show();
                Call(tray, "miExit_Click");
                // Either result passes, since exiting may dispose the form or only hide it.
                Assert.True(tray.IsDisposed || !tray.Visible);
            }
        }
    }
}
