using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Reflection;

namespace WelriRa.Property
{
    #region Classes

    /// <summary>
    /// Edits the list of value and angle steps on a private clone of the component's settings, so
    /// nothing reaches the component before ApplyTo. INotifyPropertyChanged lets the edit and
    /// delete buttons re-evaluate their enabled state.
    /// </summary>
    public class AnalogStepProperty : Property, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// minObject and the two property names supply the value and angle that a new step starts
        /// with. minObject also supplies the help topic when it implements IPropertyObject.
        /// </summary>
        public AnalogStepProperty(string propertyName, string friendlyNamePrefix, object minObject, string minValuePropertyName, string minAnglePropertyName)
            : this(propertyName, friendlyNamePrefix, minObject, minValuePropertyName, minAnglePropertyName, null, null)
        {
        }

        public AnalogStepProperty(string propertyName, string friendlyNamePrefix, object minObject, string minValuePropertyName,
                                         string minAnglePropertyName, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyNamePrefix, enableDisableObject, enableDisablePropertyName)
        {
            this.minObject = minObject;
            this.minValuePropertyName = minValuePropertyName;
            this.minAnglePropertyName = minAnglePropertyName;
        }

        #endregion

        #region Methods

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region Methods - Overrides

        public override void InitializeFrom(object component)
        {
            // Cloned so edits in the panel never mutate the component's own settings.
            analogStepSettings = (AnalogStepSettings)((AnalogStepSettings)GetNestedPropertyValue(component, PropertyName)).Clone();
        }

        public override void ApplyTo(object component)
        {
            // Cloned again so later panel edits do not leak into the settings just applied.
            SetNestedPropertyValue(component, PropertyName, analogStepSettings.Clone());
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            // Prepare a row based grid with a shared label size group and autosized button bar row.
            Grid grid = new Grid();
            stackPanel.Children.Add(grid);
            ColumnDefinition colDef = new ColumnDefinition();
            colDef.Width = GridLength.Auto;
            colDef.SharedSizeGroup = "label";
            grid.ColumnDefinitions.Add(colDef);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            RowDefinition rowDef = new RowDefinition();
            rowDef.Height = GridLength.Auto;
            grid.RowDefinitions.Add(rowDef);
            grid.RowDefinitions.Add(new RowDefinition());

            // Add label spanned over both rows.
            Grid.SetRowSpan(AddLabel(grid, FriendlyName), 2);

            // Add a bar of buttons above the list box.
            {
                Border border = new Border();
                grid.Children.Add(border);
                Grid.SetRow(border, 0);
                Grid.SetColumn(border, 1);
                border.Style = (Style)Application.Current.FindResource("WrapBarBorderStyle");

                WrapPanel innerStackPanel = new WrapPanel();
                border.Child = innerStackPanel;
                innerStackPanel.Style = (Style)Application.Current.FindResource("WrapBarStyle");

                Button addButton = new Button();
                innerStackPanel.Children.Add(addButton);
                addButton.Margin = new Thickness(0);
                addButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                addButton.VerticalContentAlignment = VerticalAlignment.Center;
                addButton.ToolTip = "Add Step...";
                addButton.Click += addStepButton_Click;
                Image addImage = new Image();
                addButton.Content = addImage;
                addImage.Style = (Style)Application.Current.FindResource("AddImageStyle");

                Button editButton = new Button();
                innerStackPanel.Children.Add(editButton);
                editButton.Margin = new Thickness(0);
                editButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                editButton.VerticalContentAlignment = VerticalAlignment.Center;
                editButton.ToolTip = "Edit Step...";
                editButton.Click += editStepButton_Click;
                {
                    // The path is a string, so it must match the HasASingleSelection property name
                    // exactly. Source is this, which raises PropertyChanged on selection changes.
                    Binding binding = new Binding("HasASingleSelection");
                    binding.Mode = BindingMode.OneWay;
                    binding.Source = this;
                    editButton.SetBinding(UIElement.IsEnabledProperty, binding);
                }
                Image editImage = new Image();
                editButton.Content = editImage;
                editImage.Style = (Style)Application.Current.FindResource("EditImageStyle");

                Button deleteButton = new Button();
                innerStackPanel.Children.Add(deleteButton);
                deleteButton.Margin = new Thickness(0);
                deleteButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                deleteButton.VerticalContentAlignment = VerticalAlignment.Center;
                deleteButton.ToolTip = "Remove Step(s)...";
                deleteButton.Click += deleteStepButton_Click;
                {
                    Binding binding = new Binding("HasASelection");
                    binding.Mode = BindingMode.OneWay;
                    binding.Source = this;
                    deleteButton.SetBinding(UIElement.IsEnabledProperty, binding);
                }
                Image removeImage = new Image();
                deleteButton.Content = removeImage;
                removeImage.Style = (Style)Application.Current.FindResource("DeleteImageStyle");
            }

            // Add the list box of steps.
            listBox = new ListBox();
            grid.Children.Add(listBox);
            Grid.SetRow(listBox, 1);
            Grid.SetColumn(listBox, 1);
            listBox.Style = (Style)Application.Current.FindResource("ListBoxStyle");
            listBox.MinHeight = 20;
            listBox.VerticalAlignment = VerticalAlignment.Top;
            // Needs InitializeFrom to have run first, otherwise analogStepSettings is null here.
            // The AnalogStepSettings setter re-points ItemsSource whenever the instance is
            // replaced.
            listBox.ItemsSource = analogStepSettings.Steps;
            listBox.SelectionChanged += new SelectionChangedEventHandler(listBox_SelectionChanged);
            // The preview event sees the double-click before the list box handles it. It is marked
            // handled so the list does not also process it.
            listBox.PreviewMouseLeftButtonDown += listBox_MouseLeftButtonDown;
            listBox.ItemTemplate = (DataTemplate)Application.Current.FindResource("StepListBoxDataTemplate");
            // Extended selection allows deleting several steps at once. Editing still requires
            // exactly one selected step.
            listBox.SelectionMode = SelectionMode.Extended;
        }

        /// <summary>
        /// Handles clicks on the "Add Step" button of the bar located above the step list box.
        /// </summary>
        private void addStepButton_Click(object sender, RoutedEventArgs e)
        {
            // Unboxing casts, so these properties must return exactly double and float.
            double minValue = (double)GetNestedPropertyValue(minObject, minValuePropertyName);
            float minAngle = (float)GetNestedPropertyValue(minObject, minAnglePropertyName);

            // This constructor passes index -1, which makes the dialog add a new step at once,
            // seeded with the minimum value and angle.
            AnalogStepSettingsDialog dialog = new AnalogStepSettingsDialog(this, getHelpTopic(), minValue, minAngle);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Handles clicks on the "Edit Step" button of the bar located above the step list box.
        /// </summary>
        private void editStepButton_Click(object sender, RoutedEventArgs e)
        {
            // The double-click path bypasses the button's disabled state, so the selection is
            // checked again here.
            if (!HasASingleSelection)
            {
                return;
            }

            // ItemsSource is the Steps list, so the list box index is also the index into Steps.
            AnalogStepSettingsDialog dialog = new AnalogStepSettingsDialog(this, getHelpTopic(), listBox.SelectedIndex);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Handles clicks on the item list box, allowing for a quick edit with double-click.
        /// </summary>
        private void listBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // The handler ignores sender and event args, so passing nulls is fine.
                editStepButton_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles clicks on the "Remove Steps" button of the bar located above the step list box.
        /// </summary>
        private void deleteStepButton_Click(object sender, RoutedEventArgs e)
        {
            if (!HasASelection)
            {
                return;
            }

            // Create new setting based on the old one, removing all steps which were selected by the user.
            AnalogStepSettings newAnalogStepSettings = new AnalogStepSettings();
            // A new settings object is built rather than removing in place, so the setter rebinds
            // the list and fires the change delegate. Kept steps are copied in their original
            // order.
            foreach (AnalogStepSettings.AnalogStepInfo stepInfo in analogStepSettings.Steps)
            {
                if (!listBox.SelectedItems.Contains(stepInfo))
                {
                    newAnalogStepSettings.Steps.Add(new AnalogStepSettings.AnalogStepInfo(stepInfo.stepValue, stepInfo.stepAngle));
                }
            }
            AnalogStepSettings = newAnalogStepSettings;
        }

        /// <summary>
        /// Handles updates of the selection in the step list box.
        /// </summary>
        void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change can flip either flag, so both are raised.
            OnPropertyChanged("HasASingleSelection");
            OnPropertyChanged("HasASelection");
        }

        /// <summary>
        /// Returns the help topic of the parent of the property from whom this dialog was opened.
        /// </summary>
        /// <returns>The help topic or null if no help topic can be retrieved (e.g. code is not prepared for it).</returns>
        private string getHelpTopic()
        {
            IPropertyObject propertyObject = minObject as IPropertyObject;
            string helpTopic = null;
            if (propertyObject != null)
            {
                helpTopic = propertyObject.PropertiesHelpTopic;
            }
            return helpTopic;
        }

        #endregion

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Analog step settings to manage.
        /// </summary>
        public AnalogStepSettings AnalogStepSettings
        {
            get { return analogStepSettings; }
            set
            {
                // Requires the delegate from AddUIControls. The list box may not exist yet, so it
                // is only rebound when present.
                analogStepSettings = value;
                if (listBox != null)
                {
                    listBox.ItemsSource = analogStepSettings.Steps;
                }
                propertyChangedDelegate();
            }
        }

        /// <summary>
        /// True if exactly one item is selected in the ItemListBox.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool HasASingleSelection
        {
            // False until AddUIControls has created the list box.
            get { return (listBox != null) && (listBox.SelectedItems.Count == 1); }
        }

        /// <summary>
        /// True if at least one item is selected in the ItemListBox.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool HasASelection
        {
            get { return (listBox != null) && (listBox.SelectedItems.Count > 0); }
        }

        #endregion

        #region Fields

        private object minObject;
        private string minValuePropertyName;
        private string minAnglePropertyName;

        private AnalogStepSettings analogStepSettings;
        private ListBox listBox;

        #endregion
    }

    public partial class AnalogStepSettingsDialog : Window
    {
        #region Constructors

        /// <summary>
        /// Add mode: index -1, with the given value and angle for the new step.
        /// </summary>
        public AnalogStepSettingsDialog(AnalogStepProperty analogStepProperty, string helpTopic, double defaultValue, float defaultAngle)
            : this(analogStepProperty, helpTopic, -1, defaultValue, defaultAngle)
        {
        }

        /// <summary>
        /// Edit mode: the zero defaults are not used, because stepInfo is copied from the existing
        /// step.
        /// </summary>
        public AnalogStepSettingsDialog(AnalogStepProperty analogStepProperty, string helpTopic, int selectedIndex)
            : this(analogStepProperty, helpTopic, selectedIndex, 0, 0)
        {
        }

        public AnalogStepSettingsDialog(AnalogStepProperty analogStepProperty, string helpTopic, int selectedIndex, double defaultValue, float defaultAngle)
        {
            InitializeComponent();
            this.analogStepProperty = analogStepProperty;
            if (!String.IsNullOrEmpty(helpTopic))
            {
                WelriRa.Help.WelriRaHelpProvider.SetHelpKeyword(this, helpTopic);
            }
            // A negative index means add mode. The snapshot taken next is the base that every
            // later edit rebuilds from, and the state Cancel restores.
            this.selectedIndex = selectedIndex;

            // Make a copy of the existing setting, so we can modify a real copy and get an update of the UI.
            oldAnalogStepSettings = (AnalogStepSettings)this.analogStepProperty.AnalogStepSettings.Clone();

            // If we're creating a new step, override the temporary setting to include a new class instance which also
            // is used by this working copy for updating instead of the referenced instance.
            if (selectedIndex < 0)
            {
                // Add a new step.
                stepInfo = new AnalogStepSettings.AnalogStepInfo(defaultValue, defaultAngle);
                
                // Make a new copy with the additional step included.
                AnalogStepSettings newAnalogStepSettings = (AnalogStepSettings)oldAnalogStepSettings.Clone();
                newAnalogStepSettings.AddStep(stepInfo);
                // Pushed immediately so the list shows the new step while the dialog is open.
                // Cancel removes it again by restoring the snapshot.
                this.analogStepProperty.AnalogStepSettings = newAnalogStepSettings;
            }
            else
            {
                // Update an existing step. Create a new class instance for potentially modified values.
                AnalogStepSettings.AnalogStepInfo oldColorRange = oldAnalogStepSettings.Steps[selectedIndex];
                // Copied so editing stepInfo never touches the instance held by the snapshot.
                stepInfo = new AnalogStepSettings.AnalogStepInfo(oldColorRange.stepValue, oldColorRange.stepAngle);
            }
            
            // Create the range UI for stepValue and stepAngle.
            stepValueProperty.InitializeFrom(this);
            stepAngleProperty.InitializeFrom(this);
            // The InitializeFrom calls above read StepValue and StepAngle, which dereference
            // stepInfo, so stepInfo must be set before them. The controls are added afterwards so
            // they start from those values.
            stepValueProperty.AddUIControls(stackPanel, StepValueChanged);
            stepAngleProperty.AddUIControls(stackPanel, StepAngleChanged);

            // The OK button is trivial when it's a new item, otherwise it should say OK, we just changed the item...
            if (this.selectedIndex >= 0)
            {
                // The XAML default label is "Add". Edit mode relabels the button.
                okButton.Content = "OK";
            }

            // Bind the UI to this dialog.
            this.DataContext = this;
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Called when the window is activated, used to restore the window position.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Restored only on the first activation, so switching back to the window later does
            // not move it.
            if (!activatedAtLeastOnce)
            {
                activatedAtLeastOnce = true;
                WelriRa.Settings.ApplicationSettings.Singleton.AnalogStepSettingsWindowSettings.RestoreWindowSettings(this);
            }
        }

        /// <summary>
        /// Called when the form is closed, used to store our window position for later restoration.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            WelriRa.Settings.ApplicationSettings.Singleton.AnalogStepSettingsWindowSettings.StoreWindowSettings(this);
        }

        /// <summary>
        /// Called when the value of the step value UI changed.
        /// </summary>
        private void StepValueChanged()
        {
            stepValueProperty.ApplyTo(this);
        }

        /// <summary>
        /// Called when the value of the step angle UI changed.
        /// </summary>
        private void StepAngleChanged()
        {
            stepAngleProperty.ApplyTo(this);
        }

        /// <summary>
        /// Called when the user clicks OK.
        /// </summary>
        private void OnOK(object target, RoutedEventArgs e)
        {
            // Every edit has already been pushed to the property, so OK only needs to close.
            Close();
        }

        /// <summary>
        /// Called when the user clicks Cancel.
        /// </summary>
        private void OnCancel(object target, RoutedEventArgs e)
        {
            // Revert to the old step settings, undoing all further changes.
            analogStepProperty.AnalogStepSettings = (AnalogStepSettings)oldAnalogStepSettings.Clone();
            Close();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The step value.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public double StepValue
        {
            get { return stepInfo.stepValue; }
            set
            {
                // This is tricky, normally we can just update our working copy. But in the case where we're updating
                // an existing index we need to make sure we're overwriting the step at this index, which we can kind
                // of do by replacing the step with an own working instance for updates (this is why we're copying
                // stepInfo from the class instance, since stepInfo is being associated when the app instance's list is
                // being created.
                stepInfo.stepValue = value;
                // Each change starts from the snapshot, not the current list. Repeated edits
                // therefore replace the step instead of adding one per change.
                AnalogStepSettings newAnalogStepSettings = (AnalogStepSettings)oldAnalogStepSettings.Clone();
                if (selectedIndex >= 0)
                {
                    // Edit mode drops the original step and re-adds the updated copy through
                    // AddStep, which decides its position.
                    newAnalogStepSettings.Steps.RemoveAt(selectedIndex);
                }
                newAnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(stepInfo.stepValue, stepInfo.stepAngle));
                analogStepProperty.AnalogStepSettings = newAnalogStepSettings;
            }
        }

        /// <summary>
        /// The step angle.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public float StepAngle
        {
            get { return stepInfo.stepAngle; }
            set
            {
                // This is tricky, normally we can just update our working copy. But in the case where we're updating
                // an existing index we need to make sure we're overwriting the step at this index, which we can kind of
                // do by replacing the step with an own working instance for updates (this is why we're copying stepInfo
                // from the class instance, since stepInfo is being associated when the app instance's list is being
                // created.
                stepInfo.stepAngle = value;
                // Also rebuilt from the snapshot each time, so repeated changes do not accumulate
                // steps.
                AnalogStepSettings newAnalogStepSettings = (AnalogStepSettings)oldAnalogStepSettings.Clone();
                if (selectedIndex >= 0)
                {
                    // Edit mode drops the original step, found by index in the underlying list, and
                    // re-adds the updated copy through AddStep, which decides its position.
                    newAnalogStepSettings.Steps.RemoveAt(selectedIndex);
                }
                newAnalogStepSettings.AddStep(new AnalogStepSettings.AnalogStepInfo(stepInfo.stepValue, stepInfo.stepAngle));
                analogStepProperty.AnalogStepSettings = newAnalogStepSettings;
            }
        }

        #endregion

        #region Fields

        private bool activatedAtLeastOnce;

        private AnalogStepProperty analogStepProperty;
        private AnalogStepSettings oldAnalogStepSettings;        
        private AnalogStepSettings.AnalogStepInfo stepInfo;

        #region Fields - Additional Message Processing

        /// <summary>
        /// -1 means add mode. The constructor overwrites it.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// The first argument is the dialog property read and written by name through
        /// InitializeFrom and ApplyTo, so it must match StepValue. The range is bounded by the
        /// float limits, with a spin step of 1.
        /// </summary>
        private DoubleProperty stepValueProperty = new DoubleProperty("StepValue", "Value", Single.MinValue, Single.MaxValue, 1);
        /// <summary>
        /// Must match the StepAngle property name. Angles are limited to -360 through 360.
        /// </summary>
        private FloatProperty stepAngleProperty = new FloatProperty("StepAngle", "Angle", -360, 360, 1);

        #endregion

        #endregion
    }
    #endregion
}
