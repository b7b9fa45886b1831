/*
 * Callbacks that main window actions use to reach the project and its gauges, to apply changes
 * such as video trimming and gauge hookup, and to report changes to project attributes, input
 * files, gauges, mappings, charts, analysis selection, data settings, splits, sync and logo
 * settings.
 */
using System;
using System.Collections.Generic;

using ZedGraph;
using System.Windows.Controls;

namespace WelriRa.Actions.MainWindowActions
{
    public interface IActionHandler
    {
        Gauge GetGauge(int index);
        Project GetProject();
        void SetVideoTrim(bool startTrim, double trimValue);
        void AutoHookUpGauge(Gauge gauge);
        void ReleaseProjectGauges();
        void OnProjectAttributesChanged();
        void OnProjectDataInputFilesChanged();
        void OnProjectVideoInputFileChanged();
        void OnGaugesChanged(IList<Gauge> gauges);
        void OnGaugeListChanged(IList<int> gaugeIndices);
        void OnGaugeInputMappingsChanged();
        void OnTitleChanged();
        void OnOverscanSettingsChanged();
        void OnChartZoom(ZedGraphControl z1, List<ZoomState> zoomStateList);
        void OnChartUnzoom(ZedGraphControl z1, List<ZoomState> zoomStateList);
        void OnFixedAspectChartZoom(ZedGraphControl z1, Chart chart, Chart.ZoomInfo zoom);
        /// <summary>
        /// The parameters identify the chart, the data profile and a reference profile, the graph's
        /// name, category and colour index, the x and y columns, and the laps to plot.
        /// </summary>
        void OnAddChartGraph(Chart chart, DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumn, int yColumn, List<int> lapList);
        void OnRemoveChartGraph(Chart chart, string graphName, string loggerFileName);
        void ChartOnAddLap(Chart.ChartType chartType, WelriRaWindow.AnalysisTabInfo ati, int lap);
        void ChartOnRemoveLap(Chart.ChartType chartType, WelriRaWindow.AnalysisTabInfo ati, int lap);
        void OnAnalysisSelectionChange(ComboBox combo, int index);
        ZedGraphControl GetChartControl();
        void OnLapToDrawChanged(int loggerIndex);
        /// <summary>
        /// Passes the indices of the affected loggers together with the selected logger and the
        /// current time value.
        /// </summary>
        void OnDataSettingsChanged(IList<int> loggerIndicies, int selectedLoggerIndex, Double currentTimeValue);
        void OnSplitsChanged(int loggerIndex);
        /// <summary>
        /// The data file's Synced and SyncOffset have changed.
        /// </summary>
        void OnDataSyncChanged(int loggerIndex);
        void OnLogoSettingsChanged();
    }
}
