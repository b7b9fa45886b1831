/*
 * Builds a read-only table of logged values. The constructor adds one grid column per data column,
 * each bound by index into a row array. It then moves the profile to each logged row in turn and
 * copies every column's current value into a snapshot list. Window placement is restored on first
 * activation and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using WelriRa.Settings;

namespace WelriRa
{
    public partial class DataViewer : Window
    {
        private readonly List<double[]> rows=new List<double[]>();
        private bool activatedAtLeastOnce;
        private readonly DataProfile profileLogger;

        internal DataViewer(DataProfile profileLogger) {
            this.InitializeComponent();
            this.profileLogger = profileLogger;
            profileLogger.InitializeLapOffsets();
            var columnCount = profileLogger.DataColumns.Count;
            for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                var dataColumn = profileLogger.DataColumns[columnIndex];
                gridView.Columns.Add(new System.Windows.Controls.GridViewColumn
                {
                    Header=dataColumn.Name,
                    DisplayMemberBinding=new System.Windows.Data.Binding("["+columnIndex+"]")
                });
            }
            rows.Clear();
            for (int rowIndex = 0; rowIndex < profileLogger.RowCount; rowIndex++)
            {
                var dataRow = new double[columnCount];
                // Must precede the inner loop, because GetCurrentValue reads from whichever row
                // the profile is currently set to.
                profileLogger.SetDataViewerRow(rowIndex);
                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    var dataColumn = profileLogger.DataColumns[columnIndex];
                    dataRow[columnIndex] = dataColumn.GetCurrentValue(profileLogger);
                }
                rows.Add(dataRow);
            }
            DataContext = this;
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            // Activation repeats on every focus change; the flag limits restoring to the first, so
            // later activations keep the user's resizing.
            if (activatedAtLeastOnce)
                return;
            activatedAtLeastOnce = true;
            ApplicationSettings.Singleton.DataViewerWindowSettings.RestoreWindowSettings(this);
            DataContext = this;
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            ApplicationSettings.Singleton.DataViewerWindowSettings.StoreWindowSettings(this);
        }

        [Obfuscation(Exclude = true)]
        public IList<double[]> Rows => rows;

        public void OnOK(object sender,RoutedEventArgs a) {
            Close();
        }
    }
}
