/*
 * Runs as a custom action during setup, taking the install directory from the "assemblypath"
 * context parameter. Commit registers each file named by CreateFileListArray with a silent
 * regsvr32 call, and Uninstall unregisters them the same way. A file missing from the install
 * directory is skipped. A failure to start regsvr32 is shown in a message box, and the install
 * continues.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Windows.Forms;

namespace WelriRa 
{
	// Summary description for WelriRaInstaller.
	[RunInstaller(true)]
    [Obfuscation(Exclude = true)]
	
	public class WelriRaInstaller : System.Configuration.Install.Installer
	{
		const string CODECS_SUB_DIR = @"\Codecs";
		const string FFDSHOW_UNINSTALL_FILE_NAME = "unins000.exe";
		const string FFDSHOW_UNINSTALL_ARGUMENTS = " /VERYSILENT /NORESTART";
		const string FFDSHOW_INSTALL_FILE_NAME = "ffdshow_beta5_rev2033_20080705_clsid.exe";
		const string FFDSHOW_INSTALL_ARGUMENTS = " /VERYSILENT /NORESTART";
		
		public WelriRaInstaller()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Disposes the designer component container created in InitializeComponent before the base
		/// installer cleans up.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		// For registering our filter;
		ArrayList CreateFileListArray()
		{
			// Returns a new, empty list each call; Commit and Uninstall act only on the names it
			// returns.
			return new ArrayList();
		} // end CreateFileListArray()

		/// <summary>
		/// The base commit runs first. Each path is quoted so that an install directory with spaces
		/// reaches regsvr32 as one argument. The process is started but not awaited, so its exit
		/// code is not checked.
		/// </summary>
		public override void Commit(System.Collections.IDictionary savedState)
		{
			base.Commit (savedState);
			string assemblyPath = System.IO.Path.GetDirectoryName(Context.Parameters["assemblypath"]);
			Process proc = new Process();

			foreach (string fileName in CreateFileListArray())
			{
				string filePath = assemblyPath + @"\" + fileName;
				if (File.Exists(filePath))
				{
					string quotedFilePath = @"""" + filePath + @"""";

					proc = new Process();
					proc.StartInfo.FileName = "regsvr32";
					proc.StartInfo.Arguments = "/s " + quotedFilePath;
					proc.StartInfo.UseShellExecute = false;
					
					try
					{	
						proc.Start();
					}
					catch(Exception e)
					{
						System.Windows.Forms.MessageBox.Show("Error installing bridge filter: " + e.Message);
					}
				}
			}
		}


		public override void Uninstall(System.Collections.IDictionary savedState)
		{
			base.Uninstall (savedState);
			string assemblyPath = System.IO.Path.GetDirectoryName(Context.Parameters["assemblypath"]);
			Process proc = new Process();

			foreach (string fileName in CreateFileListArray())
			{
				string filePath = assemblyPath + @"\" + fileName;
				if (File.Exists(filePath))
				{
					string quotedFilePath = @"""" + filePath + @"""";

					proc.StartInfo.FileName = "regsvr32";
					// "/u" makes regsvr32 unregister the file, and "/s" suppresses its dialogs.
					proc.StartInfo.Arguments = "/u /s " + quotedFilePath;
					proc.StartInfo.UseShellExecute = false;
					
					try
					{			
						proc.Start();
					}
					catch(Exception e)
					{
						System.Windows.Forms.MessageBox.Show("Error bridge filter: " + e.Message);
					}
				}
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

	} // end WelriRaInstaller Class
} // end WelriRa Namespace
