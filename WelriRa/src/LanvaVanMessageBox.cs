/*
 * Shows a modal message dialog through static Show overloads. The fullest overload sets the text
 * and caption, hides the buttons and checkbox that the chosen button set does not use, blocks in
 * ShowDialog, and then reads back the fields that the click handlers set. Each button handler
 * records its result and closes the window. The checkbox handler tracks the do-not-prompt choice
 * and, the first time, opens a second dialog with a tip.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelriRa
{
    public partial class LanvaVanMessageBox : Window
    {
        public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo };
        public enum MessageBoxResult { None, OK, Cancel, Yes, No };
        private bool doNotPromptAgain;
        /// <summary>
        /// Stays None unless a button handler runs before the window closes, for example when the
        /// user closes it from the title bar.
        /// </summary>
        private MessageBoxResult result = MessageBoxResult.None;

        public LanvaVanMessageBox()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        static public MessageBoxResult Show(string message)
        {
            return LanvaVanMessageBox.Show(message, "Message", MessageBoxButton.OK);
        }

        static public MessageBoxResult Show(string message, string caption)
        {
            return LanvaVanMessageBox.Show(message, caption, MessageBoxButton.OK);
        }

        static public MessageBoxResult Show(string message, string caption, MessageBoxButton button)
        {
            bool doNotPromptAgain;
            // The out value is discarded because this overload offers no checkbox.
            return Show(message, caption, button, false, out doNotPromptAgain);
        }

        static public MessageBoxResult Show(string message, string caption, MessageBoxButton button, bool showDoNotPromptAgainCheckBox, out bool doNotPromptAgain)
        {
            LanvaVanMessageBox dialog = new LanvaVanMessageBox();
            dialog.msgTextBlock.Text = message;
            dialog.Title = caption;

            if (!showDoNotPromptAgainCheckBox)
            {
                dialog.doNotPromptCheckBox.Visibility = Visibility.Hidden;
            }

            // All four buttons start visible and the unused ones are hidden. OK shows only OK,
            // OKCancel shows OK and Cancel, YesNoCancel shows Yes, No and Cancel, and YesNo shows
            // Yes and No.
            switch(button)
            {
                case MessageBoxButton.OK:
                    dialog.yesButton.Visibility = Visibility.Hidden;
                    dialog.noButton.Visibility = Visibility.Hidden;
                    dialog.cancelButton.Visibility = Visibility.Hidden;
                    break;

                case MessageBoxButton.OKCancel:
                    dialog.yesButton.Visibility = Visibility.Hidden;
                    dialog.noButton.Visibility = Visibility.Hidden;
                    break;

                case MessageBoxButton.YesNoCancel:
                    dialog.okButton.Visibility = Visibility.Hidden;
                    break;

                case MessageBoxButton.YesNo:
                    dialog.okButton.Visibility = Visibility.Hidden;
                    dialog.cancelButton.Visibility = Visibility.Hidden;
                    break;
            }

            dialog.ShowDialog();
            // ShowDialog returns only after the window closes, so both fields hold their final
            // values here.
            doNotPromptAgain = dialog.doNotPromptAgain;
            return dialog.result;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            this.result = MessageBoxResult.OK;
            Close();
        }

        private void OnYes(object sender, RoutedEventArgs e)
        {
            this.result = MessageBoxResult.Yes;
            Close();
        }

        private void OnNo(object sender, RoutedEventArgs e)
        {
            this.result = MessageBoxResult.No;
            Close();
        }

        private void OnCancel (object sender, RoutedEventArgs e)
        {
            this.result = MessageBoxResult.Cancel;
            Close();
        }

        private void OnClickDoNotPrompt(object sender, RoutedEventArgs e)
        {
            // Re-read on every click, so the value reported after closing is the checkbox state at
            // its last click.
            doNotPromptAgain = (bool)doNotPromptCheckBox.IsChecked;

            // The settings flag is set before the tip appears, so the tip is shown only once. The
            // tip is itself a nested modal dialog without the checkbox.
            if (!Settings.ApplicationSettings.Singleton.ToldUserHowToReEnablePrompts)
            {
                Settings.ApplicationSettings.Singleton.ToldUserHowToReEnablePrompts = true;
                LanvaVanMessageBox.Show("Prompts can be be enabled/disabled in the LanvaVan Program Options (Tools menu).", "Tip!");
            }
        }
    }
}
