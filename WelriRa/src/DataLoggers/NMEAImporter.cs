using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Globalization;

namespace WelriRa.DataLoggers {
    /// <summary>
    /// Converts NMEA sentence logs into the program's CSV format. It reads RMC and GGA sentences
    /// only and writes one row per distinct time of day.
    /// </summary>
    class NMEAImporter {

        //////////////////////////////////////////////////////////////////////////////////////////
        // Detects if the txt file is a NMEA file
        //////////////////////////////////////////////////////////////////////////////////////////
        public static bool IsTXTFileNMEA(FileInfo txtFi)
        {
            // Look at the first non-empty line
            using (StreamReader reader = new StreamReader(txtFi.FullName)) {
                // Only the first non-blank line decides. An empty or all-blank file is not NMEA.
                // The prefix test ignores case, so '$gp...' also matches.
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!String.IsNullOrEmpty(line)){

                        return line.StartsWith("$GP", StringComparison.CurrentCultureIgnoreCase) ||
                            line.StartsWith("@Sony", StringComparison.CurrentCultureIgnoreCase);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Writes &lt;destDir&gt;/&lt;name&gt;.csv and returns its path, or returns null after
        /// showing an error. isContourGPSData changes only the first header line. startDate
        /// supplies the calendar date, because RMC and GGA times are read here as time of day only.
        /// </summary>
        public static String ConvertNMEAFileToCSV(FileInfo nmeaFi, string destDir, 
            bool isContourGPSData, DateTime? startDate)
        {
            // The extension is cut at the last '.', so 'ride.log.txt' becomes 'ride.log.csv'. A
            // name with no '.' makes Remove throw, and this line runs before the try.
            String csvPath = Path.Combine(destDir, nmeaFi.Name.Remove(nmeaFi.Name.LastIndexOf('.')) + ".csv");

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // false overwrites an existing CSV of the same name.
                using (StreamWriter writer = new StreamWriter(csvPath, false))
                {
                    if (isContourGPSData){
                        writer.WriteLine("LanvaVan ContourGPS CSV File");
                    }else{
                        writer.WriteLine("LanvaVan NMEA CSV File");
                    }

                    writer.WriteLine("Time" + "," + "Latitude" + "," + "Longitude" + "," + "Elevation" + "," + "Speed");

                    using (StreamReader reader = new StreamReader(nmeaFi.FullName))
                    {
                        // These variables store the most recent values for 
                        // each of the values we are interested in.
                        // We print the contents of these variables when the time of day changes.
                        // Each time we print them, we will keep the old result if there is no new results that we can overewrite it with

                        string timeStr = "";
                        string speedStr = "";
                        string latitudeStr = "";
                        string longitudeStr = "";
                        string altitudeStr = "";

                        // Variables for accumulated time storage

                        DateTime? loggerStartTime = null;       // The time from the first NMEA string. In some NMEA strings this is a full timestamp, in some it's just time of day
                        int elapsedDays = 0;                    // Tally to store how many days we have elapsed from the first NMEA string
                        DateTime? previousTime = null;          // The time of day of the last NMEA input

                        String line;
                        char[] delimiters = new char[] { ',' };

                        while ((line = reader.ReadLine()) != null)
                        {
                            //**** First, split it into pieces *****

                            line = line.Trim();
                            if (!line.StartsWith("$"))
                                continue;

                            // Get the index of the checksum
                            int delimiterIndex = line.IndexOf('*');
                            // A line needs '*' followed by at least one character, or there is no
                            // checksum to compare and the line is skipped.
                            if (delimiterIndex < 0 || delimiterIndex >= line.Length - 1)
                                continue;
                            // The checksum covers the characters between '$' and '*', excluding
                            // both.
                            String str = line.Substring(1, delimiterIndex - 1);

                            // Compute the checksum
                            int crc = 0;
                            // This is the XOR of all character codes, compared as two hex digits;
                            // a result of 10 gives '0A'. Convert.ToByte throws on a character
                            // above 255, and that ends the whole conversion.
                            foreach (char c in str)
                                crc ^= Convert.ToByte(c);
                            string crcHexStr = crc.ToString("X2");

                            // Everything after '*' must equal the hex text, so any characters
                            // after the two digits make the line fail.
                            String partialLine = line.Substring(delimiterIndex + 1);

                            // Skip lines whose checksum does not match
                            if (!crcHexStr.Equals(partialLine, StringComparison.CurrentCultureIgnoreCase))
                                continue;

                            // Filter out for only the two data types we are looking for

                            string[] terms = line.Split(delimiters);
                            // EndsWith accepts any talker prefix, such as $GPRMC or $GNRMC.
                            string str1 = terms[0].ToUpper().Trim();
                            if (str1.EndsWith("RMC") && terms.Length >= 10)
                            {
                                timeStr = terms[1].Trim();
                                // HandleTime runs before this sentence's fields are parsed. It may
                                // first write the row for the previous time, and only then are the
                                // new values stored for the current time. An unparseable time
                                // drops the whole sentence.
                                if (!HandleTime(ref timeStr, ref speedStr, ref latitudeStr, ref longitudeStr, ref altitudeStr, startDate,
                                   ref loggerStartTime, ref elapsedDays, ref previousTime, writer))
                                    continue;
                                // A position field that fails to parse leaves the earlier value in
                                // place.
                                ParseLatitude(terms[3].Trim(), terms[4].Trim().ToUpper(), ref latitudeStr);
                                ParseLongitude(terms[5].Trim(), terms[6].Trim().ToUpper(), ref longitudeStr);

                                // Convert knots to km/h
                                string knotStr = terms[7].Trim();
                                double speed = Double.NaN;
                                if (Double.TryParse(knotStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speed))
                                {
                                    // For example, 10 knots gives 18.52 km/h.
                                    speed *= 1.852;     // 1 knot = 1.852 kilometers per hour
                                    speedStr = (speed).ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            // RMC and GGA sentences with the same time of day fill one row: RMC
                            // gives speed and GGA gives altitude.
                            if (str1.EndsWith("GGA") && terms.Length >= 10)
                            {
                                timeStr = terms[1].Trim();
                                if (!HandleTime(ref timeStr, ref speedStr, ref latitudeStr, ref longitudeStr, ref altitudeStr, startDate,
                                   ref loggerStartTime, ref elapsedDays, ref previousTime, writer))
                                    continue;
                                ParseLatitude(terms[2].Trim(), terms[3].Trim().ToUpper(), ref latitudeStr);
                                ParseLongitude(terms[4].Trim(), terms[5].Trim().ToUpper(), ref longitudeStr);

                                // Field 9 is the altitude value; the unit field after it is not
                                // read.
                                string altitudeRawStr = terms[9].Trim();
                                double altitude = Double.NaN;
                                if (Double.TryParse(altitudeRawStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out altitude))
                                {
                                    altitudeStr = altitude.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        // Write the last string
                        if (previousTime.HasValue)
                        {
                            // The final time has no later sentence to flush it. A time earlier
                            // than the first one is taken to be past midnight and moved one day
                            // on.
                            if ((previousTime.Value - loggerStartTime.Value).TotalSeconds < 0)
                            {
                                previousTime = previousTime.Value.AddDays(1);
                            }
                            // The '/' and ':' in this format are replaced by the current culture's
                            // date and time separators.
                            timeStr = previousTime.Value.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss.fff");
                            writer.WriteLine(timeStr + "," + latitudeStr + "," + longitudeStr + "," + altitudeStr + "," + speedStr);
                        }
                    }
                }

                return csvPath;
            }
            catch (Exception exception)
            {
                // The cursor is cleared before the message box so the dialog doesn't show the wait
                // cursor; finally clears it again on every path.
                System.Windows.Input.Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show("Error converting NMEA file to CSV: " + exception.Message, "Conversion Error");
                return null;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Parses an hhmmss[.sss] time of day. When it differs from the previous time, writes the
        /// accumulated row under the previous time and clears all fields. Returns false when the
        /// time can't be parsed, and the caller then skips the sentence.
        /// </summary>
        private static bool HandleTime(ref string timeStr, ref string speedStr, ref string latitudeStr, ref string longitudeStr, ref string altitudeStr,
            DateTime? startDate, ref DateTime? loggerStartTime, ref int elapsedDays, ref DateTime? previousTime, StreamWriter writer)
        {
            DateTime dateTime;
            // Tries three, two, one and no fractional digits, such as '123519.25', '123519.5' and
            // '123519'. AssumeUniversal yields a local time, which ToUniversalTime turns back to
            // UTC on output.
            if (DateTime.TryParseExact(timeStr, "HHmmss.FFF", Thread.CurrentThread.CurrentCulture, DateTimeStyles.AssumeUniversal, out dateTime) ||
                DateTime.TryParseExact(timeStr, "HHmmss.FF", Thread.CurrentThread.CurrentCulture, DateTimeStyles.AssumeUniversal, out dateTime) ||
                DateTime.TryParseExact(timeStr, "HHmmss.F", Thread.CurrentThread.CurrentCulture, DateTimeStyles.AssumeUniversal, out dateTime) ||
                DateTime.TryParseExact(timeStr, "HHmmss", Thread.CurrentThread.CurrentCulture, DateTimeStyles.AssumeUniversal, out dateTime))
            {
                // Without startDate, the parse supplies the current date.
                if (startDate.HasValue)
                {
                    // Some NMEA strings just have a time portion. To create a 
                    // DateTime using just this information, we use the date
                    // supplied by the caller, both taken in UTC
                    DateTime utcDate = startDate.Value.ToUniversalTime(), utcTime = dateTime.ToUniversalTime();
                    dateTime = new DateTime(utcDate.Year, utcDate.Month, utcDate.Day,
                        utcTime.Hour, utcTime.Minute, utcTime.Second, utcTime.Millisecond, DateTimeKind.Utc);
                }
                dateTime = dateTime.AddDays(elapsedDays);

                // Set our logger's start time
                if (loggerStartTime == null)
                    loggerStartTime = dateTime;

                // Repeats of the same time only accumulate values; nothing is written until the
                // time changes.
                if (previousTime != null && !previousTime.Value.Equals(dateTime))
                {
                    // print out previous value and update

                    TimeSpan diff = previousTime.Value - loggerStartTime.Value;
                    // The span is measured against the first time, so a start of 23:59:58 and a
                    // previous time of 00:00:01 give a negative span.
                    if (diff.TotalSeconds < 0)
                    {
                        // Time has rolled over to a new day
                        ++elapsedDays;
                        previousTime = previousTime.Value.AddDays(1);
                        dateTime = dateTime.AddDays(1);
                    }

                    // We can print out the CSV string
                    timeStr = previousTime.Value.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss.fff");

                    writer.WriteLine(timeStr + "," + latitudeStr + "," + longitudeStr + "," + altitudeStr + "," + speedStr);

                    // Cleared so a field absent at the next time is written empty rather than
                    // repeated.
                    timeStr = "";
                    latitudeStr = "";
                    longitudeStr = "";
                    altitudeStr = "";
                    speedStr = "";
                    
                }
                // dateTime may already carry the extra day from the rollover above.
                previousTime = dateTime;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts NMEA ddmm.mmmm to signed decimal degrees; '4807.038','N' gives 48 + 7.038/60 =
        /// 48.1173. On a parse failure it returns false and leaves latitudeStr unchanged.
        /// </summary>
        private static bool ParseLatitude(string rawLatStr, string directionStr, ref string latitudeStr)
        {
            double latitude = 0.0;
            if (!Double.TryParse(rawLatStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out latitude)){
                return false;
            }

            // Convert latitude to from angle-minutes to decimal degrees
            double latDegrees = Math.Floor(latitude / 100.0);
            latDegrees += (latitude - (latDegrees * 100.0)) / 60.0;
            // South is negative. Any other direction, including empty, stays positive.
            if (directionStr.StartsWith("S")){
                latDegrees = -latDegrees;
            }

            latitudeStr = latDegrees.ToString(CultureInfo.InvariantCulture);

            return true;
        }

        /// <summary>
        /// Same as ParseLatitude, for dddmm.mmmm; '01131.000','W' gives -(11 + 31/60) = -11.5167.
        /// </summary>
        private static bool ParseLongitude(string rawLonStr, string directionStr, ref string longitudeStr)
        {
            double longitude = 0.0;
            if (!Double.TryParse(rawLonStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out longitude)){
                return false;
            }

            // Convert longitude to from angle-minutes to decimal degrees
            double lonDegrees = Math.Floor(longitude / 100.0);
            lonDegrees += (longitude - (lonDegrees * 100.0)) / 60.0;
            if (directionStr.StartsWith("W")){
                lonDegrees = -lonDegrees;
            }

            longitudeStr = lonDegrees.ToString(CultureInfo.InvariantCulture);

            return true;
        }
    }
}
