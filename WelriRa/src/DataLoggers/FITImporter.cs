using System;
using System.Collections.Generic;

using System.IO;


using System.Diagnostics;

using WelriRa.Settings;

namespace WelriRa.DataLoggers
{
    /// <summary>
    /// Runs the external converter as a child process and returns the expected CSV path. The path
    /// is returned whenever the process ran, even if the tool exited with a nonzero code, so the
    /// caller may get a path to a file that was never written.
    /// </summary>
    class FITImporter
    {
        /// <summary>
        /// Invokes FIT2LanvaVanCSV to convert a FIT file to a LanvaVan CSV file
        /// </summary>
        /// <param name="fitFi">the FIT file</param>
        /// <param name="destDir">the destination directory to write the CSV file</param>
        public static string ConvertFITFileToCSV(FileInfo fitFi, string destDir)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // The CSV keeps the FIT file's name with its last extension swapped for ".csv". A
                // name with no dot gives LastIndexOf -1, Remove throws, and the catch below
                // reports it.
                string csvPath = System.IO.Path.Combine(destDir, fitFi.Name.Remove(fitFi.Name.LastIndexOf('.')) + ".csv");
                // The old CSV is deleted first so a stale file can't be mistaken for fresh output
                // if the tool fails to write one.
                if (File.Exists(csvPath))
                    File.Delete(csvPath);

                using (Process p = new Process())
                {
                    p.StartInfo.FileName = ApplicationSettings.Singleton.FIT2LanvaVanCSVPath;
                    p.StartInfo.RedirectStandardOutput = true;
                    // Stdin is redirected but never written or closed, so the tool can never block
                    // waiting on console input from this process.
                    p.StartInfo.RedirectStandardInput = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;

                    // Both paths are quoted so spaces in either one don't split the argument list.
                    p.StartInfo.Arguments = "\"" + fitFi.FullName + "\" \"" + csvPath + "\"";

                    Trace.WriteLine("Launching FIT2LanvaVanCSV with args '" + p.StartInfo.Arguments + "'");

                    p.Start();

                    // Have to read the standard output in order to have the code not deadlock (!!!)
                    // I'm not sure why this is, but it seems that the StreamReader, when it sees the
                    // command-line version of FIT2LanvaVanCSV continue to wait, it provokes the error.
                    // I think this may have something to do with how stdin/stdout from a command-line
                    // tool in Windows are redirected.
                    using (System.IO.StreamReader reader = p.StandardOutput)
                    {
                        // Drains stdout until end of stream, which arrives only when the tool
                        // closes its output. Every line goes to the trace log for diagnosis.
                        for (; ; )
                        {
                            string line = reader.ReadLine();

                            if (line == null)
                            {
                                Trace.WriteLine("FIT2LanvaVanCSV must be done, got a null line of text.");
                                break;
                            }
                            else
                                Trace.WriteLine("FIT2LanvaVanCSV output: '" + line + "'");
                        }
                    }

                    // -1 stands for "unknown" if the exit code can't be read, for instance because
                    // the process has not exited yet. It is then logged as an error result.
                    int exitCode = -1;

                    try
                    {
                        exitCode = p.ExitCode;
                    }
                    catch (Exception)
                    {
                    }

                    if (exitCode != 0)
                        Trace.WriteLine("Extraction finished but we got a FIT2LanvaVanCSV error result = " + exitCode);
                    else
                        Trace.WriteLine("Extraction succeeded!");

                    return csvPath;
                }
            }
            catch (Exception ex)
            {
                // The cursor is reset before the message box so the user doesn't see a wait cursor
                // over the error dialog. The finally block resets it again harmlessly.
                System.Windows.Input.Mouse.OverrideCursor = null;

                Trace.WriteLine("Error converting FIT file to LanvaVan CSV: " + ex);

                LanvaVanMessageBox.Show("Error converting FIT file to LanvaVan CSV:\n" + ex.Message,
                                        "FIT Conversion Error");
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }

            // Reached only after an exception, so null always means the conversion did not run.
            return null;
        }
    }
}
