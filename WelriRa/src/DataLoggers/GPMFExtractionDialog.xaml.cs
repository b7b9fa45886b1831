/*
 * Checks a video for an embedded telemetry stream, and runs an external extraction tool that
 * writes that stream to a CSV file while a progress dialog is shown. The static probe scans
 * ffmpeg's stream listing and is independent of the dialog. On first activation the dialog deletes
 * any old CSV. A worker thread then starts the tool, posts each output line to the UI thread for
 * the progress bar, and finally posts the done callback. Closing before that point is turned into
 * a cancel that kills the tool. The dialog closes itself once the done callback runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using WelriRa.Settings;

namespace WelriRa.DataLoggers {
    /// <summary>
    /// Interaction logic for GPMFExtractionDialog.xaml
    /// </summary>
    public partial class GPMFExtractionDialog : Window {
        private bool cancelled;
        private bool activatedAtLeastOnce;
        private FileInfo videoFileInfo;
        private string extractionDir;
        private string csvFilename;
        private Thread extractionThread;
        private Process dataToolProcess;
        private bool successfulExtraction;
        private double videoDurationSecs;
        private bool extractionDone;

        public static bool VideoHasGPMFData(string videoFilename) {
            bool foundGPMFData = false;

            try {
                // Given only -i, ffmpeg prints the input's stream listing to standard error, which
                // is why that stream, not standard output, is scanned.
                using( var proc = new Process() ) {
                    proc.StartInfo.FileName = ApplicationSettings.Singleton.FFMpegPath;
                    proc.StartInfo.Arguments = $"-i \"{videoFilename}\"";
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardInput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;

                    proc.Start();

                    using( StreamReader sr = proc.StandardError ) {
                        string line;
                        while( ( line = sr.ReadLine() ) != null ) {
                            if( line.Contains( "GoPro MET" ) ) {
                                foundGPMFData = true; // Notice that DataTool also requires a GPS stream, but we don't check for that here
                                break;
                            }
                        }
                    }
                }
            } catch( Exception ex ) {
                // Any failure to start or read the process is reported, and the method returns
                // false.
                MessageBox.Show( $"Error looking for data in '{videoFilename}':\n{ex.Message}" );
            }

            return foundGPMFData;
        }

        public delegate void DataToolLineDelegate( string line );
        public delegate void DataToolDoneDelegate();

        public GPMFExtractionDialog( string videoFilename, string extractionDir ) {
            InitializeComponent();
            videoFileInfo = new FileInfo( videoFilename );

            this.extractionDir = extractionDir;
            // Only the text after the last dot is replaced, so clip.v2.mp4 becomes clip.v2.csv
            // inside extractionDir.
            csvFilename = Path.Combine( this.extractionDir, videoFileInfo.Name.Remove( videoFileInfo.Name.LastIndexOf( '.' ) ) + @".csv" );
        }

        public string CsvFilename {
            get {
                return csvFilename;
            }
        }

        protected override void OnActivated( EventArgs e ) {
            base.OnActivated( e );
            if( !activatedAtLeastOnce ) {
                activatedAtLeastOnce = true;

                // Removing an earlier CSV matters because success is later judged by the file
                // existing after the tool exits.
                if( File.Exists( csvFilename ) ) {
                    File.Delete( csvFilename );
                }

                extractionThread = new Thread( new ThreadStart( ExtractionThreadProc ) );
                extractionThread.Name = "GPMF Extraction Thread";
                extractionThread.Start();
            }
        }


        protected override void OnClosing( System.ComponentModel.CancelEventArgs e ) {
            // While the worker is running the close is refused and turned into a cancel. A further
            // close request during the cancel is refused again without repeating it.
            if( !extractionDone && extractionThread != null ) {
                // The done callback closes the window once the extraction has stopped.
                e.Cancel = true;
                if( !cancelled ) {
                    OnCancel( this, null );
                }
                return;
            }
            base.OnClosing( e );
        }

        public void OnCancel( object sender, RoutedEventArgs a ) {
            try {
                // Killing the tool ends its standard output, which lets the worker's read loop
                // finish so the Join below can return.
                if( dataToolProcess != null ) {
                    if( !dataToolProcess.HasExited ) {
                        try {
                            dataToolProcess.Kill();
                        } catch( Exception ex ) {
                            System.Diagnostics.Trace.WriteLine( @"Error killing DataTool process: " + ex );
                        }
                    }
                    dataToolProcess.Dispose();
                }

                cancelled = true;

            } catch( Exception ) {
            }

            try {
                // Join blocks the UI thread until the worker ends. It does not wait on the
                // worker's UI work, because the worker reaches the UI thread only through
                // BeginInvoke. The posted done callback therefore runs after this method returns.
                extractionThread.Join();
            } catch( Exception ) {
            }
        }
        public void OnDataToolLine( string line ) {
            // Examples:
            // Progress:1.5
            // W\GOPR3184.MP4: extracted 1.500 MB GPMF data.
            // W\GOPR3184.MP4: extracted 1.512 MB GPS data.
            // W\GOPR3184.MP4: processed 1.500 MB of video data.
            // MSG: Header written to X:\GOPR4111.csv.
            // MSG: Data written to X:\GOPR4111.csv.

            if( line.StartsWith( @"Progress" ) ) {
                // For Progress:42.6 the split gives two tokens and the bar is set to 43. Lines of
                // any other form leave the bar unchanged.
                string[] tokens = line.Split( new char[] { ':' } );
                if( tokens.Length == 2 ) {
                    float progress = 0.0f;
                    if( float.TryParse( tokens[ 1 ], out progress ) ) {
                        progressBar.Value = (int) Math.Round( progress );
                    }
                }
            }
        }

        public void OnDataToolDone() {
            // Set before closing so that OnClosing lets this close through instead of treating it
            // as a cancel.
            extractionDone = true;
            if( cancelled == false && successfulExtraction == false ) {
                MessageBox.Show( "Data extraction failed.", "Data Extraction Failed" );
            }
            // Setting DialogResult requires the dialog to have been opened with ShowDialog. A
            // cancelled or failed run yields false.
            DialogResult = cancelled == false && successfulExtraction == true;
            if( DialogResult == true ) {
                progressBar.Value = 100;
            }

            Close();
        }


        private void ExtractionThreadProc() {
            try {
                dataToolProcess = new Process();
                dataToolProcess.StartInfo.FileName = ApplicationSettings.Singleton.DataToolPath;
                dataToolProcess.StartInfo.RedirectStandardOutput = true;
                dataToolProcess.StartInfo.RedirectStandardInput = true;
                dataToolProcess.StartInfo.RedirectStandardError = true;
                dataToolProcess.StartInfo.UseShellExecute = false;
                dataToolProcess.StartInfo.CreateNoWindow = true;
                // Both paths are quoted, so paths containing spaces stay single arguments.
                dataToolProcess.StartInfo.Arguments = $"\"{videoFileInfo.FullName}\" -r 20 -p -o \"{csvFilename}\"";

                dataToolProcess.Start();

                // Standard output is read to its end before WaitForExit. Each line is posted
                // rather than handled here because the progress bar may only be touched on the UI
                // thread.
                using( StreamReader sr = dataToolProcess.StandardOutput ) {
                    string line;
                    while( (line = sr.ReadLine() ) != null ) {
                        Dispatcher.BeginInvoke( new DataToolLineDelegate( OnDataToolLine ), line );
                    }
                }

                int exitCode = -1;
                try {
                    dataToolProcess.WaitForExit();
                    exitCode = dataToolProcess.ExitCode; // Might throw via: Process has not exited
                } catch( Exception ex ) {
                }

                // Success needs both a zero exit code and the CSV on disk. Any exception while
                // waiting leaves exitCode at -1.
                if( exitCode == 0 ) {
                    FileInfo csvFi = new FileInfo( csvFilename );
                    if( csvFi.Exists ) {
                        successfulExtraction = true;
                    }
                }
            } catch( Exception ex ) {
                MessageBox.Show( $"Error extracting data:\nFrom: '{videoFileInfo.FullName}'\nTo: '{csvFilename}:\n{ex.Message}" );
            }
            
            // Reached after both a normal run and a caught exception, so the dialog gets its done
            // callback and closes.
            Dispatcher.BeginInvoke( new DataToolDoneDelegate( OnDataToolDone ) );
        }
    }
}
