/*
 * Builds a dialog in which the user picks, for each gauge input, a data file, a column from that
 * file and a "fastest lap, same position" flag. The user edits copies of the mappings passed in.
 * The constructor adds one group box per mapping with a data file combo box, a column combo box
 * and a checkbox. Each control's Tag holds its mapping index, so the shared handlers can find the
 * matching entry in newMappings. The caller reads Cancelled and NewMappings once the dialog has
 * closed. Window placement is restored the first time the window is activated and saved whenever
 * it closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace WelriRa
{
	/// <summary>
	/// Interaction logic for GaugeInputDialog.xaml
	/// </summary>
	public partial class GaugeInputDialog : System.Windows.Window, INotifyPropertyChanged
	{
		private bool activatedAtLeastOnce = false;
		/// <summary>
		/// Starts true so that any close other than through OnOK, including the Cancel button and
		/// the window's own close button, reports the dialog as cancelled.
		/// </summary>
		private bool wasCancelled = true;
		private Project project;
		private Gauge gauge;
		/// <summary>
		/// Kept exactly as passed in; the handlers only ever edit the separate instances in
		/// newMappings.
		/// </summary>
		private List<InputMapping> oldMappings;
		private List<InputMapping> newMappings;

		/// <summary>
		/// These three arrays are indexed in the same order as newMappings, and that index is also
		/// stored in each control's Tag.
		/// </summary>
		private ComboBox[] dataFileComboBoxes;
		private ComboBox[] dataValueComboBoxes;
		private CheckBox[] fastestLapSamePosCheckBoxes;

		public GaugeInputDialog(
			Project project,
			Gauge gauge,
			List<InputMapping> oldMappings)
		{
			this.InitializeComponent();

			this.project = project;
			this.gauge = gauge;
			this.oldMappings = oldMappings;
			// Each mapping is cloned so that edits leave the caller's objects untouched until it
			// decides to take NewMappings.
			this.newMappings = new List<InputMapping>();

			// Copy the old mappings into the new mappings
			foreach (InputMapping mapping in this.oldMappings)
				this.newMappings.Add(new InputMapping(mapping.GaugeInput, mapping.DataFileIndex, mapping.DataColumn, mapping.FromFastestLapSamePos));

			// Makes the dialog the binding source, so the "DataFiles" binding on each data file
			// combo box resolves to the DataFiles property below.
			this.DataContext = this;

			dataFileComboBoxes = new ComboBox[oldMappings.Count];
			dataValueComboBoxes = new ComboBox[oldMappings.Count];
			fastestLapSamePosCheckBoxes = new CheckBox[oldMappings.Count];

			int count = 0;
			foreach (InputMapping mapping in this.newMappings)
			{
				GroupBox box = new GroupBox();
				this.parentPanel.Children.Add(box);
				box.Margin = new Thickness(0);
				box.Padding = new Thickness(0);
				box.HorizontalAlignment = HorizontalAlignment.Stretch;
				box.VerticalAlignment = VerticalAlignment.Top;
				// Reads gauge.Inputs by the mapping index, so the gauge must have at least as many
				// inputs as there are mappings, in the same order.
				box.Header = "Gauge Input \"" + this.gauge.Inputs[count].Tag + "\"";

				Grid grid = new Grid();
				box.Content = grid;
				grid.Margin = new Thickness(0);
				grid.HorizontalAlignment = HorizontalAlignment.Stretch;
				grid.VerticalAlignment = VerticalAlignment.Top;

				ColumnDefinition col = new ColumnDefinition();
				col.Width = GridLength.Auto;
				grid.ColumnDefinitions.Add(col);
				col = new ColumnDefinition();
				col.Width = new GridLength(1, GridUnitType.Star);
				grid.ColumnDefinitions.Add(col);

				RowDefinition row = new RowDefinition();
				row.Height = GridLength.Auto;
				grid.RowDefinitions.Add(row);
				row = new RowDefinition();
				row.Height = GridLength.Auto;
				grid.RowDefinitions.Add(row);
				row = new RowDefinition();
				row.Height = GridLength.Auto;
				grid.RowDefinitions.Add(row);
				row = new RowDefinition();
				row.Height = GridLength.Auto;
				grid.RowDefinitions.Add(row);

				TextBlock label = new TextBlock();
				grid.Children.Add(label);
				Grid.SetRow(label, 0);
				Grid.SetColumn(label, 0);
				label.Style = ((Style)Application.Current.FindResource("TextBlockStyle"));
				label.Margin = new Thickness(0);
				label.Padding = new Thickness(0);
				label.VerticalAlignment = VerticalAlignment.Center;
				label.Text = "Data File: ";

				ComboBox comboBox = new ComboBox();
				grid.Children.Add(comboBox);
				this.dataFileComboBoxes[count] = comboBox;
				Grid.SetRow(comboBox, 0);
				Grid.SetColumn(comboBox, 1);
				comboBox.Style = ((Style)Application.Current.FindResource("ComboBoxStyle"));
				// The index stored here is how OnDataFileSelectionChanged finds both the mapping
				// and the matching column combo box.
				comboBox.Tag = count;
				comboBox.Margin = new Thickness(0);
				comboBox.Padding = new Thickness(0);
				comboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
				comboBox.VerticalAlignment = VerticalAlignment.Center;
				Binding comboBindingData = new Binding("DataFiles");
				comboBindingData.Mode = BindingMode.OneWay;
				comboBox.SetBinding(ComboBox.ItemsSourceProperty, comboBindingData);
				comboBox.ItemTemplate = (DataTemplate)this.FindResource("DataFileItemTemplate");
				// This is set before the handler is attached, so the existing index is shown
				// without rewriting the mapping or its column.
				comboBox.SelectedIndex = mapping.DataFileIndex;
				comboBox.SelectionChanged += OnDataFileSelectionChanged;

				label = new TextBlock();
				grid.Children.Add(label);
				Grid.SetRow(label, 1);
				Grid.SetColumn(label, 0);
				label.Style = ((Style)Application.Current.FindResource("TextBlockStyle"));
				label.Margin = new Thickness(0);
				label.Padding = new Thickness(0);
				label.VerticalAlignment = VerticalAlignment.Center;
				label.Text = "Data Value: ";

				comboBox = new ComboBox();
				grid.Children.Add(comboBox);
				this.dataValueComboBoxes[count] = comboBox;
				Grid.SetRow(comboBox, 1);
				Grid.SetColumn(comboBox, 2);
				comboBox.Style = ((Style)Application.Current.FindResource("ComboBoxStyle"));
				comboBox.Tag = count;
				comboBox.Margin = new Thickness(0);
				comboBox.Padding = new Thickness(0);
				comboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
				comboBox.VerticalAlignment = VerticalAlignment.Center;
				comboBindingData = new Binding("ColumnNames");
				comboBindingData.Mode = BindingMode.OneWay;

				// The column list comes from the selected profile's ColumnNames. Without a file
				// index, this combo box keeps the DataContext it inherits from the dialog.
				if (mapping.DataFileIndex >= 0)
				{
					// If a selected index was set, we'll populate the items from that list, otherwise they'll
					// populate later when the data file does get selected
					comboBox.DataContext = DataFiles[mapping.DataFileIndex];
				}
				comboBox.SetBinding(ComboBox.ItemsSourceProperty, comboBindingData);
				// Selects the saved column by exact name match against the bound items. For
				// example, "Speed" among ["Time","Speed"] gives index 1. A name that is not found
				// leaves nothing selected.
				if (mapping.DataColumn != null)
				{
					int index = 0;
					foreach (string columnName in comboBox.Items)
					{
						if (columnName.Equals(mapping.DataColumn))
						{
							comboBox.SelectedIndex = index;
							break;
						}
						++index;
					}
				}
				comboBox.SelectionChanged += OnDataFileColumnSelectionChanged;

				CheckBox fastestLapSamePosCheckBox = new CheckBox();
				grid.Children.Add(fastestLapSamePosCheckBox);
				this.fastestLapSamePosCheckBoxes[count] = fastestLapSamePosCheckBox;
				Grid.SetRow(fastestLapSamePosCheckBox, 2);
				Grid.SetColumn(fastestLapSamePosCheckBox, 0);
				Grid.SetColumnSpan(fastestLapSamePosCheckBox, 2);
				fastestLapSamePosCheckBox.Style = ((Style)Application.Current.FindResource("CheckBoxStyle"));
				fastestLapSamePosCheckBox.Tag = count;
				fastestLapSamePosCheckBox.IsChecked = mapping.FromFastestLapSamePos;
				// Both Checked and Unchecked go to the same handler, which reads the box's current
				// state rather than relying on which event fired.
				fastestLapSamePosCheckBox.Checked += OnFastestLapSamePosChecked;
				fastestLapSamePosCheckBox.Unchecked += OnFastestLapSamePosChecked;
				fastestLapSamePosCheckBox.Content = "Take from Fastest Lap, Same Position";

				++count;
			}

			// Make sure the data file combo boxes default to at least the first data file in the list
			foreach (ComboBox comboBox in this.dataFileComboBoxes)
			{
				// The SelectionChanged handlers are already attached at this point, so setting
				// index 0 runs OnDataFileSelectionChanged. That handler writes 0 into the mapping
				// and picks a column for it.
				if (comboBox.SelectedIndex == -1)
					comboBox.SelectedIndex = 0;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(String name)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(name));
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// Activated fires every time the window regains focus, so the flag makes sure the
			// saved placement is applied only once.
			if (this.activatedAtLeastOnce == false)
			{
				this.activatedAtLeastOnce = true;
				Settings.ApplicationSettings.Singleton.GaugeInputWindowSettings.RestoreWindowSettings(this);
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			// Placement is stored on every close, whether the user chose OK or cancelled.
			Settings.ApplicationSettings.Singleton.GaugeInputWindowSettings.StoreWindowSettings(this);
		}

		private void OnFastestLapSamePosChecked(object sender, RoutedEventArgs e)
		{
			CheckBox checkbox = (CheckBox)sender;
			int index = (int)checkbox.Tag;
			InputMapping mapping = this.newMappings[index];
			// IsChecked is a nullable bool, and comparing it with true turns an indeterminate
			// (null) state into false.
			mapping.FromFastestLapSamePos = checkbox.IsChecked == true;
		}

		private void OnDataFileSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			int index = (int)comboBox.Tag;
			InputMapping mapping = this.newMappings[index];
			mapping.DataFileIndex = comboBox.SelectedIndex;

			ComboBox dataComboBox = this.dataValueComboBoxes[index];
			// A SelectedIndex of -1 means no file is selected. The column combo box then gets a
			// null DataContext and its selection is cleared.
			DataProfile dataProfile = (comboBox.SelectedIndex >= 0 ? this.DataFiles[comboBox.SelectedIndex] : null);
			dataComboBox.DataContext = dataProfile;
			// On datafile changed, we need to set the DataValue index to the mapped data value associated with that gauge input
			if (dataProfile != null)
			{
				DataProfileManager.DataType gaugeInputDataType = this.gauge.Inputs[index].Type;
				// Replaces any previously chosen column with the column the profile maps to this
				// input's data type. The resulting selection change runs
				// OnDataFileColumnSelectionChanged, which updates DataColumn.
				dataComboBox.SelectedIndex = dataProfile.GetMappedColumnIndex(gaugeInputDataType, true);
			}
			else
			{
				dataComboBox.SelectedIndex = -1;
			}
		}

		private void OnDataFileColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			int index = (int)comboBox.Tag;
			// With no selection, DataColumn is stored as null; otherwise it holds the selected
			// column name string.
			this.newMappings[index].DataColumn = (comboBox.SelectedIndex == -1 ? null : (string)comboBox.SelectedItem);
		}

		private void OnOK(object target, RoutedEventArgs e)
		{
			// The flag is cleared before Close so that it is already false by the time the caller
			// reads Cancelled.
			this.wasCancelled = false;
			this.Close();
		}

		private void OnCancel(object target, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Returns the project's own list, so the data file combo boxes show any changes made to
		/// that list.
		/// </summary>
		public ObservableCollection<DataProfile> DataFiles { get { return this.project.DataLoggerList; } }
		public bool Cancelled { get { return this.wasCancelled; } }
		public List<InputMapping> OldMappings { get { return this.oldMappings; } }
		public List<InputMapping> NewMappings { get { return this.newMappings; } }
	}
}
