using System.Windows;
using System.Windows.Controls;

namespace WelriRa
{
	/// <summary>
	/// Interaction logic for ErrorDialog.xaml
	/// </summary>
	public partial class ErrorDialog : Window
	{
		/// <summary>
		/// Builds the dialog's content from ErrorDialog.xaml.
		/// </summary>
		public ErrorDialog()
		{
			InitializeComponent();
		}
	}
}
