// The program is built with LICENSING_ENABLED; its conditional licence calls must stay in here too.
#define LICENSING_ENABLED
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using WelriRa.Settings;
using Xunit;

namespace WelriRa.Tests
{
    /// <summary>
    /// LicenseManager as ValidateLicense and ActivationDialog use it. ValidateLicense itself shows
    /// the dialog and exits the process, so it is never called: where the trial state is only
    /// reachable through LicenseManager's private members (the hardware ids, trialStarted,
    /// trialStartTime, GetLicenseState/StoreLicenseState), reflection sets and calls them as
    /// ValidateLicense does. The stored state stays encrypted by the program; nothing is decoded.
    /// </summary>
    [Collection("ApplicationSettings")]
    public class LicenseTests : IDisposable
    {
        private const string LicenseKey = @"Software\LanvaVan";
        private readonly LicenseManager license = LicenseManager.Singleton;

        public LicenseTests()
        {
            TestEnvironment.Init();
            Registry.CurrentUser.DeleteSubKeyTree(LicenseKey, false);
            // What ValidateLicense reads before anything else.
            Set("cpuId", Hardware.GetProcessorId());
            Set("moboId", Hardware.GetMotherBoardID());
            Set("hdId", "");
            Set("osName", Hardware.GetWindowsId());
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(LicenseKey, false);
        }

        private void Set(string field, object value)
        {
            typeof(LicenseManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this.license, value);
        }

        private object Call(string method)
        {
            return typeof(LicenseManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.license, null);
        }

        private string TrialTime(out TimeSpan elapsed, out bool expired)
        {
            elapsed = TimeSpan.Zero;
            expired = false;
            string remaining = "";
            this.license.GetTrialTimeInfo(ref elapsed, ref remaining, ref expired);
            return remaining;
        }

        // ValidateLicense on a fresh start: the state is read, the dialog's Trial button starts the
        // trial (at `start`: now, or a past day standing for a trial started then) and it is
        // stored; the next start reads it back.
        private void StartTrialAndRestart(DateTime start)
        {
            Call("GetLicenseState");
            Set("isTrial", true);
            Set("trialStarted", true);
            Set("trialStartTime", start);
            Assert.True((bool)Call("StoreLicenseState"));
            Call("GetLicenseState");
        }

        [Fact]
        public void ActivationAgainstARefusingServerLeavesTheProgramNotActivated()
        {
            // The stand-in licence server: refuses every request with 403.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            int requests = 0;
            var serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        Interlocked.Increment(ref requests);
                        context.Response.StatusCode = 403;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            serving.IsBackground = true;
            serving.Start();

            string settingsFile = Path.Combine(ApplicationSettings.Singleton.DataDirectory, "Settings", "Settings.xml");
            string savedSettings = File.ReadAllText(settingsFile);
            try
            {
                var doc = new XmlDocument();
                doc.Load(settingsFile);
                var tools = (XmlElement)doc.SelectSingleNode("//ToolSettings");
                tools.SetAttribute("activationURL", "http://127.0.0.1:" + port + "/Licensing/Activate");
                doc.Save(settingsFile);
                ApplicationSettings.Singleton.Load();

                string refusal = this.license.Activate("Test User", "", "AB1-CD2EF-GH3IJ-KL4M-NO5P", 0);

                Assert.Equal(1, requests);
                Assert.Contains("403", refusal);
                bool activated = true;
                this.license.GetIsFullyActivated(ref activated);
                Assert.False(activated);
                Assert.Equal(-1, this.license.PartnerID);
            }
            finally
            {
                File.WriteAllText(settingsFile, savedSettings);
                ApplicationSettings.Singleton.Load();
                server.Stop();
            }
        }

        [Fact]
        public void AFreshMachineStartsATrialThatCountsDownFromTheTrialLength()
        {
            Call("GetLicenseState");
            TimeSpan elapsed;
            bool expired;
            Assert.Equal("Trial Not Started", TrialTime(out elapsed, out expired));
            bool isTrial = false;
            this.license.GetIsTrial(ref isTrial);
            Assert.True(isTrial);

            StartTrialAndRestart(DateTime.Now);

            string remaining = TrialTime(out elapsed, out expired);
            Assert.False(expired);
            Assert.InRange(elapsed, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            TimeSpan left = this.license.TrialLength - elapsed;
            // 30 days less the seconds since the start: "29 Days & 23:59:ss".
            Assert.Equal(string.Format("{0} Days & {1:00}:{2:00}:{3:00}", left.Days, left.Hours, left.Minutes, left.Seconds), remaining);
            Assert.StartsWith("29 Days & 23:5", remaining);
        }

        [Fact]
        public void ATrialStartedBeyondTheTrialLengthReadsAsExpired()
        {
            StartTrialAndRestart(DateTime.Now - TimeSpan.FromDays(31));

            TimeSpan elapsed;
            bool expired;
            Assert.Equal("Trial Expired", TrialTime(out elapsed, out expired));
            Assert.True(expired);
            bool activated = true;
            this.license.GetIsFullyActivated(ref activated);
            Assert.False(activated);
        }
    }

    // The activation test reloads ApplicationSettings, which every other test reads.
    [CollectionDefinition("ApplicationSettings", DisableParallelization = true)]
    public class ApplicationSettingsCollection
    {
    }
}
