using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    // The Windows folder of the test run: WINDIR points at a new folder that holds the shipped 3apps.ini,
    // before the first setting is read (EagleConfiguration keeps the path it finds).
    static class Settings
    {
        public static readonly string WindowsFolder = Init();

        static string Init()
        {
            string dir = Run.NewFolder();
            // The outside programs are given relative to the checkout: here they are made absolute.
            File.WriteAllText(Path.Combine(dir, "3apps.ini"), File.ReadAllText(Path.Combine(Run.Root, "config", "3apps.ini")).Replace("=stubs/", "=" + Run.Root + "/stubs/"));
            Environment.SetEnvironmentVariable("WINDIR", dir);
            return dir;
        }

        public static string File3apps { get { return Path.Combine(WindowsFolder, "3apps.ini"); } }
    }
}
