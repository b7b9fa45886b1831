/*
 * Shows a dialog editing an object's settings, one group box per property group. The constructor
 * loads each group from the object and lets each property add its controls, passing
 * PropertyChanged as the callback, so every edit applies all groups back to the object and then
 * calls the caller's delegate. OK applies once more and marks the window as confirmed; Cancel only
 * closes, so changes already applied by edits stay on the object, and Cancelled reports whether OK
 * was used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WelriRa.Settings;
using System.ComponentModel;
using WelriRa.Help;

namespace WelriRa.Property
{
    /// <summary>
    /// Interaction logic for PropertyWindow.xaml
    /// </summary>
    public partial class PropertyWindow : Window
    {
        bool activatedAtLeastOnce;
        Property.PropertyChangedDelegate propertyChangedDelegate;
        IPropertyObject propertyObject;
        IList<PropertyGroup> propertyGroups;

        bool okClicked;
        public PropertyWindow(Property.PropertyChangedDelegate propertyChangedDelegate, IPropertyObject propertyObject)
        {
            InitializeComponent();
            Title = propertyObject.FriendlyName + " Properties";
            WelriRaHelpProvider.SetHelpKeyword(this, propertyObject.PropertiesHelpTopic);
            this.propertyChangedDelegate = propertyChangedDelegate;
            this.propertyObject = propertyObject;
            this.propertyGroups = propertyObject.GetPropertyGroups();

            int rowIndex = 0;
            foreach (PropertyGroup propertyGroup in this.propertyGroups)
            {
                // Groups are loaded from the object before their controls are built, so controls
                // start with the object's current values.
                propertyGroup.InitializeFrom(propertyObject);
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                topGrid.RowDefinitions.Add(rowDefinition);

                GroupBox groupBox = new GroupBox();
                topGrid.Children.Add(groupBox);
                Grid.SetRow(groupBox, rowIndex++);
                groupBox.Header = propertyGroup.Name;

                
                StackPanel stackPanel = new StackPanel();
                groupBox.Content = stackPanel;
                stackPanel.Orientation = Orientation.Vertical;
                stackPanel.Background = System.Windows.Media.Brushes.Transparent;

                foreach (Property property in propertyGroup.Properties)
                {
                    property.AddUIControls(stackPanel, PropertyChanged);
                }

                topGrid.UpdateLayout();
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Activated fires whenever the window gains focus, so saved size and position are
            // restored only the first time.
            if (!activatedAtLeastOnce)
            {
                activatedAtLeastOnce = true;
                ApplicationSettings.Singleton.PropertyWindowSettings.RestoreWindowSettings(this);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Stores the window settings on every close, whether by OK, Cancel or the title bar.
            ApplicationSettings.Singleton.PropertyWindowSettings.StoreWindowSettings(this);
        }

        private void ApplyProperties(IList<PropertyGroup> propertyGroups)
        {
            foreach (PropertyGroup propertyGroup in propertyGroups)
            {
                propertyGroup.ApplyTo(this.propertyObject);
            }
        }

        public void PropertyChanged()
        {
            // Applies every group, not just the edited one, then lets the caller redraw.
            this.ApplyProperties(this.propertyGroups);
            this.propertyChangedDelegate();
        }

        private void OnOK(object target, RoutedEventArgs e)
        {
            ApplyProperties(this.propertyGroups);
            this.propertyChangedDelegate();
            okClicked = true;
            Close();
        }

        private void OnCancel(object target, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// True unless OK was clicked, including when the window is closed any other way.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return !this.okClicked;
            }
        }
    }
}
