/*
 * Runs a dialog that lets the user pick a data category and a data type, name a gauge input and
 * tick a fastest-lap-same-position box; the caller reads InputName, InputType,
 * FromFastestLapSamePos and Cancelled once it closes. The window is its own DataContext, so the
 * category and type lists bind to Categories and TypeNames, and the name box is refreshed by
 * resetting its DataContext. One constructor adds a new input and the other edits an existing one.
 * On first activation the edit case selects the stored category and type, and the add case seeds
 * the name from the first type. OK checks the name with the gauge only when it changed, then
 * copies the chosen type and clears the cancelled flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using WelriRa.Help;
using WelriRa.Settings;

namespace WelriRa
{
	/// <summary>
	/// Interaction logic for InputNameDialog.xaml
	/// </summary>
	public partial class InputNameDialog : Window
	{
        /// <summary>
        /// Guards the one-time setup in OnActivated; OnDataTypeSelectionChanged ignores every
        /// selection change until this is set, so selections made during setup cannot overwrite the
        /// name.
        /// </summary>
        private bool activatedAtLeastOnce = false;
        private Gauge gauge;
        private string inputName = "";
        private string oldInputName;
        private DataProfileManager.DataType inputType;
        /// <summary>
        /// Type whose name was last filled in automatically; while the name still equals its Name,
        /// picking another type replaces the name.
        /// </summary>
        private DataProfileManager.DataType lastInputType;
        private bool fromFastestLapSamePos = false;
        /// <summary>
        /// Starts true, so closing by any route other than OK, such as Cancel or the title bar,
        /// reports cancellation.
        /// </summary>
        private bool wasCancelled = true;

        public InputNameDialog(Gauge gauge)
		{
			this.InitializeComponent();
			
			this.gauge = gauge;
            this.DataContext = this;
            // A new input defaults to the first category and its first type.
            this.dataCategoriesComboBox.SelectedIndex = 0;
            this.dataTypesComboBox.SelectedIndex = 0;
            dataCategoriesComboBox.Focus();
            this.dataCategoriesComboBox.Items.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
            this.dataTypesComboBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
		}

        /// <summary>
        /// Edit constructor; oldInputName lets OnOK skip name validation when the name is unchanged
        /// apart from case.
        /// </summary>
        public InputNameDialog(Gauge gauge, string inputName, DataProfileManager.DataType inputType,
            bool fromFastestLapSamePos)
        {
            this.InitializeComponent();

            this.gauge = gauge;
            this.oldInputName = inputName;
            this.inputName = inputName;
            this.inputType = inputType;
            // Only the check box is set here; the fromFastestLapSamePos field stays false until
            // OnOK reads the box.
            this.fastestLapSamePosCheckBox.IsChecked = fromFastestLapSamePos;
            this.DataContext = this;
            this.okButton.Content = "OK";
            WelriRaHelpProvider.SetHelpKeyword(this, "Editing_Gauge_Inputs_in_Gauge_Designer.html");
           
            this.inputNameTextBox.Focus();
            this.dataCategoriesComboBox.Items.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
            this.dataTypesComboBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!this.activatedAtLeastOnce)
            {
                ApplicationSettings.Singleton.InputNameWindowSettings.RestoreWindowSettings(this);

                // In the edit case lastInputType is still null and inputType is set. The matching
                // category is selected first, which rebinds the type list through
                // OnCategorySelectionChanged, and the type is then found by name. Those selection
                // events are ignored because activatedAtLeastOnce is still false.
                if (this.lastInputType == null && this.inputType != null)
                {
                    this.lastInputType = this.inputType;

                    foreach (var kvp in this.dataCategoriesComboBox.Items)
                    {
                        var kvp2 = (KeyValuePair<string, DataProfileManager.DataCategory>)kvp;

                        if (kvp2.Key.Equals(this.inputType.Category))
                        {
                            this.dataCategoriesComboBox.SelectedItem = kvp2;

                            foreach (var type in this.dataTypesComboBox.Items)
                            {
                                var type2 = (DataProfileManager.DataType)type;

                                if (type2.Name.Equals(this.inputType.Name))
                                {
                                    this.dataTypesComboBox.SelectedItem = type2;
                                    break;
                                }
                            }

                            break;
                        }
                    }
                }
                else
                {
                    // In the add case the name is seeded from the type selected in the
                    // constructor. lastInputType stays null, so the next type the user picks
                    // always replaces the name.
                    var type = (DataProfileManager.DataType)this.dataTypesComboBox.SelectedItem;
                    this.inputName = type.Name;
                    // Setting DataContext to null and back forces the binding to read InputName
                    // again, because these properties raise no change notification.
                    this.inputNameTextBox.DataContext = null;
                    this.inputNameTextBox.DataContext = this;
                }

                this.activatedAtLeastOnce = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Window settings are stored on every close, including cancel.
            ApplicationSettings.Singleton.InputNameWindowSettings.StoreWindowSettings(this);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
		public IDictionary<string, DataProfileManager.DataCategory> Categories
		{
			get
			{
                return DataProfileManager.Singleton.DataTypes;
            }
		}

        [System.Reflection.Obfuscation(Exclude = true)]
        public IList<DataProfileManager.DataType> TypeNames
        {
            get
            {
                // With no category selected, TypeNames returns null and the type list is left
                // empty.
                if (this.dataCategoriesComboBox.SelectedIndex == -1)
                {
                    return null;
                }

                KeyValuePair<string, DataProfileManager.DataCategory> selectedCategory =
                    (KeyValuePair<string, DataProfileManager.DataCategory>)this.dataCategoriesComboBox.SelectedItem;

                return selectedCategory.Value.DataTypes;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public DataProfileManager.DataType InputType
        {
            get
            {
                return this.inputType;
            }
            set
            {
                this.inputType = value;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string InputName
        {
            get
            {
                return this.inputName;
            }
            set
            {
                this.inputName = value;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public bool FromFastestLapSamePos
        {
            get
            {
                return this.fromFastestLapSamePos;
            }
        }

        public bool Cancelled
        {
            get
            {
                return this.wasCancelled;
            }
        }

		private void OnCategorySelectionChanged(object sender, SelectionChangedEventArgs a)
		{
            // Selection events that fire during InitializeComponent arrive before DataContext is
            // assigned, so they are ignored.
            if (this.DataContext == null)
            {
                return;
            }

            if (dataCategoriesComboBox.SelectedIndex != -1)
            {
                // Rebinding makes TypeNames run again for the new category, and the first type in
                // that category is then selected.
                this.dataTypesComboBox.DataContext = null;
                this.dataTypesComboBox.DataContext = this;
                this.dataTypesComboBox.SelectedIndex = 0;
            }
            else
            {
                // If the category selection is cleared, the first category is selected again, so
                // one is normally always selected.
                this.dataCategoriesComboBox.SelectedIndex = 0;
            }
		}

        private void OnDataTypeSelectionChanged(object sender, SelectionChangedEventArgs a)
        {
            if (this.DataContext == null || !this.activatedAtLeastOnce)
            {
                return;
            }

            if (this.dataTypesComboBox.SelectedIndex == -1)
            {
                return;
            }

            this.inputType = (DataProfileManager.DataType)this.dataTypesComboBox.SelectedItem;

            // The name is replaced only when no type was seen before, when the name is blank, or
            // when it still equals the previous type's name. For example, the name "Speed" after
            // picking Speed becomes "RPM" when RPM is picked, but a name the user typed is kept.
            if ((this.lastInputType == null) || string.IsNullOrEmpty(this.inputName.Trim()) || this.inputName.Equals(this.lastInputType.Name))
            {
                this.inputName = this.inputType.Name;
                this.inputNameTextBox.DataContext = null;
                this.inputNameTextBox.DataContext = this;
            }

            this.lastInputType = this.inputType;
        }

        private void OnOK(object target, RoutedEventArgs e)
		{
            // Trimming first means a name of only spaces is checked as empty, and the stored name
            // has no leading or trailing spaces.
            inputName = inputName.Trim();

            if (dataTypesComboBox.SelectedIndex < 0)
            {
                MessageBox.Show("You must select a data type.", "Missing Data Type");
                return;
            }

            // Validation runs for a new input, or when the edited name differs from the original
            // by more than case.
            if ((this.oldInputName == null) || (!this.oldInputName.Equals(this.inputName, StringComparison.CurrentCultureIgnoreCase)))
            {
                string message = null;

                if (!this.gauge.IsInputNameValid(this.inputName, out message))
                {
                    MessageBox.Show(message, "Input Name Error");
                    return;
                }
            }

            DataProfileManager.DataType type = (DataProfileManager.DataType)this.dataTypesComboBox.SelectedItem;
            // A new DataType is built from the selected entry, so the caller does not receive the
            // instance held in the shared type list.
            this.inputType = new DataProfileManager.DataType(type.Category, type.Name, type.IsReadOnly);
            // IsChecked is nullable, and null counts as false.
            this.fromFastestLapSamePos = this.fastestLapSamePosCheckBox.IsChecked == true;
            this.wasCancelled = false;
			this.Close();
		}

		private void OnCancel(object target, RoutedEventArgs e)
		{
			// wasCancelled stays true, so the caller sees a cancellation.
			this.Close();
		}
	}
}
