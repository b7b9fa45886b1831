using System;
using System.Windows;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace WelriRa.Help
{
    /// <summary>
    /// Opens pages of the compiled help file. Topics are page names inside it, such as
    /// "Creating a New Gauge.html".
    /// </summary>
    public static class WelriRaHelpProvider
    {
        private static readonly DependencyProperty HelpKeywordProperty =
            DependencyProperty.RegisterAttached("HelpKeyword", typeof(String), typeof(WelriRaHelpProvider));

        /// <summary>
        /// Path of the help file.
        /// </summary>
        public static String HelpNamespace { get; set; }

        /// <summary>
        /// When false, F1 on elements with a keyword does nothing.
        /// </summary>
        public static bool ShowHelp { get; set; }

        /// <summary>
        /// F1 anywhere inside the element opens the topic. Calling it again replaces the topic.
        /// </summary>
        public static void SetHelpKeyword(DependencyObject element, String topic)
        {
            if (element.GetValue(HelpKeywordProperty) == null)
            {
                ((UIElement)element).CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, OnHelpExecuted));
            }
            element.SetValue(HelpKeywordProperty, topic);
        }

        public static void ShowTableOfContents()
        {
            Forms.Help.ShowHelp(null, HelpNamespace, Forms.HelpNavigator.TableOfContents);
        }

        public static void ShowGaugeDesignerLayout()
        {
            ShowTopic("Gauge Designer Layout.html");
        }

        private static void ShowTopic(String topic)
        {
            Forms.Help.ShowHelp(null, HelpNamespace, Forms.HelpNavigator.Topic, topic);
        }

        private static void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (ShowHelp)
            {
                ShowTopic((String)((DependencyObject)sender).GetValue(HelpKeywordProperty));
            }
            e.Handled = true;
        }
    }
}
