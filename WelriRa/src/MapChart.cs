/*
 * Draws each logger's laps as a track of its GPS X and Y columns, shifted so that the logger's
 * LapStart is at the origin, where the axes cross. The pane is kept at equal units per pixel:
 * adding a graph, Refresh, UpdateGraph and a resize of the control all pass through
 * CorrectAspectRatio, which refits the view after the base class has cleared Zoom. The moving
 * marker is placed with the same LapStart shift, so it lands on the drawn track. Graphs are always
 * added without a reference logger, so map points come from the logger's own rows and are never
 * aligned to another logger.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Management;

using ZedGraph;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;

namespace WelriRa
{
	public class MapChart : Chart
	{
		/// <summary>
		/// Used both as the pane title and as the graph name, so FindGraph and RemoveGraph are
		/// called with it.
		/// </summary>
		public const string MAP_NAME = "Map";
		private const string INPUT_NAME_ATTRIBUTE = "Input";
		/// <summary>
		/// Written as the ChartType attribute of the saved Chart node.
		/// </summary>
		private const string CHART_TYPE = "Map";

		private GraphPane Pane { get; set; }

		public MapChart( ChartType chartType )
			: base( new LanvaVanWinformsHost(), new ZedGraphControl(), chartType )
		{
			this.Pane = this.CoreControl.GraphPane;
			this.LineType = CHART_TYPE;
			Pane = CoreControl.GraphPane;
			// ConfigureAxes runs on every AxisChange of the pane, so the axis formatting below is
			// applied again each time the scales are recomputed.
			CoreControl.GraphPane.AxisChangeEvent += AxisChangeEventHandler;
			// Each resize must refit the aspect ratio and the marker size, because both depend on
			// the chart rectangle in pixels.
			CoreControl.Resize += ResizeEventHandler;

			CoreControl.GraphPane.Title.Text = MAP_NAME;
			CoreControl.GraphPane.Title.FontSpec.Size = 8.0f;

			CoreControl.GraphPane.IsFontsScaled = false;
			ConfigureAxes();
			CoreControl.GraphPane.Legend.IsVisible = true;
			CoreControl.GraphPane.Legend.IsShowLegendSymbols = false;

			CoreControl.GraphPane.Border.IsVisible = false;
			CoreControl.GraphPane.Title.IsVisible = false;
			CoreControl.GraphPane.Fill.IsVisible = false;
			CoreControl.GraphPane.Chart.Fill = new Fill( Color.White, Color.LightYellow, 45.0f );

			CoreControl.GraphPane.BaseDimension = 6f;
			CoreControl.IsAutoScrollRange = true;
			CoreControl.IsShowHScrollBar = false;
			CoreControl.IsShowPointValues = false;
			CoreControl.IsShowCursorValues = false;
			CoreControl.IsEnableZoom = true;
		}

		public override void ParseGraph( Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList )
		{
			// A template graph has no logger and nothing to draw, and a logger without both GPS
			// columns cannot make a track.
			if (logger == null || logger.GpsXColumnIndex == -1 || logger.GpsYColumnIndex == -1)
			{
				return;
			}

			// The colour index is the logger's position in the project list, so each logger keeps
			// its own place in the colour cycle.
			AddGraph(logger, refLogger, MAP_NAME, null, project.DataLoggerList.IndexOf(logger), logger.GetMappedColumnIndex(DataProfileManager.Singleton.GpsXDataType, true), logger.GetMappedColumnIndex(DataProfileManager.Singleton.GpsYDataType, true), lapList);
		}

		public override int RemoveLapFromGraph( string graphName, DataProfile refLogger, string inputName, int lap )
		{
			// The pane is redrawn and rescaled only when a curve was actually removed.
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

		public override int AddGraph( DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList )
		{
			if ( logger.GpsXColumnIndex == -1 || logger.GpsYColumnIndex == -1 )
			{
				return -1;
			}
			// A null reference logger keeps the points in the logger's own coordinates, and the
			// map's own pane is passed instead of the control's default pane.
			if ( base.AddGraph( logger, null, Pane, graphName, category, colorIndex, xColumnIndex, yColumnIndex, lapList ) == -1 )
			{
				return -1;
			}
			// The base AddGraph cleared Zoom, so this call fits the view to all tracks now on the
			// pane.
			CorrectAspectRatio();
			Refresh();

			// This is the index of the last curve on the pane, not of the graph: two loggers with
			// one lap each give 1.
			return Pane.CurveList.Count - 1;
		}

		public override void Refresh()
		{
			// The order matters: the formatting is set first, then the aspect fit sets the scale
			// limits, then AxisChange recomputes the axes from those limits before the redraw.
			ConfigureAxes();
			CorrectAspectRatio();
			CoreControl.AxisChange();
			base.Refresh();
		}

		public override GraphInfo RemoveGraph( string graphName, string inputName )
		{
			// When there is no such graph, null is returned and the pane is left untouched.
			if ( GetGraphIndex( graphName, inputName ) == -1 )
			{
				return null;
			}

			Refresh();

			return base.RemoveGraph( graphName, inputName );
		}

		protected override void UpdateGraph( GraphInfo gi, DataProfile logger, DataProfile refLogger, int loggerIndex )
		{
			// The base method cleared Zoom while rebuilding the curves, so the view is refitted to
			// the new points.
			base.UpdateGraph( gi, logger, refLogger, loggerIndex );
			CorrectAspectRatio();
		}

		protected override FilteredPointList BuildFilteredPointList( DataProfile logger, int xColumnIndex, int yColumnIndex, List<int> lapList )
		{
			// The arrays are sized in advance from the row counts of the laps: laps of 100 and 120
			// rows give 220 points, and the second lap is written starting at position 100.
			int count = 0;
			foreach ( int lap in lapList )
			{
				count += logger.GetLapRowCount(lap);
			}
			double[] x = new double[ count ];
			double[] y = new double[ count ];
			int pos = 0;
			foreach ( int lap in lapList )
			{
				int lapOffset = logger.GetLapOffset( lap );
				int end = lapOffset + logger.GetLapRowCount(lap);
				int i = lapOffset;
				while ( i < end )
				{
					// Every point is taken relative to the logger's LapStart, so each lap of that
					// logger starts near the origin.
					double lapStartX = logger.LapStart.X;
					double lapStartY = logger.LapStart.Y;
					x[ pos ] = logger.GetDataValueAtRowIndex( i, xColumnIndex ) - lapStartX;
					y[ pos ] = logger.GetDataValueAtRowIndex( i, yColumnIndex ) - lapStartY;
					++i;
					++pos;
				}
			}
			return new FilteredPointList( x, y );
		}

		public override void ConfigureAxes()
		{
			CoreControl.GraphPane.XAxis.Scale.FormatAuto = true;
			CoreControl.GraphPane.XAxis.Title.IsVisible = false;
			CoreControl.GraphPane.XAxis.Scale.IsVisible = true;
			CoreControl.GraphPane.XAxis.Scale.IsLabelsInside = true;
			CoreControl.GraphPane.XAxis.Scale.IsSkipFirstLabel = true;
			CoreControl.GraphPane.XAxis.Scale.IsSkipLastLabel = true;
			CoreControl.GraphPane.XAxis.Scale.IsLabelsInside = true;

			// With the axes crossing at 0, they pass through the lap start, not along the pane
			// edges.
			CoreControl.GraphPane.XAxis.Cross = 0.0;
			CoreControl.GraphPane.XAxis.MajorTic.IsOutside = false;
			CoreControl.GraphPane.XAxis.MajorTic.IsOpposite = false;
			CoreControl.GraphPane.XAxis.MajorTic.IsCrossInside = true;
			CoreControl.GraphPane.XAxis.MajorTic.IsCrossOutside = false;
			CoreControl.GraphPane.XAxis.MinorTic.IsAllTics = false;
			CoreControl.GraphPane.XAxis.MinorTic.IsOutside = false;
			CoreControl.GraphPane.XAxis.MinorTic.IsOpposite = false;
			CoreControl.GraphPane.XAxis.MajorGrid.IsVisible = false;
			CoreControl.GraphPane.XAxis.MinorGrid.IsVisible = false;
			// A grace of zero keeps the scale from reaching past the largest value, so the aspect
			// fit is not widened.
			CoreControl.GraphPane.XAxis.Scale.MaxGrace = 0;

			CoreControl.GraphPane.YAxis.Scale.FormatAuto = true;
			CoreControl.GraphPane.YAxis.Title.IsVisible = false;
			CoreControl.GraphPane.YAxis.Scale.IsVisible = true;
			CoreControl.GraphPane.YAxis.Scale.IsLabelsInside = true;
			CoreControl.GraphPane.YAxis.Scale.IsSkipFirstLabel = true;
			CoreControl.GraphPane.YAxis.Scale.IsSkipLastLabel = true;
			CoreControl.GraphPane.YAxis.Scale.IsLabelsInside = true;

			CoreControl.GraphPane.YAxis.Cross = 0.0;
			CoreControl.GraphPane.YAxis.MajorTic.IsOutside = false;
			CoreControl.GraphPane.YAxis.MajorTic.IsOpposite = false;
			CoreControl.GraphPane.YAxis.MajorTic.IsCrossInside = true;
			CoreControl.GraphPane.YAxis.MajorTic.IsCrossOutside = false;
			CoreControl.GraphPane.YAxis.MinorTic.IsAllTics = false;
			CoreControl.GraphPane.YAxis.MinorTic.IsOpposite = false;
			CoreControl.GraphPane.YAxis.MinorTic.IsOutside = false;
			CoreControl.GraphPane.YAxis.MajorGrid.IsVisible = false;
			CoreControl.GraphPane.YAxis.MinorGrid.IsVisible = false;
			CoreControl.GraphPane.YAxis.Scale.MaxGrace = 0;
		}

		public override void AddGraphAttributes( XmlDocument xmldoc, XmlElement node, GraphInfo gi )
		{
			// Only the base Input attribute is written, so a map graph is identified by its input
			// file alone.
			base.AddGraphAttributes( xmldoc, node, gi );
		}

		public override void AddChartAttributes( XmlDocument xmldoc, XmlElement node )
		{
			XMLTools.AddAttribute( xmldoc, node, Chart.CHART_TYPE_ATTRIBUTE, CHART_TYPE );
		}

		public override int InsertLapIntoGraph( DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList )
		{
			// Without both GPS columns the call is refused, as AddGraph refuses it.
			if(logger.GpsXColumnIndex == -1 || logger.GpsYColumnIndex == -1)
			{
				return -1;
			}

			// The pane argument is ignored, and laps always go into the control's own pane.
			int index = base.InsertLapIntoGraph( logger, refLogger, CoreControl.GraphPane, graphName, colorIndex, xColumnIndex, yColumnIndex, lapList );
			base.UpdateAxis();
			Refresh();
			return index;
		}

		public void AxisChangeEventHandler( GraphPane pane )
		{
			ConfigureAxes();
		}

		void ResizeEventHandler( object sender, EventArgs e )
		{
			ZedGraphControl zgc = sender as ZedGraphControl;
			// The unit-per-pixel fit is redone for the new chart rectangle, and then the markers
			// are resized to match the new scale.
			CorrectAspectRatio();
			CoreControl.AxisChange();
			ResizeMarker();
			base.Refresh();
		}

		protected override double GetMarkerX( ChartType chartType, GraphInfo gi, int refRow, int closestRow )
		{
			DataProfile p = gi.logger;
			// The GPS column is read here, not gi.xColumn, and LapStart is subtracted exactly as
			// in BuildFilteredPointList, so the marker sits on the drawn curve.
			return p.GetDataValueAtRowIndex( closestRow, p.GpsXColumnIndex ) - p.LapStart.X;
		}

		protected override double GetMarkerY( ChartType chartType, GraphInfo gi, int refRow, int closestRow, double x, int lap )
		{
			DataProfile p = gi.logger;
			return p.GetDataValueAtRowIndex( closestRow, p.GpsYColumnIndex ) - p.LapStart.Y;
		}
	}
}
