/*
 * Lets the user pick one component type to add under a given parent, then report the outcome
 * through Cancelled and ChosenComponent once the window has closed. The list shows the
 * GaugeManager component dictionary sorted by each entry's friendly name, with the first item
 * preselected and focused. OK checks that the pick may be a child of the parent before accepting
 * it. Window placement is restored from application settings on first activation and saved again
 * on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WelriRa.Settings;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for AddComponentDialog.xaml
    /// </summary>
    public partial class AddComponentDialog : Window
    {
        #region Initialization
        
        public AddComponentDialog(Component parentComponent) {
            this.InitializeComponent();
            this.parentComponent = parentComponent;
            this.componentListBox.ItemsSource = GaugeManager.Singleton.ComponentList;

            // Items are KeyValuePair<string, Component>, so the sort path goes through Value to
            // reach the component's FriendlyName.
            componentListBox.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Value.FriendlyName", System.ComponentModel.ListSortDirection.Ascending));

            // Preselecting the first entry lets OK or a double-click succeed without an explicit
            // choice.
            this.componentListBox.SelectedIndex = 0;
            componentListBox.Focus();
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);

            if (!activatedAtLeastOnce) {
                activatedAtLeastOnce = true;

                // Restored once only, so the user's later moves in this session are kept.
                WelriRa.Settings.ApplicationSettings.Singleton.AddComponentWindowSettings.RestoreWindowSettings(this);
            }
        }
        #endregion
        
        #region Members

        public bool Cancelled {
            get { return this.wasCancelled; }
        }

        public Component ChosenComponent {
            get { return this.chosenComponent; }
        }

        #endregion

        #region Properties

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            WelriRa.Settings.ApplicationSettings.Singleton.AddComponentWindowSettings.StoreWindowSettings(this);
        }
        #endregion

        #region Event Handling

        private void OnLeftButtonDownOnComponent(object target, MouseButtonEventArgs e) {
            // Only a double-click opens the OK path; single clicks just change the selection.
            if (e.ClickCount == 2 && e.OriginalSource != this) { // Doing this forces it to work when you double click on the Dialog
                this.OnOK(null, null);
            }
        }
        /// <summary>
        /// With no selection, or more than one, the dialog closes with wasCancelled still true. A
        /// failed parent check shows the reason and returns, leaving the dialog open.
        /// </summary>
        private void OnOK(object target, RoutedEventArgs e) {
            // If more than one object is chosen, exit ( we will not be able to add multiples.)
            if (this.componentListBox.SelectedItems.Count == 1) {
                KeyValuePair<string, Component> component = (KeyValuePair<string, Component>)this.componentListBox.SelectedItem;
                string message = null;

                if (!component.Value.CanBeChildOf(this.parentComponent, out message)) {
                    MessageBox.Show(message, "Add Error");
                    return;
                }

                this.wasCancelled = false;
                // The value is the component object held in the shared list entry.
                this.chosenComponent = component.Value;
            }

            Close();
        }

        private void OnCancel(object target, RoutedEventArgs e) {
            Close();
        }

        #endregion

        #region Member Variables

        private bool activatedAtLeastOnce = false;
        private Component parentComponent;
        private Component chosenComponent;
        /// <summary>
        /// Starts true so every close except an accepted OK reports cancellation.
        /// </summary>
        private bool wasCancelled = true;

        #endregion Member variables
    }
}
