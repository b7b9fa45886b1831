/*
 * Modal dialog that edits a ColorProperty in place and undoes the edit on any close except OK. The
 * constructor snapshots the property into origColorProperty before anything changes. Each picker
 * change is written straight to the property, so the caller sees it live. OnClosed restores the
 * snapshot unless OnOK set okClicked first. Window placement is restored on first activation and
 * saved on closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelriRa.Property
{
    /// <summary>
    /// Interaction logic for ColorChooser.xaml
    /// </summary>
    public partial class ColorChooser : System.Windows.Window
    {
        private bool activatedAtLeastOnce;
        private ColorProperty colorProperty;
        private ColorProperty origColorProperty;
        private bool okClicked;

        public ColorChooser(ColorProperty colorProperty)
        {
            InitializeComponent();
            this.colorProperty = colorProperty;
            // The copy is taken before any editing, so a cancel can return to the value the dialog
            // opened with.
            this.origColorProperty = new ColorProperty(colorProperty);

            // The picker works in WPF colors and the property in System.Drawing colors, so the
            // channels are copied one by one, alpha included.
            this.colorPicker.SelectedColor = System.Windows.Media.Color.FromArgb(colorProperty.Color.A,
                colorProperty.Color.R, colorProperty.Color.G, colorProperty.Color.B);

        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activation happens every time the window regains focus; the flag limits the settings
            // restore to the first time.
            if (activatedAtLeastOnce == false)
            {
                activatedAtLeastOnce = true;
                Settings.ApplicationSettings.Singleton.ColorWindowSettings.RestoreWindowSettings(this);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Placement is stored whether the user confirms or cancels.
            Settings.ApplicationSettings.Singleton.ColorWindowSettings.StoreWindowSettings(this);
        }

        private void OnSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            this.colorProperty.Color = System.Drawing.Color.FromArgb(e.NewValue.A, e.NewValue.R, e.NewValue.G, e.NewValue.B);            
        }    

        private void OnOK(object target, RoutedEventArgs e)
        {
            // This must be set before Close, because OnClosed reads it to decide whether to keep
            // the edits.
            this.okClicked = true;
            this.Close();       
        }

        protected override void OnClosed(EventArgs e)
        {
            if (okClicked == false)
            {
                // The user cancelled.  Restore original color.
                this.colorProperty.CopyValuesFrom(this.origColorProperty);
            }
            base.OnClosed(e);
        }
   
        void OnCancel(object target, RoutedEventArgs e)
        {
            this.Close();
        }       
    }
}
