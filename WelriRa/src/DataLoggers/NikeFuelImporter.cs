/*
 * Converts a comma-separated activity log into a three-column CSV: elapsed seconds, points gained
 * on that line, and running points total. Each line whose time field parses is measured from the
 * first such line, and lines that fail to parse are skipped. Returns the new CSV path in destDir,
 * or null after showing an error. The wait cursor is shown only while the work runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using WelriRa.Settings;

namespace WelriRa.DataLoggers {
    class NikeFuelImporter {
        public static string ConvertNikeFuelFileToCSV( FileInfo fuelFi, string destDir ) {
            string csvFileName = Path.Combine( destDir, fuelFi.Name.Remove( fuelFi.Name.LastIndexOf( '.' ) ) + @".csv" );

            try {
                Mouse.OverrideCursor = Cursors.Wait;

                // The second argument, false, overwrites any existing CSV of the same name rather
                // than appending to it.
                using( StreamWriter sw = new StreamWriter( csvFileName, false ) ) {
                    sw.WriteLine( @"LanvaVan NikeFuel CSV File" );
                    sw.WriteLine( @"Time,NikeFuel,Total" );

                    using( StreamReader sr = new StreamReader( fuelFi.FullName ) ) {
                        double nikeFuelTotal = 0;
                        long startMilliseconds = -1;
                        string line = null;

                        char[] commas = new char[] { ',' };

                        // Sleep,1451898367091,1451898367091,41924,0,0,0
                        // Sleep,1451921337912,1451921337912,20216,0
                        // Active,1451953276735,1451953276735,46568,0

                        while( ( line = sr.ReadLine() ) != null ) {
                            string[] tokens = line.Split( commas );


                            // Field 1 of the sample lines above is the time in milliseconds;
                            // the seconds column counts from the first line's time.
                            long milliseconds = 0;
                            // More than three fields are needed because field 3 holds the points
                            // value. A line whose time parses but whose points do not still fixes
                            // the start time if it comes first.
                            if( tokens.Length > 3 && long.TryParse( tokens[ 1 ], out milliseconds ) == true ) {
                                if( startMilliseconds < 0 ) {
                                    startMilliseconds = milliseconds;
                                }
                                long millisecondsFromStart = milliseconds - startMilliseconds;
                                double nikeFuel = 0;
                                if( double.TryParse( tokens[ 3 ], out nikeFuel ) == true ) {
                                    // The raw points field is divided by 10000. With the sample
                                    // lines, 41924 becomes 4.1924, and the next line's 20216
                                    // becomes 2.0216, giving a delta of -2.1708.
                                    nikeFuel /= 10000;

                                    double nikeFuelDelta = nikeFuel - nikeFuelTotal;
                                    nikeFuelTotal = nikeFuel;

                                    // Integer division truncates, so 1999 ms from the start is
                                    // written as 1.
                                    long seconds = millisecondsFromStart / 1000;

                                    sw.WriteLine( seconds + @"," + nikeFuelDelta.ToString( CultureInfo.InvariantCulture ) + ',' + nikeFuel.ToString( CultureInfo.InvariantCulture ) );
                                }
                            }
                        }
                    }
                }

            } catch( Exception ex ) {
                Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show( @"Error converting NikeFuel file to CSV: " + ex.Message, "Conversion Error" );
                csvFileName = null;
            } finally {
                Mouse.OverrideCursor = null;
            }

            return csvFileName;
        }
    }
}
