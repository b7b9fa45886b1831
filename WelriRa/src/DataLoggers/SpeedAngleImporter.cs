/*
 * Converts a comma-separated lap-timing log with leading comment lines into a CSV of time,
 * position, speed, angles, acceleration, lap, distance and bearing. Comment lines beginning with #
 * or ; are skipped, and a #D= line supplies the start time; the first other line starts the data.
 * Each data row of eleven fields yields two output rows 0.05 s apart, and input rows are taken to
 * be 0.1 s apart. Returns the CSV path, or null after showing an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using WelriRa.Settings;

namespace WelriRa.DataLoggers {
    class SpeedAngleImporter {
        public static string ConvertSAFileToCSV( FileInfo saFi, string destDir ) {
            string csvFileName = Path.Combine( destDir, saFi.Name.Remove( saFi.Name.LastIndexOf( '.' ) ) + @".csv" );

            try {
                Mouse.OverrideCursor = Cursors.Wait;

                using( StreamWriter sw = new StreamWriter( csvFileName, false ) ) {
                    sw.WriteLine( @"LanvaVan SpeedAngle CSV File" );
                    sw.WriteLine( @"Time,Latitude,Longitude,Speed,Angle,MaxAngle,AccelGs,Lap,Distance,Bearing" );

                    using( StreamReader sr = new StreamReader( saFi.FullName ) ) {
                        bool foundDataLine = false;
                        string line = null;

                        // Fallback start time for when no #D= line parses. It is already UTC,
                        // while a parsed time is treated as local and converted to UTC on output.
                        DateTime startTime = DateTime.Now.ToUniversalTime();

                        while( ( line = sr.ReadLine() ) != null ) {
                            // The first non-comment line ends this loop and is kept in line. That
                            // is why the data loop below is a do-while, which processes that line
                            // before reading more.
                            if( line.StartsWith( @"#" ) == false && line.StartsWith( @";" ) == false ) {
                                foundDataLine = true;
                                break;
                            } else if( line.StartsWith( @"#D=" ) ) {
                                // #D=01.15.2016 10:06:12           or          #D=2016/01/25 11:08:15
                                string[] tokens = line.Split( new char[] { '=' } );
                                if( tokens.Length >= 2 ) {
                                    // A failed parse keeps the current time set above.
                                    DateTime parsedTime;
                                    // If several #D= lines parse, the last one before the data
                                    // wins.
                                    if( DateTime.TryParse( tokens[1], Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out parsedTime ) ) {
                                        startTime = parsedTime;
                                    }
                                }
                            }
                        }

                        if( foundDataLine == false ) {
                            // A file with only comment lines, or an empty file, is reported as an
                            // error and produces null.
                            throw new Exception( "Did not find any data lines!" );
                        }

                        double timeSecs = 0;
                        int lap = 0;

                        char[] commaDelimiter = new char[] { ',' };

                        // 168.08,47.199951,-113.331587,2,0.0,0.0,1.70,+255,0,0.02,E
                        do {
                            string[] tokens = line.Split( commaDelimiter );
                            // Rows without exactly eleven fields write nothing but still advance
                            // the time by 0.1 s.
                            if( tokens.Length == 11 ) {
                                string distance = tokens[ 0 ].Trim();
                                string latitude = tokens[ 1 ].Trim();
                                string longitude = tokens[ 2 ].Trim();
                                string speed = tokens[ 3 ].Trim();
                                string angle = tokens[ 4 ].Trim();
                                string maxAngle = tokens[ 5 ].Trim();
                                string accelGs = tokens[ 6 ].Trim();
                                string bearing = tokens[ 7 ].Trim();
                                string lapTag = tokens[ 10 ].Trim();

                                // A bearing of -255 is written as an empty cell. Any other value,
                                // such as +255, is copied as text.
                                if( bearing.Equals( @"-255" ) ) {
                                    bearing = @"";
                                }

                                // A row tagged F advances the lap before its rows are written, so
                                // that row already carries the new lap number.
                                if( lapTag.Equals( @"F", StringComparison.CurrentCultureIgnoreCase ) ) {
                                    lap++;
                                }

                                double angleValue, maxAngleValue;

                                // Both angles must parse or the row is dropped. Each is divided by
                                // 80 and multiplied by 1.5, so a raw 80 becomes 1.5 and 0.0 stays
                                // 0.
                                if( double.TryParse( angle, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out angleValue ) && double.TryParse( maxAngle, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out maxAngleValue ) ) {
                                    angleValue = angleValue / 80 * 1.5;
                                    maxAngleValue = maxAngleValue / 80 * 1.5;

                                    // Both rows follow the header order; the second holds speed and
                                    // max angle 0.05 s later.
                                    sw.WriteLine( startTime.AddSeconds( timeSecs ).ToUniversalTime().ToString( @"yyyy/MM/dd HH:mm:ss.fff" ) + ',' +
                                                  latitude + ',' +
                                                  longitude + ",," +
                                                  angleValue.ToString( CultureInfo.InvariantCulture ) + ",," +
                                                  accelGs + ',' +
                                                  lap + ',' +
                                                  distance + ',' +
                                                  bearing );

                                    // This row leaves latitude, longitude, angle, acceleration,
                                    // distance and bearing empty, so those values are not
                                    // repeated.
                                    sw.WriteLine( startTime.AddSeconds( timeSecs + 0.05 ).ToUniversalTime().ToString( @"yyyy/MM/dd HH:mm:ss.fff" ) +
                                                  ",,," +
                                                  speed +
                                                  ",," +
                                                  maxAngleValue.ToString( CultureInfo.InvariantCulture ) + ",," +
                                                  lap + ",," );
                                }
                            }

                            // With this 0.1 s step, the third data line is stamped 0.2 s after the
                            // start and its second row 0.25 s after.
                            timeSecs += 0.1; // Assumes 10Hz DataLogger

                            line = sr.ReadLine();
                        } while( line != null );
                    }
                }
            } catch( Exception ex ) {
                Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show( @"Error converting SpeedAngle file to CSV: " + ex.Message, "Conversion Error" );
                csvFileName = null;
            } finally {
                Mouse.OverrideCursor = null;
            }

            return csvFileName;
        }

    }
}
