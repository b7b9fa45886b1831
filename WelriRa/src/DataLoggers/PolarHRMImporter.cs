/*
 * Converts a heart-rate monitor export, made of key=value header lines and bracketed sections,
 * into a CSV of timestamp, lap, speed, altitude, heart rate, cadence and power. A first pass over
 * the header reads the file version, start date and time, sampling interval, which data columns
 * are present, and the metric flag. It also collects cumulative lap times from the [inttimes]
 * section, and stops at [hrdata]. The second pass reads each tab-separated sample row, assigns its
 * values to the enabled fields in enum order, and writes one CSV row per sample, advancing the
 * timestamp by the interval. Returns the CSV path, or null after showing an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using WelriRa.Settings;

namespace WelriRa.DataLoggers {
    class PolarHRMImporter {
        /// <summary>
        /// The order here is the order in which enabled values are taken from each sample row.
        /// COUNT only sizes the arrays.
        /// </summary>
        enum DataFields { HRM, SPEED, CADENCE, ALTITUDE, POWER, POWER_BALANCE, POWER_INDEX, AIR_PRESSURE, COUNT };
        public static string ConvertHRMFileToCSV( FileInfo hrmFi, string destDir ) {
            string csvFileName = Path.Combine( destDir, hrmFi.Name.Remove( hrmFi.Name.LastIndexOf( '.' ) ) + @".csv" );

            try {
                Mouse.OverrideCursor = Cursors.Wait;

                using( StreamWriter sw = new StreamWriter( csvFileName, false ) ) {
                    sw.WriteLine( @"LanvaVan Polar CSV File" );
                    sw.WriteLine( @"Time,Lap,Speed,Altitude,HeartRate,Cadence,Watts" );

                    using( StreamReader sr = new StreamReader( hrmFi.FullName ) ) {
                        int logIntervalSecs = 1;

                        bool bMetric = false;
                        bool[] bFields = new bool[ (int) DataFields.COUNT ];

                        // Heart rate is always on, so it always takes the first value of each row.
                        // The other flags start off until a mode or smode line sets them.
                        bFields[ (int) DataFields.HRM ] = true;

                        char[] equalsDelimiter = new char[] { '=' };
                        char[] tabDelimiter = new char[] { '\t' };

                        // Fallback timestamp for when the header has no date or start time. A date
                        // line and a start time line each replace only their own part.
                        DateTime startTime = DateTime.Now.ToUniversalTime();
                        int altitudeRatio = 1;

                        List<TimeSpan> lapTimes = new List<TimeSpan>();

                        string line = null;
                        while( ( line = sr.ReadLine() ) != null ) {
                            // Header keys are trimmed and compared in lowercase, so Interval= and
                            // interval= both match.
                            line = line.Trim().ToLower();

                            if( line.StartsWith( @"version=" ) ) {
                                string[] tokens = line.Split( equalsDelimiter );
                                if( tokens.Length >= 2 ) {
                                    if( tokens[ 1 ].Equals( @"102" ) ) {
                                        // For version 102, altitude values are multiplied by 10 on
                                        // output. Every other version keeps a factor of 1.
                                        altitudeRatio = 10;
                                    }

                                }
                            } else if( line.StartsWith( @"date=" ) ) {
                                string[] tokens = line.Split( equalsDelimiter );
                                if( tokens.Length >= 2 ) {
                                    DateTime date = DateTime.MinValue;
                                    if( DateTime.TryParseExact( tokens[ 1 ], @"yyyyMMdd", Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.None, out date ) ) {
                                        // The date keeps the hours through milliseconds already in
                                        // startTime, so the date and start time lines may appear
                                        // in either order.
                                        startTime = new DateTime( date.Year, date.Month, date.Day, startTime.Hour, startTime.Minute, startTime.Second, startTime.Millisecond );
                                    }
                                }
                            } else if( line.StartsWith( @"starttime=" ) ) {
                                string[] tokens = line.Split( equalsDelimiter );
                                if( tokens.Length >= 2 ) {
                                    DateTime time = DateTime.MinValue;
                                    // The format needs exactly one fraction digit, so 08:30:15.5
                                    // parses to 08:30:15.500. A value without the fraction fails
                                    // and keeps the previous time.
                                    if( DateTime.TryParseExact( tokens[ 1 ], @"HH:mm:ss.f", Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.None, out time ) ) {
                                        startTime = new DateTime( startTime.Year, startTime.Month, startTime.Day, time.Hour, time.Minute, time.Second, time.Millisecond );
                                    }
                                }
                            } else if( line.StartsWith( @"interval=" ) ) {
                                string[] tokens = line.Split( equalsDelimiter );
                                if( tokens.Length >= 2 ) {
                                    int.TryParse( tokens[ 1 ], out logIntervalSecs );         // Samples usually come in every half second for CSs and 1 second for F4s
                                }
                            } else if( line.StartsWith( @"mode=" ) ) {
                                string[] tokens = line.Split( equalsDelimiter );
                                if( tokens.Length >= 2 ) {
                                    // Left ticker values
                                    // Pos. | Value
                                    // 1    | HRM in less than in more than
                                    // 2    | speed-mode: SPD (2x SPD + DST when no pace recording) pace-mode: pace
                                    // 3    | CAD
                                    // 4    | ALT

                                    string mode1Value = tokens[ 1 ].Trim();
                                    // Mode needs at least three characters. The first picks
                                    // cadence (0) or altitude (1) as the extra column, and the
                                    // third sets metric. A later smode line overwrites these
                                    // flags.
                                    if( mode1Value.Length >= 3 ) {
                                        // Right ticker values
                                        if( mode1Value[ 0 ] == '0' ) {
                                            bFields[ (int) DataFields.CADENCE ] = true;
                                        } else if( mode1Value[ 0 ] == '1' ) {
                                            bFields[ (int) DataFields.ALTITUDE ] = true;
                                        }
                                        bMetric = mode1Value[ 2 ] == '0'; // 0 = metric, 1 = imperial
                                    }
                                }
                            } else if( line.StartsWith( @"smode=" ) ) {
                                // smode=1011110100000000
                                //
                                // "speed mode", 16-bits configuring what is available under "speed view" of the Multisport app. "one" value corresponds to visible view item.
                                // Pos. | Value 
                                // 1	| Speed(zero only recommended)
                                // 2	| Total distance when recording a speed function   <------- Polar V800 + FT60
                                // 3	| Bicycle-cadence in speed mode                    <------- ?
                                // 4	| ALT
                                // 5	| Climb rate (-)
                                // 6	| Lap distances (only on multisport exercise)
                                // 7	| ???
                                // 8	| Metric(0) / Imperial(1)
                                // 9	| ???
                                // 10	| ???
                                // 11	| Bicycle-power-in-speed-mode (-)
                                // 12	| Bicycle-power-balance-in-speed-mode (-)
                                // 13	| Bicycle-power-pedalling-index (-)
                                // 14	| ???
                                // 15	| Lap-value-in-watts (-)
                                // 16	| ???

                                // ref: http://www.polar.net/fi-en/support/Suunto_Ambit_Running
                                // ref: http://www.itcompatible.com/hardware/monitors/polar_hrm_truthfacts.html

                                string[] tokens = line.Split( equalsDelimiter );
                                if( tokens.Length >= 2 ) {
                                    string modeValues = tokens[ 1 ];
                                    // Characters 0 to 5 set speed, cadence, altitude, power,
                                    // balance and index in that order. Character 7 sets the unit
                                    // system, and character 8, when present, sets air pressure;
                                    // character 6 is not read. For example, 11100000 enables
                                    // speed, cadence and altitude and selects metric.
                                    if( modeValues.Length >= 8 ) {
                                        bFields[ (int) DataFields.SPEED ] = modeValues[ 0 ] == '1';
                                        bFields[ (int) DataFields.CADENCE ] = modeValues[ 1 ] == '1';
                                        bFields[ (int) DataFields.ALTITUDE ] = modeValues[ 2 ] == '1';
                                        bFields[ (int) DataFields.POWER ] = modeValues[ 3 ] == '1';
                                        bFields[ (int) DataFields.POWER_BALANCE ] = modeValues[ 4 ] == '1';
                                        bFields[ (int) DataFields.POWER_INDEX ] = modeValues[ 5 ] == '1';
                                        bMetric = modeValues[ 7 ] == '0';
                                        if( modeValues.Length >= 9 ) {
                                            bFields[ (int) DataFields.AIR_PRESSURE ] = modeValues[ 8 ] == '1';
                                        }
                                    }
                                }
                            } else if( line.StartsWith( @"[inttimes]" ) ) {
                                // Each lap entry is a line whose first tab-separated value parses
                                // as a TimeSpan, followed by four lines that are skipped. The
                                // first line whose first value does not parse, such as a blank
                                // line, ends the section.
                                for(;;) {
                                    line = sr.ReadLine();
                                    if( line == null ) {
                                        break;
                                    }
                                    line = line.Trim();

                                    string[] values = line.Split( tabDelimiter );
                                    if( values.Length < 1 ) {
                                        break;
                                    }

                                    TimeSpan lapTime;
                                    if( TimeSpan.TryParse( values[ 0 ].Trim(), out lapTime ) == false ) {
                                        break;
                                    }

                                    lapTimes.Add( lapTime );

                                    for(int i = 0; i < 4; i++ ) {
                                        line = sr.ReadLine();       // Skip HR values.
                                        if( line == null ) {
                                            break;
                                        }
                                    }
                                }

                            } else if( line.StartsWith( @"[hrdata]" ) ) {
                                // Everything after [hrdata] is sample data, handled by the loop
                                // below.
                                break;
                            }
                        }

                        DateTime currentTime = startTime;
                        int lapIndex = 0;

                        // 238  1.78 125 157 107  98  90  39 146 -255 F
                        while( ( line = sr.ReadLine() ) != null ) {
                            line = line.Trim();

                            string[] values = line.Split( tabDelimiter );

                            // Values appear in order.
                            double[] logValues = new double[ (int) DataFields.COUNT ];
                            int valueIndex = 0;
                            for( int i = 0; i < (int) DataFields.COUNT; i++ ) {
                                logValues[ i ] = double.NaN;

                                if( bFields[ i ] == true ) {
                                    if( valueIndex < values.Length ) {
                                        // A value that is present but unparsable becomes 0, since
                                        // TryParse writes 0 on failure. Disabled fields, and
                                        // enabled ones beyond the row's length, stay NaN and leave
                                        // empty cells.
                                        double.TryParse( values[ valueIndex++ ], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out logValues[ i ] );
                                    }
                                }
                            }

                            // Lap times are cumulative from the start. lapIndex advances by at
                            // most one lap per row, once elapsed time passes the current lap's
                            // time. With a 1 s interval and a first lap of 00:00:02, the rows at
                            // 0, 1 and 2 s get lap 0 and the row at 3 s gets lap 1.
                            if( lapTimes.Count > lapIndex ) {
                                if( currentTime - startTime > lapTimes[ lapIndex ] ) {
                                    lapIndex++;
                                }
                            }

                            // Every row has seven cells in header order, and a missing value
                            // leaves its cell empty between commas.
                            sw.Write( currentTime.ToString( @"yyyy/MM/dd HH:mm:ss.fff" ) );
                            sw.Write( ',' );
                            sw.Write( lapIndex );
                            sw.Write( ',' );
                            if( double.IsNaN( logValues[ (int) DataFields.SPEED ] ) == false ) {
                                // Imperial speed is converted with 1.60934 (miles to kilometres),
                                // then every speed is divided by 10. A raw 250 gives 25 when
                                // metric, or 40.2335 when imperial.
                                sw.Write( ( ( bMetric == true ? logValues[ (int) DataFields.SPEED ] : logValues[ (int) DataFields.SPEED ] * 1.60934 ) / 10.0 ).ToString( System.Globalization.CultureInfo.InvariantCulture ) );
                            }
                            sw.Write( ',' );
                            if( double.IsNaN( logValues[ (int) DataFields.ALTITUDE ] ) == false ) {
                                // Imperial altitude is converted with 0.3048 (feet to metres) and
                                // then scaled by altitudeRatio. A raw imperial 43 under version
                                // 102 gives 131.064.
                                sw.Write( ( ( bMetric == true ? logValues[ (int) DataFields.ALTITUDE ] : logValues[ (int) DataFields.ALTITUDE ] * 0.3048 ) * altitudeRatio ).ToString( System.Globalization.CultureInfo.InvariantCulture ) );
                            }
                            sw.Write( ',' );
                            if( double.IsNaN( logValues[ (int) DataFields.HRM ] ) == false ) {
                                sw.Write( logValues[ (int) DataFields.HRM ] );
                            }
                            sw.Write( ',' );
                            if( double.IsNaN( logValues[ (int) DataFields.CADENCE ] ) == false ) {
                                sw.Write( logValues[ (int) DataFields.CADENCE ] );
                            }
                            sw.Write( ',' );
                            if( double.IsNaN( logValues[ (int) DataFields.POWER ] ) == false ) {
                                sw.Write( logValues[ (int) DataFields.POWER ] );
                            }
                            sw.WriteLine();

                            // Each row is placed logIntervalSecs after the previous one, counting
                            // from the header's start time.
                            currentTime = currentTime.AddSeconds( logIntervalSecs );
                        }
                    }
                }

            } catch( Exception ex ) {
                Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show( @"Error converting Polar HRM file to CSV: " + ex.Message, "Conversion Error" );
                csvFileName = null;
            } finally {
                Mouse.OverrideCursor = null;
            }

            return csvFileName;
        }
    }
}
