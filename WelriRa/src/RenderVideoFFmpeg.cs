/*
 * Renders a video by passing a source file, a time range and profile settings to an
 * FFMpegRenderer.RenderVideo on a separate highest-priority thread. Render stores its arguments in
 * fields, and the worker thread reads those fields to configure the renderer, so a later Render
 * call overwrites them. For each frame the renderer calls SampleCB, which wraps the frame's pixel
 * buffer in a Bitmap and draws the project's gauges straight onto it. Progress goes out through
 * the stream-update callback about once per whole second of rendered time, and Stop forwards to
 * whichever renderer is current.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace WelriRa
{
    class RenderVideoFFmpeg:RenderVideo
    {
        RenderCallback.RenderStartCB VideoStartWriteDelegate;
        RenderCallback.SampleCB SampleDelegate;
        RenderCallback.RenderCompleteCB VideoWriteCompleteDelegate;
        RenderCallback.RenderStreamUpdate RenderStreamUpdateDelegate;

        FFMpegRenderer.RenderVideo render;

        int pngSequence = 0;

        Project project;
        string sourceFileName;
        string destFileName;
        double startTime;
        double endTime;
        VideoProfile currentProfile;
        bool rotate;
        double lastProgressTimeStamp = double.NaN;

        private const String AUTO_VALUE = "Auto";

        public RenderVideoFFmpeg(RenderCallback.RenderStartCB videoStartDelegate, RenderCallback.RenderStreamUpdate streamUpdateDelegate, RenderCallback.RenderCompleteCB completeDelegate)
        {
            VideoStartWriteDelegate = videoStartDelegate;
            RenderStreamUpdateDelegate = streamUpdateDelegate;
            VideoWriteCompleteDelegate = completeDelegate;

            // Stored in a field so one delegate instance is passed to the renderer and stays
            // referenced by this object for the whole render.
            SampleDelegate = SampleCB;
        }

        public override void Stop()
        {
            // Copied to a local because the worker thread sets render to null when it finishes, so
            // the field could change between the null check and the Stop call.
            FFMpegRenderer.RenderVideo current = render;
            if (current != null)
                current.Stop();
        }

        public override void Render(Project project, string sourceFileName, string destFileName, double startInMilliseconds, double endInMilliseconds, VideoProfile profile, bool rotate)
        {
            render = new FFMpegRenderer.RenderVideo();
            this.project = project;
            this.sourceFileName = sourceFileName;
            this.destFileName = destFileName;
            this.startTime = startInMilliseconds;
            this.endTime = endInMilliseconds;
            this.currentProfile = profile;
            this.rotate = rotate;
          
            // Resets the per-frame counter that SampleCB increments.
            this.pngSequence = 0;

            // Render returns at once; the end of rendering is reported only through the complete
            // callback given to the renderer.
            Thread thread = new Thread(ThreadFunc);
            thread.Priority = ThreadPriority.Highest; 
            thread.Start();
        }

        void ThreadFunc()
        {
            render = new FFMpegRenderer.RenderVideo();
            render.SetStartFinish(startTime, endTime);
            render.SetRotate180(rotate);
            // Any value other than the literal "Auto" is parsed, and a non-numeric string throws
            // on the worker thread. For example, 100 becomes 100 / 3.333 ≈ 30.0 and then 51 − 30.0
            // ≈ 21.0, while 0 becomes 51, so a higher profile value passes a lower number to
            // SetQuality.
            if (currentProfile.Quality != AUTO_VALUE)
            {
                double quality = double.Parse(currentProfile.Quality);
                quality /= 3.333;
                quality = 51 - quality;
                render.SetQuality(quality);
            }

            // The size is applied only when both width and height are numeric; if either is
            // "Auto", neither is set. The frame-rate and thread-count blocks below follow the same
            // rule.
            if (currentProfile.Width != AUTO_VALUE && currentProfile.Height != AUTO_VALUE)
            {
                uint width = UInt32.Parse(currentProfile.Width);
                uint height = UInt32.Parse(currentProfile.Height);
                render.SetVideoFrameSize(width, height);
            }

            if (currentProfile.FrameRateNum != AUTO_VALUE && currentProfile.FrameRateDenom != AUTO_VALUE)
            {
                uint num = UInt32.Parse(currentProfile.FrameRateNum);
                uint denom = UInt32.Parse(currentProfile.FrameRateDenom);
                render.SetVideoFrameRate(num, denom);
            }

            if (currentProfile.AudioThreadCount != AUTO_VALUE && currentProfile.VideoThreadCount != AUTO_VALUE)
            {
                uint audioCount = UInt32.Parse(currentProfile.AudioThreadCount);
                uint videoCount = UInt32.Parse(currentProfile.VideoThreadCount);
                // The arguments go in as video count then audio count, the reverse of the order
                // they are parsed in.
                render.SetThreadCounts(videoCount, audioCount);
            }

            string error = "No Error";
            // Blocks this thread until rendering ends; a negative result counts as failure and
            // shows the error text filled in by the renderer.
            int hr = render.Render(sourceFileName, destFileName, VideoStartWriteDelegate, SampleDelegate, VideoWriteCompleteDelegate, ref error);
            if (hr < 0)
            {
                string message = "Error rendering \n" + error;
                Trace.WriteLine(message);
                System.Windows.MessageBox.Show(message);
            }

            // Cleared so that Stop does nothing once the render has ended.
            render = null;
        }

        private void SampleCB(double timeStamp, IntPtr pixels, UInt64 stride, UInt32 width, UInt32 height)
        {
            // startTime is in milliseconds, so this gives seconds. With a start of 5000 ms,
            // initialTS is 5.0, and a frame at 7.4 reports 2.4 seconds of progress.
            double ts = startTime / 1000.0;
            double initialTS = ts;
            // The Bitmap uses the renderer's pixel memory without copying it, so the gauges drawn
            // here end up in the output frame.
            using (Bitmap snapShot = new Bitmap((int)width, (int)height, (int)stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, pixels))
            {
                snapShot.SetResolution(96, 96);

                using (Graphics graph = Graphics.FromImage(snapShot))
                {
                    ImageManager.SetGraphicsOptions(graph);
                    // Synced loggers get their current time from the frame time before drawing, so
                    // their gauges match the frame.
                    foreach (DataProfile dataProfile in project.DataLoggerList)
                    {
                        if (dataProfile.Synced == true)
                        {
                            dataProfile.CurrentTime = dataProfile.GetVideoTimeValue(timeStamp);
                        }
                    }
                    project.DrawGauges(graph, (int)width, (int)height, timeStamp, false);
                }
                pngSequence++;
            }
            // lastProgressTimeStamp starts as NaN, and a comparison with NaN is always unequal, so
            // the first frame always reports. After that, 2.4 followed by 2.9 reports nothing, and
            // 3.0 reports.
            if (Math.Floor(lastProgressTimeStamp) != Math.Floor(timeStamp - initialTS))
            {
                lastProgressTimeStamp = timeStamp - initialTS;
                RenderStreamUpdateDelegate(timeStamp - initialTS);
            }
        }
    }
}
