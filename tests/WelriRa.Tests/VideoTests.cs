using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using WelriRa.Actions.MainWindowActions;
using Xunit;

namespace WelriRa.Tests
{
    [Collection("ProjectSandbox")]
    public class VideoTests
    {
        /// <summary>
        /// A black clip of the given size, 10 frames a second, with a tone (as camera clips have
        /// sound).
        /// </summary>
        private static string MakeClip(string dir, string name, int width, int height, double seconds)
        {
            string file = Path.Combine(dir, name);
            string d = seconds.ToString(CultureInfo.InvariantCulture);
            OutsideProgramTests.Run("/usr/bin/ffmpeg", "-hide_banner -y -f lavfi -i color=c=black:s=" + width + "x" + height + ":r=10:d=" + d
                + " -f lavfi -i sine=frequency=440:duration=" + d + " -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest \"" + file + "\"");
            Assert.True(File.Exists(file));
            return file;
        }

        private static string Probe(string file, string entries)
        {
            return OutsideProgramTests.Run("/usr/bin/ffprobe", "-v error -count_frames -select_streams v:0 -show_entries " + entries + " -of csv=p=0 \"" + file + "\"");
        }

        private static double Duration(string file)
        {
            return double.Parse(OutsideProgramTests.Run("/usr/bin/ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + file + "\""), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One frame at a time (seconds) as 24-bit RGB rows.
        /// </summary>
        private static byte[] Frame(string file, double time, int width, int height)
        {
            string raw = file + "." + time.ToString(CultureInfo.InvariantCulture) + ".rgb";
            OutsideProgramTests.Run("/usr/bin/ffmpeg", "-hide_banner -y -ss " + time.ToString(CultureInfo.InvariantCulture) + " -i \"" + file + "\" -frames:v 1 -f rawvideo -pix_fmt rgb24 \"" + raw + "\"");
            byte[] rgb = File.ReadAllBytes(raw);
            Assert.Equal(width * height * 3, rgb.Length);
            return rgb;
        }

        private static bool IsLime(byte[] rgb, int width, int x, int y)
        {
            int i = (y * width + x) * 3;
            return rgb[i + 1] > 150 && rgb[i] < 100 && rgb[i + 2] < 100;
        }

        /// <summary>
        /// WelriRaWindow.CreateVideo with the dialog's answers (320x240, quality 100, the source's
        /// bit rate) over a 160x120 clip whose size the window set when it opened the video. The
        /// project has speed 25 for the first second and 75 after, shown on a gauge at (20,50).
        /// </summary>
        private static RenderVideoMF Render(double startMs, double endMs, string dest, List<double> progress)
        {
            var kit = ProjectKit.Create(new double[] { 0, 1, 2 }, new double[] { 25, 75, 75 });
            kit.AddGauge(20, 50, "Speed");
            new DataSyncAction(kit.Window.Handler, 0, true, 0).Do();
            string source = MakeClip(Path.GetDirectoryName(dest), "source.mp4", 160, 120, 2);

            // (The dialog's probe is reached by reflection: its class is a WPF window.)
            var probe = new object[] { source, null, null, null, null };
            typeof(CreateVideoDialog).GetMethod("ProbeVideo", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, probe);
            RenderVideo.SourceWidth = int.Parse((string)probe[1]);
            RenderVideo.SourceHeight = int.Parse((string)probe[2]);
            RenderVideo.DestWidth = 320;
            RenderVideo.DestHeight = 240;
            var profile = new VideoProfile();
            profile.Width = "320";
            profile.Height = "240";
            profile.Quality = "100";
            profile.SourceBitRate = (string)probe[4];
            var completed = new ManualResetEventSlim();
            var renderer = new RenderVideoMF(() => { }, t => progress.Add(t), () => completed.Set());
            try
            {
                renderer.Render(kit.Project, source, dest, startMs, endMs, profile, false);
                Assert.True(completed.Wait(120000));
            }
            finally
            {
                RenderVideo.SourceWidth = RenderVideo.SourceHeight = RenderVideo.DestWidth = RenderVideo.DestHeight = 1;
            }
            return renderer;
        }

        [Fact]
        public void VideoRenderedWithGauge()
        {
            string dest = Path.Combine(TestEnvironment.NewTempDir(), "out.mp4");
            var progress = new List<double>();
            RenderVideoMF renderer = Render(0, 2000, dest, progress);

            Assert.Equal("320,240,20", Probe(dest, "stream=width,height,nb_read_frames"));
            Assert.Equal(new[] { 0.0, 1.0 }, progress);
            // The gauge (a 100x10 bar at 20,50) is drawn twice as large: at 0.5 s a quarter of
            // its bar is lime, at 1.5 s three quarters; around it the frame stays black.
            byte[] early = Frame(dest, 0.5, 320, 240);
            byte[] late = Frame(dest, 1.5, 320, 240);
            int row = 2 * 55;
            Assert.True(IsLime(early, 320, 2 * 30, row));
            Assert.False(IsLime(early, 320, 2 * 60, row));
            Assert.True(IsLime(late, 320, 2 * 60, row));
            Assert.False(IsLime(late, 320, 2 * 110, row));
            Assert.False(IsLime(late, 320, 2 * 30, 2 * 40));

            // Cancelling after the render has finished (the progress dialog closed late) does
            // nothing.
            renderer.Stop();
        }

        [Fact]
        public void SelectionRenderedFromItsStart()
        {
            // The second second of the clip: 10 frames, all drawn at data times from 1 s on.
            string dest = Path.Combine(TestEnvironment.NewTempDir(), "out.mp4");
            Render(1000, 2000, dest, new List<double>());
            Assert.Equal("10", Probe(dest, "stream=nb_read_frames"));
            Assert.True(IsLime(Frame(dest, 0.1, 320, 240), 320, 2 * 60, 2 * 55));
        }

        [Fact]
        public void TwoClipsMerged()
        {
            // The first clip's name holds a quote, which the clip list must escape.
            TestEnvironment.Init();
            string dir = TestEnvironment.NewTempDir();
            var clips = new List<string> { MakeClip(dir, "Bob's GOPR0001.mp4", 160, 120, 1), MakeClip(dir, "GP010001.mp4", 160, 120, 2) };
            double expected = Duration(clips[0]) + Duration(clips[1]);
            string dest = Path.Combine(dir, "merged.mp4");

            // MergeVideosDialog's progress dialog writes the clip list; its merge thread runs
            // ffmpeg with the dialog's arguments and reports through the WPF dispatcher, which
            // Mono lacks, so the run is done here.
            var dialog = new MergeVideosProgressDialog(clips, dest);
            Assert.False(dialog.HasGPMFData);
            OutsideProgramTests.Run(Settings.ApplicationSettings.Singleton.FFMpegPath, dialog.MergeArguments);

            Assert.InRange(Duration(dest), expected - 0.1, expected + 0.1);
            Assert.Equal("30", Probe(dest, "stream=nb_read_frames"));
        }
    }
}
