namespace WelriRa
{
	/// <summary>
	/// Summary description for RenderVideo.
	/// </summary>
	public class RenderVideo
	{
		public const string AVI_FILE_TYPE = "avi";
		public const string WMV_FILE_TYPE = "wmv";

		// The values below are safe initialization values. They will be overwritten later.
		private static int sourceWidth	= 1;
		private static int sourceHeight	= 1;
		private static int destWidth	= 1;
		private static int destHeight	= 1;

		// Determines the scale factor of X (horizontal) axis of the source versus the destination
		// (multiply source units by result to get destination units)
		public static double XAspect
		{
			// Multiply a source X by this to get a destination X, e.g. 640 source and 1280
			// destination wide gives 2.0. SourceWidth must be nonzero before this is read; the
			// fields start at 1 so the ratio is 1.0 until real sizes are set.
			get { return	(double)RenderVideo.destWidth/RenderVideo.sourceWidth;}
		}		

		// Determines the scale factor of Y (vertical) axis of the source versus the destination
		// (multiply source units by result to get destination units)
		public static double YAspect
		{
			// Same rule as XAspect on the vertical axis, e.g. 480 source and 720 destination high
			// gives 1.5.
			get { return	(double)RenderVideo.destHeight/RenderVideo.sourceHeight;}
		}
	
		public static int SourceWidth
		{
			get
			{
				return sourceWidth;
			}
			set
			{
				sourceWidth = value;
			}
		}
	
		public static int SourceHeight
		{
			get
			{
				return sourceHeight;
			}
			set
			{
				sourceHeight = value;
			}
		}

		public static int DestWidth
		{
			get
			{
				return destWidth;
			}
			set
			{
				destWidth = value;
			}
		}

		public static int DestHeight
		{
			get
			{
				return destHeight;
			}
			set
			{
				destHeight = value;
			}
		}


		// *************************************************************************
		//  Render()	
		//
		/// <summary>
		/// Renders a video from sourceFileName with gauges overlayed in the specified timeframe
		/// (msStart-msEnd) onto destFileName using the specified profile.
		/// </summary>
		public virtual void Render(Project project, string sourceFileName, string destFileName, double startInMilliseconds,
			double endInMilliseconds, VideoProfile profile, bool rotate)
		{
		}

		public virtual void Stop()
		{
		}
	}
}
