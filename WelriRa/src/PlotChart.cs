/*
 * Plots each lap's lateral G on X against acceleration G on Y as circle symbols without lines,
 * inside dashed concentric scale rings centred on the origin. The view starts as a fixed square
 * from -2 to 2, held in Zoom. Refresh rebuilds the rings in ConfigureAxes, then fits the view with
 * CorrectAspectRatio and recomputes the axes. Adding, inserting and removing laps or graphs all
 * end in Refresh. The rings are ordinary curves on the same pane, appended after the data curves,
 * so curve counts and the aspect fit both include them. Because lines are hidden, the base class
 * never aligns these graphs to a reference logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

using ZedGraph;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Windows;

namespace WelriRa
{
	public class PlotChart : Chart
	{
		public const string PLOT_NAME = "G-Plot";
		private const string CHART_TYPE = "G-Plot";
		private GraphPane Pane { get; set; }
		/// <summary>
		/// The ring curves are kept here so that each ConfigureAxes call can remove the old rings
		/// from the pane before adding new ones.
		/// </summary>
		private LineItem[] scaleCircle;
		private int noOfScaleCircles = 6;
		/// <summary>
		/// plotMin and plotMax bound the plot square; plotMax is also the radius of the outermost
		/// ring.
		/// </summary>
		private double plotMin;
		private double plotMax;

		public PlotChart( ChartType chartType )
			: base( new LanvaVanWinformsHost(), new ZedGraphControl(), chartType )
		{
			this.LineType = CHART_TYPE;
			Pane = CoreControl.GraphPane;
			// Circles with hidden lines make a scatter plot, and lineVisible false also stops the
			// base AddGraph from aligning points to a reference logger.
			symbolType = ZedGraph.SymbolType.Circle;
			lineVisible = false;
			CoreControl.Resize += ResizeEventHandler;

			CoreControl.GraphPane.Fill.IsVisible = false;
			CoreControl.GraphPane.IsFontsScaled = false;
			CoreControl.GraphPane.Chart.Fill = new Fill( Color.White, Color.LightYellow, 45.0f );
			CoreControl.GraphPane.BaseDimension = 6f;

			GraphPane myPane = CoreControl.GraphPane;
			myPane.Title.Text = "GPlot";
			myPane.Title.IsVisible = false;
			myPane.Legend.IsShowLegendSymbols = false;

			plotMin = -2;
			plotMax = 2;
			scaleCircle = new LineItem[noOfScaleCircles];
			ConfigureAxes();
			myPane.XAxis.Scale.Min = plotMin;
			myPane.XAxis.Scale.Max = plotMax;
			myPane.YAxis.Scale.Max = plotMax;
			myPane.YAxis.Scale.Min = plotMin;

			// This is the starting ±2 window; adding or removing a graph sets Zoom to null, after
			// which CorrectAspectRatio fits the view to every curve on the pane, the rings
			// included.
			Zoom = new ZoomInfo( plotMin, plotMax, plotMin, plotMax );

			CoreControl.IsShowPointValues = false;
			CoreControl.IsShowCursorValues = false;
		}

		public override GraphInfo RemoveGraph(string graphName, string inputName)
		{
			GraphInfo gi = FindGraph(graphName, inputName);
			if (gi == null)
			{
				return null;
			}

			// The graph found before removal is returned, and Refresh then rebuilds the rings and
			// refits the view without the removed curves.
			base.RemoveGraph(graphName, inputName);
			Refresh();

			return gi;
		}

		public override void ParseGraph( Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList )
		{
			// A template graph has no logger and nothing to draw.
			if (logger == null)
			{
				return;
			}

			// Lateral G becomes the X column and acceleration G the Y column, and the logger's
			// position in the project picks its colours.
			AddGraph(logger, refLogger, PLOT_NAME, null, project.DataLoggerList.IndexOf(logger), logger.GetMappedColumnIndex(DataProfileManager.Singleton.LatGDataType, true), logger.GetMappedColumnIndex(DataProfileManager.Singleton.AccelGDataType, true), lapList);
			Refresh();
		}

		public override void ConfigureAxes()
		{
			GraphPane myPane = CoreControl.GraphPane;
			myPane.XAxis.Scale.FormatAuto = false;
			myPane.XAxis.Scale.MaxGrace = 0.01;
			myPane.YAxis.Scale.FormatAuto = false;
			myPane.YAxis.Scale.MaxGrace = 0.01;
			myPane.XAxis.Title.Text = "";
			myPane.YAxis.Title.Text = "";
			myPane.XAxis.Cross = 0.0;
			myPane.YAxis.Cross = 0.0;
			myPane.XAxis.MajorTic.IsAllTics = true;
			myPane.XAxis.MinorTic.IsAllTics = true;
			myPane.YAxis.MajorTic.IsAllTics = true;
			myPane.YAxis.MinorTic.IsAllTics = true;
			myPane.XAxis.Scale.IsVisible = true;
			myPane.XAxis.Scale.IsSkipLastLabel = true;
			myPane.XAxis.Scale.IsSkipFirstLabel = true;
			myPane.YAxis.Scale.IsVisible = true;
			myPane.YAxis.Scale.IsSkipLastLabel = true;
			myPane.YAxis.Scale.IsSkipFirstLabel = true;
			CoreControl.GraphPane.YAxis.Scale.IsSkipLastLabel = true;

			// The rings are evenly spaced from plotMax inwards: with plotMax 2 and six rings the
			// step is 2/6, giving radii 2, 1.67, 1.33, 1, 0.67 and 0.33.
			RadarPointList[] graphPoints = new RadarPointList[noOfScaleCircles];
			double max = plotMax;
			double dist = max / noOfScaleCircles;
			// The old ring curves are removed using the old array's length, so this works even
			// when the number of rings has changed.
			for (int j = 0; j < scaleCircle.Count(); j++)
			{
				myPane.CurveList.Remove(scaleCircle[j]);
			}
			scaleCircle = new LineItem[noOfScaleCircles];
			for (int i = 0; i < noOfScaleCircles; i++)
			{
				graphPoints[i] = new RadarPointList();
				// Twenty points at the same radius spread around the circle form a polygon, and
				// the smoothing below rounds it off.
				for (int j = 0; j < 20; j++) // 20 points per circle
				{
					graphPoints[i].Add(max, 1);
				}
				scaleCircle[i] = myPane.AddCurve("", graphPoints[i], Color.Black, ZedGraph.SymbolType.None);
				scaleCircle[i].Line.IsSmooth = true;
				scaleCircle[i].Line.SmoothTension = 0.6f;
				scaleCircle[i].Line.Style = DashStyle.Custom;
				scaleCircle[i].Line.DashOff = 2f;
				scaleCircle[i].Line.DashOn = 4f;
				max -= dist;
			}
		}

		public override void AddChartAttributes( XmlDocument xmldoc, XmlElement node )
		{
			XMLTools.AddAttribute( xmldoc, node, Chart.CHART_TYPE_ATTRIBUTE, CHART_TYPE );
		}

		public override int RemoveLapFromGraph( string graphName, DataProfile refLogger, string inputName, int lap )
		{
			// The pane is redrawn only when a curve was actually removed, and UpdateAxis then
			// resizes the markers to the new scale.
			int rc = base.RemoveLapFromGraph( graphName, refLogger, inputName, lap );
			if ( rc == -1 )
			{
				return -1;
			}
			Refresh();
			UpdateAxis();
			return rc;
		}

		public override int RemoveAllLapsFromGraph( string graphName, string inputName )
		{
			int rc = base.RemoveAllLapsFromGraph( graphName, inputName );
			if ( rc == -1 )
			{
				return -1;
			}
			Refresh();
			UpdateAxis();
			return rc;
		}

		public override int InsertLapIntoGraph( DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList )
		{
			// The pane argument is ignored, and laps always go into the control's own pane.
			int index = base.InsertLapIntoGraph( logger, refLogger, CoreControl.GraphPane, graphName, colorIndex, xColumnIndex, yColumnIndex, lapList );
			if (index == -1)
			{
				return -1;
			}
			Refresh();
			return index;
		}

		/// <summary>
		/// Derives the plot range and the number of scale rings
		/// from the largest X or Y value in the graph points.
		/// </summary>
		private void CalculatePlotRange()
		{
			if (CoreControl.GraphPane.CurveList.Count == 0)
			{
				noOfScaleCircles = 0;
				return;
			}
			double xMin, yMin, xMax, yMax;
			double min = 0;
			double max = 0;
			foreach (var curve in CoreControl.GraphPane.CurveList)
			{
				curve.GetRange( out xMin, out xMax, out yMin, out yMax, true, false, CoreControl.GraphPane );
				min = Math.Min( min, xMin );
				min = Math.Min( min, yMin );
				max = Math.Max( max, xMax );
				max = Math.Max( max, yMax );
			}

			min = Math.Floor(min);
			max = Math.Ceiling(max);

			// plotMax takes the larger magnitude, so -1.3..0.8 gives plotMax 2. plotMin is the
			// negative of plotMax, which is -2 here.
			plotMax = Math.Max(Math.Abs( min ), Math.Abs( max ));
			plotMin = -plotMax;

			noOfScaleCircles = (int)plotMax * 2;
			if (noOfScaleCircles > 10)
			{
				noOfScaleCircles = 10;
			}

			CoreControl.GraphPane.XAxis.Scale.Min = plotMin;
			CoreControl.GraphPane.XAxis.Scale.Max = plotMax;
			CoreControl.GraphPane.YAxis.Scale.Max = plotMax;
			CoreControl.GraphPane.YAxis.Scale.Min = plotMin;

			Zoom.minX = plotMin;
			Zoom.maxX = plotMax;
			Zoom.minY = plotMin;
			Zoom.maxY = plotMax;
		}

		protected override void UpdateGraph( GraphInfo gi, DataProfile logger, DataProfile refLogger, int loggerIndex )
		{
			// The base method cleared Zoom while rebuilding the curves, so the view is refitted to
			// the new points.
			base.UpdateGraph( gi, logger, refLogger, loggerIndex );
			CorrectAspectRatio();
		}

		public override int AddGraph( DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList )
		{
			if ( base.AddGraph( logger, refLogger, graphName, category, colorIndex, xColumnIndex, yColumnIndex, lapList ) == -1 )
			{
				return -1;
			}
			EllipseObj shape = new EllipseObj(0, 0, 30, 30, Color.DarkSlateGray, lineColors[CalculateColorIndex( colorIndex, lapList[0] )]);
			// Refresh removes the rings and appends them again after the data curves, which the
			// index below relies on.
			Refresh();
			// Subtracting the rings that follow the data curves leaves the index of the last data
			// curve: three data curves and six rings give 9 - 1 - 6 = 2.
			return Pane.CurveList.Count - 1 - scaleCircle.Length;
		}

		void ResizeEventHandler( object sender, EventArgs e )
		{
			// Markers are resized for the new pixel scale, and then Refresh refits the view to the
			// new rectangle.
			ResizeMarker();
			Refresh();
		}

		public override void Refresh()
		{
			ConfigureAxes();
			CorrectAspectRatio();
			CoreControl.AxisChange();
			base.Refresh();
		}

		class PlotChartMarker
		{
			public EllipseObj marker;
			public double x;
			public double y;
			public double markerWidth = 30;
			public double markerHeight = 30;

			public PlotChartMarker( EllipseObj marker )
			{
				this.marker = marker;
				x = 0;
				y = 0;
			}
		}
	}
}
