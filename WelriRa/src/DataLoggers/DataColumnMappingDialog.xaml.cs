/*
 * A WPF dialog that lets the user define or edit one column mapping for a data profile, pairing a
 * text matcher for input column names with a target data category and type. The constructor makes
 * the dialog its own DataContext, so the combo boxes bind to InputDataColumns, DataTypeCategories
 * and DataTypes. Picking a category rebinds the types box so its list follows the selected
 * category. When an existing mapping is passed in, the first activation preselects its category,
 * type and matcher settings. After the dialog closes, the caller reads Cancelled and
 * NewColumnMapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;
using WelriRa.Settings;

namespace WelriRa.DataLoggers {

  public partial class DataColumnMappingDialog {

    /// <summary>
    /// OnActivated runs every time the window gains focus, so this flag limits setup to the first
    /// activation.
    /// </summary>
    bool activatedAtLeastOnce;

    DataProfile profile;

    DataProfile.ColumnMapping oldColumnMapping, newColumnMapping;

    public DataColumnMappingDialog(DataProfile profile) : this(profile, null) { }

    /// <summary>
    /// Starts true so that closing any way other than through a successful OK reports the dialog as
    /// cancelled.
    /// </summary>
    bool wasCancelled = true;

    List<string> inputDataColumns = new List<string>();

    public DataColumnMappingDialog(DataProfile profile, DataProfile.ColumnMapping oldColumnMapping) {
      InitializeComponent();

      this.profile = profile;
      this.oldColumnMapping = oldColumnMapping;

      if (this.oldColumnMapping != null) {
        okButton.Content = "OK";
      }

      // Only the first Count minus LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length columns are
      // offered; with 12 columns and 3 names, columns 0 to 8 are listed. If Count is smaller than
      // that length, n is negative and nothing is added.
      for (int i = 0, n = profile.DataColumns.Count - DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length; i < n; i++) {
        DataProfile.DataColumn dataColumn = profile.DataColumns[i];
        this.inputDataColumns.Add(dataColumn.Name);
      }

      this.DataContext = this;

      // Sort alphabetically by default.
      dataCategoriesComboBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Key", System.ComponentModel.ListSortDirection.Ascending));
      dataTypesComboBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

      inputDataColumnComboBox.Focus();
    }

    protected override void OnActivated(EventArgs e) {
      base.OnActivated(e);

      if (!activatedAtLeastOnce) {
        ApplicationSettings.Singleton.DataColumnMappingWindowSettings.RestoreWindowSettings(this);

        if (this.oldColumnMapping != null) {
          // Setting the category fires OnCategorySelectionChanged, which rebinds the types box and
          // selects its first entry, so the matching type has to be chosen afterwards in the inner
          // loop.
          foreach (KeyValuePair<string, DataProfileManager.DataCategory> dataTypeCategory in dataCategoriesComboBox.Items) {
            if (dataTypeCategory.Key.Equals(this.oldColumnMapping.DataType.Category)) {
              dataCategoriesComboBox.SelectedItem = dataTypeCategory;

              foreach (DataProfileManager.DataType dataType in dataTypesComboBox.Items) {
                if (dataType.Name.Equals(this.oldColumnMapping.DataType.Name)) {
                  dataTypesComboBox.SelectedItem = dataType;
                  break;
                }
              }

              break;
            }
          }

          inputDataColumnComboBox.Text = oldColumnMapping.InputColumnMatcher.MatchString;
          containsRadioButton.IsChecked = oldColumnMapping.InputColumnMatcher.Mode == DataProfile.StringMatcher.MatchMode.Contains;
          // IsChecked is a nullable bool, so a null Contains state also leaves this button null
          // rather than checked.
          matchesRadioButton.IsChecked = !containsRadioButton.IsChecked;
          ignoreCaseCheckBox.IsChecked = oldColumnMapping.InputColumnMatcher.IgnoreCase;
        }

        // Select the first category by default.
        if (dataCategoriesComboBox.SelectedIndex == -1) {
          // Used when there is no old mapping or its category was not found; this fires the
          // selection handler too.
          dataCategoriesComboBox.SelectedIndex = 0;
        }

        activatedAtLeastOnce = true;
      }
    }

    protected override void OnClosing(CancelEventArgs e) {
      base.OnClosing(e);
      // Pairs with the restore done on first activation, so the dialog's window settings carry
      // over between uses.
      ApplicationSettings.Singleton.DataColumnMappingWindowSettings.StoreWindowSettings(this);
    }

    void OnCategorySelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs a) {
      a.Handled = true;

      // Returns early while the DataContext has not been set yet, which is the case until the
      // constructor assigns it.
      if (DataContext == null) {
        return;
      }

      if (dataCategoriesComboBox.SelectedIndex != -1) {
        // http://stackoverflow.com/a/2051769
        // http://stackoverflow.com/a/2541197
        dataTypesComboBox.DataContext = null;
        dataTypesComboBox.DataContext = this;

        if (dataTypesComboBox.Items.Count > 0) {
          dataTypesComboBox.SelectedIndex = 0;
        }
      }
      else {
        // This shouldn't happen.
        dataCategoriesComboBox.SelectedIndex = 0;
      }
    }

    void OnLoaded(object sender, System.Windows.RoutedEventArgs a) {
      if (dataTypesComboBox.Items.Count > 0 && dataTypesComboBox.SelectedIndex < 0) {
        dataTypesComboBox.SelectedIndex = 0;
      }
    }

    void OnOK(object target, System.Windows.RoutedEventArgs a) {
      a.Handled = true;

      // Text made only of whitespace is rejected here, but the untrimmed text is what goes into
      // the matcher.
      if (string.IsNullOrEmpty(inputDataColumnComboBox.Text.Trim()) || dataCategoriesComboBox.SelectedIndex < 0 || dataTypesComboBox.SelectedIndex < 0) {
        System.Windows.MessageBox.Show("You must specify input data column text to match with, and a data category and type to map to.");
        return;
      }

      DataProfileManager.DataType dataType = (DataProfileManager.DataType)dataTypesComboBox.SelectedItem;
      // A checked Matches button gives Matches mode, and any other state gives Contains. The data
      // type is a new copy rather than the instance held by the manager.
      this.newColumnMapping = new DataProfile.ColumnMapping(new DataProfile.StringMatcher(matchesRadioButton.IsChecked == true ? DataProfile.StringMatcher.MatchMode.Matches : DataProfile.StringMatcher.MatchMode.Contains, ignoreCaseCheckBox.IsChecked == true, inputDataColumnComboBox.Text), new DataProfileManager.DataType(dataType.Category, dataType.Name, dataType.IsReadOnly));
      this.wasCancelled = false;

      Close();
    }

    void OnCancel(object target, System.Windows.RoutedEventArgs a) {
      a.Handled = true;
      Close();
    }

    public bool Cancelled {
      get {
        return this.wasCancelled;
      }
    }

    [Obfuscation(Exclude = true)]
    public DataProfile.ColumnMapping NewColumnMapping {
      get {
        return this.newColumnMapping;
      }
    }

    [Obfuscation(Exclude = true)]
    public IList<string> InputDataColumns {
      get {
        return this.inputDataColumns;
      }
    }

    [Obfuscation(Exclude = true)]
    public IDictionary<string, DataProfileManager.DataCategory> DataTypeCategories {
      get {
        return DataProfileManager.Singleton.MappableDataTypes;
      }
    }

    [Obfuscation(Exclude = true)]
    public System.Collections.Generic.IList<DataProfileManager.DataType> DataTypes {
      get {
        if (dataCategoriesComboBox.SelectedIndex < 0) {
          return null;
        }
        else {
          return ((KeyValuePair<string, DataProfileManager.DataCategory>)dataCategoriesComboBox.SelectedItem).Value.DataTypes;
        }
      }
    }
  }
}
