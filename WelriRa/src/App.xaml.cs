/*
 * Starts the WPF application as a single instance. It sets the application and data directories,
 * optional file tracing, culture and help, then validates the license before showing the main
 * window. Application_Startup runs these steps in a fixed order, because later steps read the
 * directories stored in ApplicationSettings.Singleton. CopyOldDataFiles and the Safe* helpers run
 * only when no settings file exists yet; each catches and traces its own errors, so one failed
 * copy does not stop the others. Unhandled dispatcher exceptions are traced and swallowed.
 */
using Microsoft.Shell;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using WelriRa.Help;
using WelriRa.Settings;
using Application = System.Windows.Application;
using Directory = System.IO.Directory;
using MessageBox = System.Windows.Forms.MessageBox;

namespace WelriRa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Key passed to SingleInstance&lt;App&gt;.InitializeAsFirstInstance; the startup path
        /// continues only when that call returns true for this key.
        /// </summary>
        private const string Unique = "LanvaVan_Singleton_Unique_String";

        #region ISingleInstanceApp Members

        /// <summary>
        /// Always returns true. The arguments are dropped if the main window has not been assigned
        /// yet or is not a WelriRaWindow.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // If a process args request is received from a secondary instance, forward it to the main window.
            var window = Current.MainWindow as WelriRaWindow;
            if (window != null)
            {
                window.HandleProcessArgs(args);
            }
            return true;
        }
        #endregion ISingleInstanceApp Members

        /// <summary>
        /// Setting Handled lets the dispatcher keep running after the exception, so the error
        /// reaches only the trace output and the user sees nothing.
        /// </summary>
        public void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Prevent unhanded exceptions from bubbling up and crashing the app.
            Trace.WriteLine("Caught Unhandled Exception: " + e.Exception);
            e.Handled = true;
        }


        /// <summary>
        /// Calls to this method are kept only when the LOG_TO_FILE symbol is defined. Otherwise no
        /// log file is opened and tracing stays on the default listeners.
        /// </summary>
        [Conditional("LOG_TO_FILE")]
        private static void InitTraceLogFile()
        {
            // Name used by the first attempt. FileMode.Create below replaces a log of the same
            // name left by an earlier run.
            string logFileName = "LanvaVanLog.txt";

            // Up to three attempts. After each failure the name changes, so attempt 2 uses
            // LanvaVanLog_1.txt and attempt 3 uses LanvaVanLog_2.txt. If all three fail, tracing
            // goes only to the default listeners.
            for (int attemptNum = 1; attemptNum <= 3; attemptNum++)
            {
                try
                {
                    // The path depends on DataDirectory, which Application_Startup must set before
                    // calling this method.
                    var listener = new TextWriterTraceListener(new FileStream(Path.Combine(ApplicationSettings.Singleton.DataDirectory, logFileName), FileMode.Create));
                    Trace.Listeners.Add(listener);
                    Trace.AutoFlush = true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error creating log file '" + logFileName + "', attempt #" + attemptNum + ":" + ex);
                    logFileName = "LanvaVanLog_" + attemptNum + ".txt";
                    continue;
                }
                // Reached only after a listener was added, so a success ends the loop at once.
                return;
            }
        }


        [STAThread]
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
                {
                    // Element 0 of the command-line arguments is the executable path. Making its
                    // folder the current directory lets relative paths resolve next to the
                    // executable.
                    var exeInfo = new FileInfo(System.Environment.GetCommandLineArgs()[0]);
                    ApplicationSettings.Singleton.ApplicationDirectory = exeInfo.Directory.FullName;
                    Directory.SetCurrentDirectory(ApplicationSettings.Singleton.ApplicationDirectory);

                    // Default to a directory within user's "My Documents" directory. 
                    ApplicationSettings.Singleton.DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "LanvaVan");
                    // Must follow the DataDirectory assignment, since the log file is created
                    // there.
                    InitTraceLogFile();
                    Trace.WriteLine("LanvaVan Starting Up...");
                    System.Version v = Assembly.GetEntryAssembly().GetName().Version;
                    Trace.WriteLine("LanvaVan Version: " + v.Major + "." + v.Minor + "." + v.Revision);
                    Trace.WriteLine("OS Version: " + Hardware.GetWindowsId());
                    Trace.WriteLine("ApplicationDirectory = '" + ApplicationSettings.Singleton.ApplicationDirectory + "'");
                    Trace.WriteLine("DataDirectory = '" + ApplicationSettings.Singleton.DataDirectory + "'");
                    Trace.WriteLine("TempDir = '" + ApplicationSettings.Singleton.TempDir + "'");

                    var settingsFile = Path.Combine(ApplicationSettings.Singleton.DataDirectory, @"Settings\Settings.xml");
                    // A missing settings file is taken as a first run at the new data location,
                    // and only then are older data roots checked.
                    if (!File.Exists(settingsFile))
                    {
                        Trace.WriteLine("Going to look for gauges etc at old data locations.");
                        // The order of these two calls matters. Copies never overwrite an existing
                        // target, so a file found in both old roots comes from this first one.
                        CopyOldDataFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LanvaVan"));
                        CopyOldDataFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"DalteNo\LanvaVan"));
                    }

                    // Cleanup any old temp directory.
                    if (Directory.Exists(ApplicationSettings.Singleton.TempDir))
                    {
                        // Recursive delete. If it throws, the outer catch shuts the application
                        // down with exit code 1.
                        Directory.Delete(ApplicationSettings.Singleton.TempDir, true);
                    }

                    // Fixes number and date formatting and parsing on this thread to en-US,
                    // whatever the machine's regional settings are.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

                    WelriRaHelpProvider.HelpNamespace = Path.Combine(ApplicationSettings.Singleton.ApplicationDirectory, "help.chm");
                    WelriRaHelpProvider.ShowHelp = true;

                    var mainWin = new WelriRaWindow();
                    // Closing the main window ends the application. This is set before the window
                    // is shown.
                    Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    Current.MainWindow = mainWin;

                    try
                    {
                        Trace.WriteLine("Validating license.");
                        // The license is checked after the window is constructed but before it is
                        // shown, so a failure exits with code 1 without the window ever appearing.
                        LicenseManager.Singleton.ValidateLicense();
                        Trace.WriteLine("License validated. Partner ID = " + LicenseManager.Singleton.PartnerID + ".");
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Caught a licensing exception in AppStartup(): " + ex);
                        MessageBox.Show("Licensing error. Please restart LanvaVan.");
                        Current.Shutdown(1);
                        return;
                    }

                    mainWin.Show();
                }
                else
                {
                    // Not the first instance: this process exits with the default exit code.
                    Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Caught an exception in AppStartup(): " + ex.Message);
                Trace.WriteLine(ex.StackTrace);
                Current.Shutdown(1);
            }
        }


        /// <summary>
        /// Copies one file only when the source exists and the target does not, so existing data is
        /// never replaced. Errors are traced, not rethrown.
        /// </summary>
        private void SafeCopyDataFile(string oldFilePath, string newFilePath)
        {
            try
            {
                if (!File.Exists(oldFilePath))
                    return;

                if (File.Exists(newFilePath))
                    return;

                Trace.WriteLine("Copying old data file '" + oldFilePath + "' to '" + newFilePath + "'...");

                // The false argument also refuses to overwrite a target created after the
                // existence check.
                File.Copy(oldFilePath, newFilePath, false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error copying '" + oldFilePath + "' to '" + newFilePath + "': " + ex);
            }
        }

        /// <summary>
        /// Treats a whole gauge folder as one unit: if the target folder already exists, nothing
        /// inside it is copied. The file copying itself is left to GaugeManager.CopyGaugeFiles.
        /// </summary>
        private void SafeCopyGauge(string oldDir, string newDir)
        {
            try
            {
                if (!Directory.Exists(oldDir))
                    return;

                if (Directory.Exists(newDir))
                    return;

                Trace.WriteLine("Copying old gauge from '" + oldDir + "' to '" + newDir + "'...");
                Directory.CreateDirectory(newDir);
                GaugeManager.CopyGaugeFiles(oldDir, newDir);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error copying gauge from '" + oldDir + "' to '" + newDir + "': " + ex);
            }
        }

        /// <summary>
        /// Unlike the other helpers, this does not check that the source exists. Its only caller
        /// passes folders obtained from GetDirectories.
        /// </summary>
        private void SafeCopyTemplate(string oldDir, string newDir)
        {
            try
            {
                var oldDirInfo = new DirectoryInfo(oldDir);
                var newDirInfo = new DirectoryInfo(newDir);

                if (newDirInfo.Exists)
                    return;

                Trace.WriteLine("Copying old project template from '" + oldDir + "' to '" + newDir + "'...");
                // The recursive copy is done by ProjectManager.CopyAll into the new template
                // folder.
                ProjectManager.CopyAll(oldDirInfo, newDirInfo);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error copying project template from '" + oldDir + "' to '" + newDir + "': " + ex);
            }
        }

        /// <summary>
        /// Migrates three settings files, the top-level *.xml data profiles, each gauge subfolder
        /// and each template subfolder from one old root into DataDirectory. A missing old root or
        /// category folder is skipped.
        /// </summary>
        private void CopyOldDataFiles(string oldDataRoot)
        {
            try
            {
                if (!Directory.Exists(oldDataRoot))
                    return;

                SafeCopyDataFile(Path.Combine(oldDataRoot, "Settings", "Settings.xml"), Path.Combine(ApplicationSettings.Singleton.DataDirectory, "Settings", "Settings.xml"));
                SafeCopyDataFile(Path.Combine(oldDataRoot, "Settings", "CustomDataTypes.xml"), Path.Combine(ApplicationSettings.Singleton.DataDirectory, "Settings", "CustomDataTypes.xml"));
                SafeCopyDataFile(Path.Combine(oldDataRoot, "Settings", "RegistrationInfo.xml"), Path.Combine(ApplicationSettings.Singleton.DataDirectory, "Settings", "RegistrationInfo.xml"));

                string newDataProfilesDir = Path.Combine(ApplicationSettings.Singleton.DataDirectory, "DataProfiles");
                var oldDataProfilesDirInfo = new DirectoryInfo(Path.Combine(oldDataRoot, "DataProfiles"));
                if (oldDataProfilesDirInfo.Exists)
                {
                    // Only files directly in DataProfiles that match *.xml are copied; subfolders
                    // are not searched.
                    foreach (FileInfo oldDataProfileFile in oldDataProfilesDirInfo.GetFiles("*.xml"))
                    {
                        SafeCopyDataFile(oldDataProfileFile.FullName, Path.Combine(newDataProfilesDir, oldDataProfileFile.Name));
                    }
                }

                string newGaugesDir = Path.Combine(ApplicationSettings.Singleton.DataDirectory, Gauge.GaugesRootDir);
                var oldGaugesDirInfo = new DirectoryInfo(Path.Combine(oldDataRoot, Gauge.GaugesRootDir));
                if (oldGaugesDirInfo.Exists)
                {
                    foreach (DirectoryInfo oldGaugeDir in oldGaugesDirInfo.GetDirectories())
                    {
                        SafeCopyGauge(oldGaugeDir.FullName, Path.Combine(newGaugesDir, oldGaugeDir.Name));
                    }
                }

                string newTemplatesDir = Path.Combine(ApplicationSettings.Singleton.DataDirectory, "Templates");
                var oldTemplatesDirInfo = new DirectoryInfo(Path.Combine(oldDataRoot, "Templates"));
                if (oldTemplatesDirInfo.Exists)
                {
                    foreach (DirectoryInfo oldTemplateDir in oldTemplatesDirInfo.GetDirectories())
                    {
                        SafeCopyTemplate(oldTemplateDir.FullName, Path.Combine(newTemplatesDir, oldTemplateDir.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches enumeration errors, such as an unreadable folder, that occur outside the
                // per-item helpers; the remaining categories for this root are then skipped.
                Trace.WriteLine("Error copy old data files from '" + oldDataRoot + "': " + ex);
            }
        }
    }
}
