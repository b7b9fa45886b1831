using System.Windows;

namespace WelriRa
{
	public partial class SplitDialog : System.Windows.Window
	{
		/// <summary>
		/// True unless OnOK ran, so closing the window counts as a cancel.
		/// </summary>
		private bool wasCancelled = true;

		public SplitDialog()
		{
			InitializeComponent();
			wasCancelled = true;
			// Focus is requested before the window is shown.
			gaugeNameTextBox.Focus();
		}

		public bool Cancelled
		{
			get
			{
				return wasCancelled;
			}
		}

		private void OnOK(object target, RoutedEventArgs e)
		{
			// Store the state and close the dialog.
			wasCancelled = false;
			Close();
		} // end OnOK()

		private void OnCancel(object target, RoutedEventArgs e)
		{
			Close();
		} // end OnCancel()
	}
}
