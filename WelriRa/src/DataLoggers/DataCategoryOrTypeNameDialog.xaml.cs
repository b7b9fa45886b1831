/*
 * Asks for a new or changed data category or data type name, validates it through
 * DataProfileManager and reports the outcome through Text and Cancelled. Window placement is
 * restored on first activation and stored on every close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WelriRa.Settings;

namespace WelriRa.DataLoggers
{
	/// <summary>
	/// Interaction logic for DataCategoryOrTypeNameDialog.xaml
	/// </summary>
	public partial class DataCategoryOrTypeNameDialog : System.Windows.Window
	{
		#region PRIVATE MEMBERS
		private bool activatedAtLeastOnce;
		private bool isForCategory;
		private string oldCategoryName;
		private string oldDataTypeName;
		private string text = "";
		/// <summary>
		/// Stays true unless OK passes validation, so closing by any other means reports a cancel.
		/// </summary>
		private bool wasCancelled = true;
		#endregion

		#region CTORS
		public DataCategoryOrTypeNameDialog(bool isForCategory, string oldCategoryName, string oldDataTypeName)
		{
			InitializeComponent();
			this.isForCategory = isForCategory;
			this.oldCategoryName = oldCategoryName;
			this.oldDataTypeName = oldDataTypeName;
			// A category title is set only for a rename; otherwise the window keeps its existing
			// title and header.
			if (isForCategory)
            {
				if (null != this.oldCategoryName)
                {
					Title = "Rename Data Category";
					textBox.Text = oldCategoryName;
				}
			}
			else
			{
				if (null != this.oldDataTypeName)
				{
					Title = "Rename Data Type";
					textBox.Text = oldDataTypeName;
				}
				else
				{
					Title = "New Data Type Name";
				}
				groupBox.Header = "Enter a Unique Data Type Name";
			}
			// Exposes the dialog's own properties to bindings.
			DataContext = this;
			textBox.Focus();
		}
		#endregion

		#region PROTECTED OVERRIDES
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			if (!activatedAtLeastOnce)
			{
				ApplicationSettings.Singleton.DataCategoryOrTypeNameWindowSettings.RestoreWindowSettings(this);
				activatedAtLeastOnce = true;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// Stored on every close, including a cancel.
			ApplicationSettings.Singleton.DataCategoryOrTypeNameWindowSettings.StoreWindowSettings(this);
		}
        #endregion

        #region EVENT HANDLERS
        private void OnOK(object sender, RoutedEventArgs a)
		{
			// The trimmed text is kept even if validation then fails.
			text = textBox.Text.Trim();
			if (isForCategory)
            {
				// On a rename, an unchanged name is accepted without validation.
				if ((null == oldCategoryName) || (!oldCategoryName.Equals(text)))
                {
					string reason;
					if (!DataProfileManager.Singleton.IsDataCategoryNameValid(text, out reason))
					{
						MessageBox.Show(reason, "Data Category Name Error");
						return;
					}
				}
			}
			else
            {
				if ((null == oldDataTypeName) || (!oldDataTypeName.Equals(text)))
				{
					string reason;
					// oldCategoryName is passed as the category the type name is checked against.
					if (!DataProfileManager.Singleton.IsDataTypeNameValid(oldCategoryName, text, out reason))
					{
						MessageBox.Show(reason, "Data Type Name Error");
						return;
					}
				}
			}
			wasCancelled = false;
			Close();
		}

		private void OnCancel(object sender, RoutedEventArgs a)
		{
			Close();
		}

		#endregion

		#region PUBLIC PROPERTIES
		public string Text
		{
			get { return text; }
			set { this.text = value; }
		}

		public bool Cancelled
		{
			get { return wasCancelled; }
		}
        #endregion
    }
}
