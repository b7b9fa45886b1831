/*
 * Picker window that lists the profile manager's calculators sorted by friendly name, preselects
 * the first, and closes on OK, Cancel or a double-click. Callers read Cancelled and
 * ChosenCalculator after the window closes. Cancelled stays true unless OK ran with exactly one
 * item selected. Window placement is restored on first activation and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WelriRa.Settings;

namespace WelriRa.DataLoggers {
    /// <summary>
    /// Interaction logic for CalculatorChooser.xaml
    /// </summary>
    internal partial class CalculatorChooser : Window {
        /// <summary>
        /// Starts true, so closing by Cancel, by the title bar, or by OK without exactly one
        /// selection all report a cancel.
        /// </summary>
        private bool wasCancelled = true;
        private bool activatedAtLeastOnce;
        private Calculator chosenCalculator;

        public bool Cancelled {
            get {
                return wasCancelled;
            }
        }
        public Calculator ChosenCalculator {
            get {
                return chosenCalculator;
            }
        }

        public CalculatorChooser() {
            InitializeComponent();
            calculatorListBox.ItemsSource = DataProfileManager.Singleton.CalculatorList;
            // The list items are key/value pairs, so the sort path goes through Value to reach the
            // calculator's name. Selecting index 0 afterwards picks the first name alphabetically.
            calculatorListBox.Items.SortDescriptions.Add( new System.ComponentModel.SortDescription( @"Value.FriendlyName", ListSortDirection.Ascending ) );
            calculatorListBox.SelectedIndex = 0;
            calculatorListBox.Focus();
        }

        protected override void OnActivated( EventArgs e ) {
            base.OnActivated( e );
            if( !activatedAtLeastOnce ) {
                activatedAtLeastOnce = true;
                ApplicationSettings.Singleton.CalculatorChooserWindowSettings.RestoreWindowSettings( this );
            }
        }
        protected override void OnClosing( CancelEventArgs e ) {
            base.OnClosing( e );
            ApplicationSettings.Singleton.CalculatorChooserWindowSettings.StoreWindowSettings( this );
        }


        private void OnLeftButtonDownOnCalculator( object target, MouseButtonEventArgs e ) {
            // Only a double-click forwards to OnOK, which takes whatever item is selected at that
            // moment.
            if( e.ClickCount == 2 && e.OriginalSource != this ) {
                OnOK( null, null );
            }
        }
        private void OnOK( object target, RoutedEventArgs e ) {
            if( calculatorListBox.SelectedItems.Count == 1 ) {
                KeyValuePair<string, Calculator> calculatorPair = (KeyValuePair<string, Calculator>) calculatorListBox.SelectedItem;
                wasCancelled = false;
                chosenCalculator = calculatorPair.Value;
            }
            this.Close();
        }
        private void OnCancel( object target, RoutedEventArgs e ) {
            this.Close();
        }
    }
}
