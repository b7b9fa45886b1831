using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Shell;
using Xunit;

namespace WelriRa.Tests
{
    /// <summary>
    /// The program's start below the window: the test script runner and the single-instance
    /// hand-over of a later copy's command line.
    /// </summary>
    public class StartTests
    {
        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Test.Execute needs the main window (its tasks call it), so the script is checked as far
        /// as the window gets it: the tasks in the order Execute hands them out, with their
        /// arguments.
        /// </summary>
        [Fact]
        public void TestScriptIsParsedIntoItsTasksInOrder()
        {
            TestEnvironment.Init();
            string script = Path.Combine(TestEnvironment.NewTempDir(), "script.xml");
            File.WriteAllText(script,
                "<Test><Tasks>" +
                "<OpenProject><Argument name=\"Path\" value=\"/projects/Run 1\" /></OpenProject>" +
                "<AddDataInputFile><Argument name=\"FileName\" value=\"/data/run.csv\" /><Argument name=\"TypeName\" value=\"GPX\" /></AddDataInputFile>" +
                "<NoSuchTask />" +
                "<SetVideoProfile><Argument name=\"Name\" value=\"HD\" /></SetVideoProfile>" +
                "<SetTrim><Argument name=\"Start\" value=\"1.5\" /></SetTrim>" +
                "<SetTrim><Argument name=\"Start\" value=\"2\" /><Argument name=\"End\" value=\"9.25\" /></SetTrim>" +
                "<CreateVideo><Argument name=\"FileName\" value=\"/videos/out.mp4\" /></CreateVideo>" +
                "</Tasks></Test>");

            var tasks = (IList)Field(new Test(script), "sequence");

            // The unknown element is left out; each task is its own copy of the prototype.
            Assert.Equal(new[] { "OpenProject", "AddDataInputFile", "SetVideoProfile", "SetTrim", "SetTrim", "CreateVideo" },
                ((IEnumerable)tasks).Cast<ITask>().Select(t => t.XmlNodeName));
            Assert.Equal("/projects/Run 1", Field(tasks[0], "fileName"));
            Assert.Equal("/data/run.csv", Field(tasks[1], "fileName"));
            Assert.Equal("GPX", ((DataProfile)Field(tasks[1], "dataProfile")).Name);
            Assert.Equal("HD", Field(tasks[2], "profileName"));
            var firstTrim = (Dictionary<string, double>)Field(tasks[3], "parameters");
            var secondTrim = (Dictionary<string, double>)Field(tasks[4], "parameters");
            Assert.Equal(new[] { 1.5, 0 }, new[] { firstTrim["Start"], firstTrim["End"] });
            Assert.Equal(new[] { 2, 9.25 }, new[] { secondTrim["Start"], secondTrim["End"] });
            Assert.Equal("/videos/out.mp4", Field(tasks[5], "fileName"));
        }

        /// <summary>
        /// The channel as InitializeAsFirstInstance uses it: the first copy listens, each later
        /// copy sends its whole command line.
        /// </summary>
        [Fact]
        public void LaterCopiesHandTheirArgumentsToTheFirst()
        {
            string channel = "WelriRaTests" + Guid.NewGuid().ToString("N");
            var received = new List<IList<string>>();
            var arrived = new SemaphoreSlim(0);
            SingleInstanceChannel.Listen(channel, args =>
            {
                lock (received)
                {
                    received.Add(args);
                }
                arrived.Release();
            });

            // Three copies started one after the other, as when several files are opened at once.
            var copies = new[]
            {
                new[] { "/opt/WelriRa.exe", "/projects/Run 1", "" },
                new[] { "/opt/WelriRa.exe", "/tests/script.xml" },
                new[] { "/opt/WelriRa.exe" }
            };
            foreach (string[] args in copies)
            {
                Assert.True(SingleInstanceChannel.Send(channel, args));
            }
            for (int i = 0; i < copies.Length; ++i)
            {
                Assert.True(arrived.Wait(5000));
            }
            Assert.Equal(copies, received);
            // With no first copy listening, a copy cannot hand its arguments over.
            Assert.False(SingleInstanceChannel.Send(channel + "-gone", copies[0]));
        }

        /// <summary>
        /// SingleInstance&lt;App&gt; as App starts it (by reflection: the test is not compiled against
        /// WPF, which App derives from): the first copy takes the lock, a later one does not.
        /// </summary>
        [Fact]
        public void OnlyTheFirstCopyHoldsTheLock()
        {
            Type app = typeof(Test).Assembly.GetType("WelriRa.App");
            MethodInfo initialize = typeof(Test).Assembly.GetType("Microsoft.Shell.SingleInstance`1").MakeGenericType(app)
                .GetMethod("InitializeAsFirstInstance");
            string name = "WelriRaTests" + Guid.NewGuid().ToString("N");

            Assert.True((bool)initialize.Invoke(null, new object[] { name }));
            Assert.False((bool)initialize.Invoke(null, new object[] { name }));
        }
    }
}
