/*
 * Renders a source video to a destination file through the Media Foundation renderer and draws the
 * project's gauges onto every frame it is handed. Render only copies its arguments into fields and
 * starts ThreadFunc on a new highest-priority thread, so it returns before any work is done.
 * ThreadFunc builds the renderer, applies each profile setting that is not "Auto", and blocks in
 * render.Render, which calls SampleCB once per frame. SampleCB moves synced loggers to the frame's
 * time, draws the gauges into the frame and reports progress. Stop reaches the renderer only
 * through the shared render field, which is null before the worker thread creates it and after the
 * render returns.
 */
using System;
using System.Windows;
using RenderCallback;
using MediaFoundationRenderer;
using System.Windows.Interop;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace WelriRa
{
	class RenderVideoMF : RenderVideo
	{
		/// <summary>
		/// A profile string equal to this value means the matching setter is not called, so the
		/// renderer keeps its own value for that setting.
		/// </summary>
		const string AUTO_VALUE = "Auto";

		RenderStartCB VideoStartWriteDelegate;
		/// <summary>
		/// The delegate passed to the renderer is stored in a field, so the same instance stays
		/// referenced for as long as this object is.
		/// </summary>
		SampleCB SampleDelegate;
		RenderCompleteCB VideoWriteCompleteDelegate;
		RenderStreamUpdate RenderStreamUpdateDelegate;
		MediaFoundationRenderer.RenderVideo render;
        Project project;
		String sourceFileName, destFileName;
		double startTime, endTime;
		VideoProfile currentProfile;
        /// <summary>
        /// NaN makes the Floor comparison in SampleCB unequal on the first frame, so the first
        /// frame always reports progress.
        /// </summary>
        double lastProgressTimeStamp = double.NaN;

        public RenderVideoMF(RenderStartCB videoStartDelegate, RenderStreamUpdate streamUpdateDelegate, RenderCompleteCB completeDelegate)
		{
			VideoStartWriteDelegate = videoStartDelegate;
			RenderStreamUpdateDelegate = streamUpdateDelegate;
			VideoWriteCompleteDelegate = completeDelegate;
			SampleDelegate = new SampleCB(SampleCB);
		}

		public override void Stop()
		{
			// A finished render has cleared the renderer, so there is nothing left to stop.
			MediaFoundationRenderer.RenderVideo current = render;
			if (current != null)
				current.Stop();
		}

		public override void Render(Project project, String sourceFileName, String destFileName, double startInMilliseconds, double endInMilliseconds, VideoProfile profile, bool rotate)
		{
            this.project = project;
			this.sourceFileName = sourceFileName;
			this.destFileName = destFileName;
			this.startTime = startInMilliseconds;
			this.endTime = endInMilliseconds;
			this.currentProfile = profile;
			// The parameters are written before the thread starts, so ThreadFunc reads the values
			// from this call.
			Thread t = new Thread(new ThreadStart(ThreadFunc));
			t.Priority = ThreadPriority.Highest;
			t.Start();
		}

		void ThreadFunc()
		{
			// The renderer is created on the worker thread, so a Stop issued before this
			// assignment finds null and does nothing.
			render = new MediaFoundationRenderer.RenderVideo();
			render.SetStartFinish(this.startTime, this.endTime);

			uint rate;
			String error;
			if (currentProfile.Quality != AUTO_VALUE)
			{
				double quality = Double.Parse(currentProfile.Quality);
				render.SetEncoderQuality(quality);
			}

			// The bit rate has no "Auto" case and is multiplied by 1000, so a profile value of
			// "8000" sets 8,000,000.
			rate = UInt32.Parse(currentProfile.SourceBitRate) * 1000;
			render.SetVideoAverageBitrate(rate);

			// Both dimensions must be given; if either is "Auto", neither is set. The aspect and
			// frame-rate pairs below follow the same rule.
			if (currentProfile.Width != AUTO_VALUE && currentProfile.Height != AUTO_VALUE)
			{
				uint width = UInt32.Parse(currentProfile.Width);
				uint height = UInt32.Parse(currentProfile.Height);
				render.SetVideoFrameSize(width, height);
			}

			if (currentProfile.AspectX != AUTO_VALUE && currentProfile.AspectY != AUTO_VALUE)
			{
				uint aspectX = UInt32.Parse(currentProfile.AspectX);
				uint aspectY = UInt32.Parse(currentProfile.AspectY);
				render.SetVideoAspect(aspectX, aspectY);
			}

			if (currentProfile.FrameRateNum != AUTO_VALUE && currentProfile.FrameRateDenom != AUTO_VALUE)
			{
				uint frameRateDenominator = UInt32.Parse(currentProfile.FrameRateNum);
				uint frameRateNumerator = UInt32.Parse(currentProfile.FrameRateDenom);
				render.SetVideoFrameRate( frameRateDenominator, frameRateNumerator);
			}

			if (currentProfile.AudioSampleRate != AUTO_VALUE)
			{
				uint audio_rate = UInt32.Parse(currentProfile.AudioSampleRate);
				render.SetAudioSampleRate(audio_rate);
			}

			// Blocks until the render finishes or is stopped; a non-null result is the error text
			// shown to the user.
			error = render.Render(this.sourceFileName, this.destFileName, this.VideoStartWriteDelegate, this.SampleDelegate, this.VideoWriteCompleteDelegate);

			if (error != null)
			{
				string errormsg = "Error rendering in MediaFoundation" + error;

				Console.WriteLine(errormsg);
				MessageBox.Show(errormsg);
			}
			
			// Cleared after the render, so a later Stop finds nothing to stop.
			render = null;
		}

		void SampleCB(double timeStamp, IntPtr pixels, ulong stride, uint width, uint height)
		{
			// startTime is in milliseconds and is divided by 1000 before being added to frame
			// timestamps. For example, a start of 30000 and a frame at 2.5 look up time 32.5.
			double syncTime = startTime / 1000;

            // The Bitmap is built over the renderer's pixel pointer, so the gauges are drawn
            // directly into the frame buffer rather than into a copy.
            using (Bitmap bitmap = new Bitmap((int)width, (int)height, (int)stride, PixelFormat.Format32bppRgb, pixels))
            {
                bitmap.SetResolution(96, 96);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    ImageManager.SetGraphicsOptions(graphics);

                    // look up video time
                    foreach (DataProfile logger in this.project.DataLoggerList)
                    {
                        // Only synced loggers have their time moved; the others keep their current
                        // time.
                        if(logger.Synced)
                            logger.CurrentTime = logger.GetVideoTimeValue(timeStamp + syncTime);
                    }

                    this.project.DrawGauges(graphics, (int)width, (int)height, timeStamp + syncTime, false);
                }
            }

			// Progress is reported only when the whole-number part of the timestamp changes. A
			// frame at 3.2 after 2.9 reports, while 3.7 after 3.2 does not.
			if (Math.Floor(this.lastProgressTimeStamp) != Math.Floor(timeStamp))
			{
				this.lastProgressTimeStamp = timeStamp;
				this.RenderStreamUpdateDelegate(timeStamp);
			}
		}
	}
}
