/*
 * Helpers shared by the test classes. Root is found once by walking up from the test binaries to
 * the folder that holds Directory.Build.props. Built programs are started under mono with
 * stubs/bin first on PATH and OUTSIDE_PROGRAM_LOG set, so the outside programs they call write to
 * a known log. Scratch folders are unique per call, and a log that was never written reads as no
 * lines.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace BackEnd.Tests
{
    // Starts the built programs as the README does, with the outside-program stand-in first on PATH.
    static class Run
    {
        /// <summary>
        /// Set when the class is first used. If no ancestor holds the file, GetDirectoryName
        /// reaches null and Path.Combine throws.
        /// </summary>
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Runs bin/<exe> under mono; the outside programs it starts write to outsideLog.
        public static int Program(string exe, string outsideLog, params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths with spaces stay whole.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "bin", exe) + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["OUTSIDE_PROGRAM_LOG"] = outsideLog;
            using (Process p = System.Diagnostics.Process.Start(info))
            {
                // Waits at most 60 seconds for the program to exit.
                p.WaitForExit(60000);
                return p.ExitCode;
            }
        }

        public static string[] Lines(string file)
        {
            // A missing file gives an empty array, so a test can assert that nothing ran.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }
}
