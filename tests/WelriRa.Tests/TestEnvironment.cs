using System;
using System.IO;
using System.Xml;
using WelriRa.Settings;

// The program keeps its settings, profiles, data types and licence state in singletons, so the tests
// run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WelriRa.Tests
{
    /// <summary>
    /// Sets the program up as App.Application_Startup does: the application directory is the test
    /// output (which holds the shipped DataProfiles and Settings), the data directory a fresh temp
    /// folder, and Settings.xml's ToolSettings point the helper programs at stubs/ and the
    /// machine's ffmpeg. Every test that reaches ApplicationSettings calls Init first.
    /// </summary>
    internal static class TestEnvironment
    {
        private static readonly object initLock = new object();
        private static bool initialized;

        public static string RepoRoot { get; private set; }

        public static void Init()
        {
            lock (initLock)
            {
                if (initialized)
                    return;
                // Tests built elsewhere name the checkout in WELRIRA_REPO.
                RepoRoot = FindRepoRoot(AppDomain.CurrentDomain.BaseDirectory) ?? Environment.GetEnvironmentVariable("WELRIRA_REPO");

                ApplicationSettings.Singleton.ApplicationDirectory = AppDomain.CurrentDomain.BaseDirectory;
                ApplicationSettings.Singleton.DataDirectory = NewTempDir();
                Directory.CreateDirectory(Path.Combine(ApplicationSettings.Singleton.DataDirectory, "Settings"));

                // First run: no settings file, so Load sets the defaults. Projects go to a temp folder
                // (as if chosen in the options), then a complete settings file as the program writes
                // it gets the tool settings.
                ApplicationSettings.Singleton.Load();
                ApplicationSettings.Singleton.ProjectsDir = NewTempDir();
                ApplicationSettings.Singleton.Save();
                string settingsFile = Path.Combine(ApplicationSettings.Singleton.DataDirectory, "Settings", "Settings.xml");
                var doc = new XmlDocument();
                doc.Load(settingsFile);
                XmlElement tools = doc.CreateElement("ToolSettings");
                tools.SetAttribute("ffmpeg", "/usr/bin/ffmpeg");
                tools.SetAttribute("xdata", Path.Combine(RepoRoot, "stubs", "xdata", "xdata"));
                tools.SetAttribute("dataTool", Path.Combine(RepoRoot, "stubs", "DataTool", "DataTool"));
                tools.SetAttribute("fit2LanvaVanCSV", Path.Combine(RepoRoot, "stubs", "FIT2LanvaVanCSV", "FIT2LanvaVanCSV"));
                doc.DocumentElement.AppendChild(tools);
                doc.Save(settingsFile);
                ApplicationSettings.Singleton.Load();
                // Built here, under the lock: test classes run in parallel, and a second test
                // would otherwise use these while the first is still filling them.
                GC.KeepAlive(DataProfileManager.Singleton);
                GC.KeepAlive(GaugeManager.Singleton);
                initialized = true;
            }
        }

        private static string FindRepoRoot(string dir)
        {
            for (var info = new DirectoryInfo(dir); info != null; info = info.Parent)
            {
                if (Directory.Exists(Path.Combine(info.FullName, "stubs")) && Directory.Exists(Path.Combine(info.FullName, "WelriRa")))
                    return info.FullName;
            }
            return null;
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "WelriRaTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
