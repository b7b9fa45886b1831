/*
 * Converts a GPX XML document into one of four CSV layouts and returns the CSV path, or null on
 * failure or cancel. Each layout starts with a title line and a column line. ConvertGPXFileToCSV
 * first finds the gpx root under the 1.1 namespace, the 1.0 namespace or no namespace. It then
 * scans track points to choose a layout from the extensions present, and makes a second pass that
 * writes one row per point. A file with no trk elements is written from its wpt elements instead.
 * Points that repeat a timestamp are spread evenly using GetCurrentRate, and points without a time
 * get synthetic second counts from an interval the user enters in LoggerRateDialog.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace WelriRa.DataLoggers
{
    /// <summary>
    /// Has only static members and constants, so all conversion state lives in locals of
    /// ConvertGPXFileToCSV and separate calls share nothing.
    /// </summary>
    class GPXImporter
    {
        /// <summary>
        /// Holds one accel child of an acceleration extension. m_offset is an integer read as
        /// milliseconds relative to the owning track point. The three axis values stay as the raw
        /// attribute strings and are copied into the CSV unchanged.
        /// </summary>
        private class AccelInfo
        {
            public int m_offset;
            public string m_accelX = "";
            public string m_accelY = "";
            public string m_accelZ = "";

            public AccelInfo()
            {
            }
        }

        #region Internal GPX Element Names

        /// <summary>
        /// These are local names only. The code joins each one with a prefix before passing it to
        /// XPath: the chosen track prefix for core GPX elements, and a fixed extension prefix for
        /// extension elements.
        /// </summary>
        private const string GPX_NODE_NAME              = "gpx";
        private const string TRACK_NODE_NAME            = "trk";
        private const string TRACK_SEG_NODE_NAME        = "trkseg";
        private const string TRACK_POINT_NODE_NAME      = "trkpt";

        private const string LAT_ATTRIBUTE_NAME         = "lat";
        private const string LON_ATTRIBUTE_NAME         = "lon";

        private const string ELEVATION_NODE_NAME        = "ele";
        private const string TIME_NODE_NAME             = "time";

        private const string EXTENSIONS_NODE_NAME       = "extensions";

        // Garmin GPXDATA
        private const string HR_NODE_NAME               = "hr";
        private const string TEMP_NODE_NAME             = "temp";

        // Garmin GPXTPX
        private const string TRACK_POINT_EXTENSION_NODE_NAME = "TrackPointExtension";
        private const string ATEMP_NODE_NAME            = "atemp";

        private const string CAD_NODE_NAME              = "cad";
        private const string CADENCE_NODE_NAME          = "cadence";

        private const string WAYPOINT_NODE_NAME         = "wpt";
        private const string SPEED_NODE_NAME            = "speed";

        // TrailTech
        private const string RIDE_DATA_NODE_NAME        = "RideData";
        private const string ENG_ATTRIBUTE_NAME         = "eng";
        private const string AIR_ATTRIBUTE_NAME         = "air";
        private const string SPD_ATTRIBUTE_NAME         = "spd";
        private const string RPM_ATTRIBUTE_NAME         = "rpm";

        // Garmin VIRB GPXACC
        private const string ACCELERATION_EXTENSION_NODE_NAME = "AccelerationExtension";
        private const string ACCEL_NODE_NAME            = "accel";
        private const string OFFSET_ATTRIBUTE_NAME      = "offset";
        private const string X_ATTRIBUTE_NAME           = "x";
        private const string Y_ATTRIBUTE_NAME           = "y";
        private const string Z_ATTRIBUTE_NAME           = "z";

        // Garmin VIRB GPXPX
        private const string POWER_IN_WATTS_NODE_NAME   = "PowerInWatts";

        // GPX Export
        private const string ROLL_NODE_NAME = "roll";
        private const string PITCH_NODE_NAME = "pitch";

        #endregion

        #region Namespace URLs

        /// <summary>
        /// These prefixes are bound only in the XmlNamespaceManager built below. XPath matches by
        /// namespace URI, so a file may use any prefix, or a default namespace, for the same URIs
        /// and still match.
        /// </summary>
        private const string GPX_1_0_NAMESPACE_PREFIX   = "gpxa";
        private const string GPX_1_1_NAMESPACE_PREFIX   = "gpxb";

        private const string GPX_1_0_NAMESPACE_URL      = "http://www.topografix.com/GPX/1/0";
        private const string GPX_1_1_NAMESPACE_URL      = "http://www.topografix.com/GPX/1/1";

        private const string GPXTPX_1_0_NAMESPACE_PREFIX= "gpxtpx";
        private const string GPXTPX_1_0_NAMESPACE_URL   = "http://www.garmin.com/xmlschemas/TrackPointExtension/v1";

        private const string GPXDATA_NAMESPACE_PREFIX   = "gpxdata";
        private const string GPXDATA_NAMESPACE_URL      = "http://www.cluetrust.com/XML/GPXDATA/1/0";

        private const string TT_NAMESPACE_PREFIX        = "TT";
        private const string TT_NAMESPACE_URL           = "http://www.trailtech.net/xml";

        private const string GPXACC_NAMESPACE_PREFIX    = "gpxacc";
        private const string GPXACC_NAMESPACE_URL       = "http://www.garmin.com/xmlschemas/AccelerationExtension/v1";

        private const string GPXPX_NAMESPACE_PREFIX     = "gpxpx";
        private const string GPXPX_NAMESPACE_URL        = "http://www.garmin.com/xmlschemas/PowerExtension/v1";

        #endregion

        /// <summary>
        /// Returns seconds per point for a run of track points that share one time string. The
        /// caller must pass an iterator sitting on the second point of the run. It counts further
        /// points with that same time, stops at the first different time, and divides the gap by
        /// the count. Example: three points at 10:00:00 followed by one at 10:00:01, called at the
        /// second point, counts 3 points and returns 1/3 s.
        /// </summary>
        public static double GetCurrentRate(string timeStr, XPathNodeIterator trackNodes, string prefix, XmlNamespaceManager manager)
        {
            // Works on a clone so the caller's iterator stays on its current point and its own
            // loop can continue from there.
            XPathNodeIterator trackPointNodes = trackNodes.Clone();
            // Starts at 2 because the current point and the one before it already share the time.
            int pointCount = 2;

            // The next time string must be non-equal and greater than the time string
            string nextTimeStr = null;

            while (trackPointNodes.MoveNext())
            {
                try
                {
                    // If a later point has no time element, nextTimeStr keeps its previous value;
                    // when that value equals timeStr, the point is counted as part of the run.
                    XPathNavigator navNext = trackPointNodes.Current.SelectSingleNode(prefix, manager);
                    if (navNext != null)
                        nextTimeStr = navNext.Value;

                    // If no time has been read yet, nextTimeStr is null and Equals throws
                    // NullReferenceException. The catch below handles it, which leaves the result
                    // at 1.0 / pointCount.
                    if (nextTimeStr.Equals(timeStr))
                    {
                        ++pointCount;
                        continue;
                    }
                    else
                        break;
                }
                catch
                {
                    timeStr = null;
                    nextTimeStr = null;
                    break;
                }
            }

            // 1.0 is the gap used when either time is missing, so a failed lookup gives
            // 1/pointCount seconds per point.
            double result = 1.0;
            if (timeStr != null && nextTimeStr != null)
            {
                // Both strings are parsed the same way, with the current culture and
                // AssumeUniversal; only their difference is used.
                DateTime firstTime = DateTime.Parse(timeStr, System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                DateTime nextTime = DateTime.Parse(nextTimeStr, System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                TimeSpan diff = nextTime - firstTime;

                result = diff.TotalSeconds;
            }

            return result / pointCount;
        }

        /// <summary>
        /// Given .GPX file, writes CSV format file and returns filename
        /// </summary>
        /// <param name="gpxFi">the source GPX file</param>
        /// <param name="destDir">the directory where the destination CSV should go</param>
        /// <returns>the CSV file path, or null if conversion failed</returns>
        public static string ConvertGPXFileToCSV(FileInfo gpxFi, string destDir)
        {
            // The output is the input name with its last extension replaced by .csv, placed in
            // destDir; for example, ride.track.gpx gives ride.track.csv. If the name has no dot,
            // LastIndexOf returns -1 and Remove throws. That happens before the try, so the
            // exception reaches the caller with no message box.
            string destFilePath = System.IO.Path.Combine(destDir, gpxFi.Name.Remove(gpxFi.Name.LastIndexOf('.')) + ".csv");

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Passing false truncates any existing file with this name. Disposing the writer
                // flushes it on every exit from this block, so a cancelled or failed conversion
                // still leaves the rows written so far.
                using (StreamWriter writer = new StreamWriter(destFilePath, false))
                {
                    // New GPX logger files contain several things that make the code quite a bit more difficult,
                    // to wit, we need to deal with non-1.0 namespace GPX files (which use different namespace URLs).
                    XPathNavigator nav = XMLTools.LoadXPathDocSafely(gpxFi.FullName).CreateNavigator();

                    // The manager is built on the navigator's own name table, and every prefixed
                    // name in the XPath queries below is resolved through it.
                    XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
                    manager.AddNamespace(GPX_1_0_NAMESPACE_PREFIX, GPX_1_0_NAMESPACE_URL);
                    manager.AddNamespace(GPX_1_1_NAMESPACE_PREFIX, GPX_1_1_NAMESPACE_URL);
                    manager.AddNamespace(GPXTPX_1_0_NAMESPACE_PREFIX, GPXTPX_1_0_NAMESPACE_URL);
                    manager.AddNamespace(TT_NAMESPACE_PREFIX, TT_NAMESPACE_URL);
                    manager.AddNamespace(GPXDATA_NAMESPACE_PREFIX, GPXDATA_NAMESPACE_URL);
                    manager.AddNamespace(GPXACC_NAMESPACE_PREFIX, GPXACC_NAMESPACE_URL);
                    manager.AddNamespace(GPXPX_NAMESPACE_PREFIX, GPXPX_NAMESPACE_URL);

                    string trackPrefix = "";
                    XPathNavigator preferredGpxNav = null;

                    // Try to find root element named 'gpxb:gpx'
                    try
                    {
                        // SelectSingleNode returns null rather than throwing when nothing matches,
                        // so trackPrefix is set here even on a miss. The later branches overwrite
                        // it, which leaves it paired with whichever query actually found the root.
                        preferredGpxNav = nav.SelectSingleNode(GPX_1_1_NAMESPACE_PREFIX + ":gpx", manager);
                        trackPrefix = GPX_1_1_NAMESPACE_PREFIX + ":";
                    }
                    catch
                    {
                        preferredGpxNav = null;
                    }

                    // Try to find root element named 'gpxa:gpx'
                    if (preferredGpxNav == null)
                    {
                        preferredGpxNav = nav.SelectSingleNode(GPX_1_0_NAMESPACE_PREFIX + ":gpx", manager);
                        trackPrefix = GPX_1_0_NAMESPACE_PREFIX + ":";
                    }

                    // Try to find root element named 'gpx'
                    if (preferredGpxNav == null)
                    {
                        // In XPath 1.0 an unprefixed name matches only elements in no namespace,
                        // so this last try covers GPX files that declare no namespace.
                        preferredGpxNav = nav.SelectSingleNode(GPX_NODE_NAME, manager);
                        trackPrefix = "";
                    }

                    // This throw is handled by the outer catch, which shows the message and
                    // returns null.
                    if (preferredGpxNav == null)
                        throw new Exception("Could not find <" + GPX_NODE_NAME + "> root node.");

                    // This state is shared by the track and waypoint passes. emptyTime switches
                    // the rest of the file to synthetic times once the first missing time is seen.
                    // startedRate marks that a run of equal times is being spread. logInterval
                    // holds seconds per point, from the dialog or from GetCurrentRate. curNode is
                    // either the running synthetic time or the offset inside a run.
                    bool emptyTime = false, startedRate = false;
                    double logInterval = 1.0;
                    double curNode = 0.0;

                    // NOTE: We have to be careful here to create shorthand names based on the common prefix!
                    string trackSegNodeName = trackPrefix + TRACK_SEG_NODE_NAME;
                    // With a 1.1 root, trackPrefix is "gpxb:", so track points are queried as
                    // "gpxb:trkpt". Using a different prefix than the root's would match nothing.
                    string trackPointNodeName = trackPrefix + TRACK_POINT_NODE_NAME;

                    string elevationNodeName = trackPrefix + ELEVATION_NODE_NAME;
                    string timeNodeName = trackPrefix + TIME_NODE_NAME;

                    string speedNodeName = trackPrefix + SPEED_NODE_NAME;

                    string extensionsNodeName = trackPrefix + EXTENSIONS_NODE_NAME;

                    // NOTE: All extension nodes prefixes are hard-coded...
                    string gpxdataHrNodeName = GPXDATA_NAMESPACE_PREFIX + ":" + HR_NODE_NAME;
                    // Extension names always use these fixed prefixes, whichever GPX namespace the
                    // root was found under.
                    string gpxdataTempNodeName = GPXDATA_NAMESPACE_PREFIX + ":" + TEMP_NODE_NAME;
                    string gpxdataCadenceNodeName = GPXDATA_NAMESPACE_PREFIX + ":" + CADENCE_NODE_NAME;

                    string gpxtpxTrackPointExtensionNodeName = GPXTPX_1_0_NAMESPACE_PREFIX + ":" + TRACK_POINT_EXTENSION_NODE_NAME;
                    string gpxtpxAtempNodeName = GPXTPX_1_0_NAMESPACE_PREFIX + ":" + ATEMP_NODE_NAME;
                    string gpxtpxHrNodeName = GPXTPX_1_0_NAMESPACE_PREFIX + ":" + HR_NODE_NAME;
                    string gpxtpxCadNodeName = GPXTPX_1_0_NAMESPACE_PREFIX + ":" + CAD_NODE_NAME;

                    string ttRideDataNodeName = TT_NAMESPACE_PREFIX + ":" + RIDE_DATA_NODE_NAME;

                    string gpxaccNodeName = GPXACC_NAMESPACE_PREFIX + ":" + ACCELERATION_EXTENSION_NODE_NAME;
                    string accelNodeName = GPXACC_NAMESPACE_PREFIX + ":" + ACCEL_NODE_NAME;

                    string gpxpxNodeName = GPXPX_NAMESPACE_PREFIX + ":" + POWER_IN_WATTS_NODE_NAME;

                    // First try to find at least one <trk> node, and examine what extensions are being used
                    XPathNodeIterator trkNodes = preferredGpxNav.Select(trackPrefix + TRACK_NODE_NAME, manager);
                    // Any trk element at all selects the track layouts, even if no points follow;
                    // in that case only the two header lines are written. With no trk elements,
                    // the waypoint branch runs instead.
                    if (trkNodes.Count > 0)
                    {
                        // If we find an extension we use, record it
                        bool foundTT = false;
                        // Both flags are set only by this first pass. The second pass and the row
                        // writer read them to keep each row's columns in line with the header.
                        bool foundGPXACC = false;

                        // Determine which CSV header to use based upon instances of extensions in the file
                        while (trkNodes.MoveNext())
                        {
                            XPathNodeIterator segNodes = trkNodes.Current.Select(trackSegNodeName, manager);
                            while (segNodes.MoveNext())
                            {
                                XPathNodeIterator interPointNodes = segNodes.Current.Select(trackPointNodeName, manager);
                                while (interPointNodes.MoveNext())
                                {
                                    try
                                    {
                                        XPathNavigator extensionsNav = interPointNodes.Current.SelectSingleNode(extensionsNodeName, manager);
                                        if (extensionsNav != null)
                                        {
                                            // We need to identify three different types of extension types
                                            // to generate the correct type of CSV file.
                                            // 1. If we find TrailTech RideData, use the TrailTech CSV format
                                            // 2. If we find Garmin VIRB Acceleration extension, use that instead
                                            // 3. Otherwise (and still within GPX), use GPXData HR/Temp/Cadence or GPXTrackPointExtension Atemp/HR/Cad
                                            if (extensionsNav.SelectSingleNode(ttRideDataNodeName, manager) != null)
                                                foundTT = true;
                                            // One point can set both flags. TT is checked first
                                            // wherever the flags decide anything, so it wins.
                                            if (extensionsNav.SelectSingleNode(gpxaccNodeName, manager) != null)
                                                foundGPXACC = true;
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // The scan stops at the first point carrying either extension,
                                    // so only the first such point decides the layout. The empty
                                    // catch above means a lookup that fails on one point just
                                    // skips that point.
                                    if (foundTT | foundGPXACC) break;
                                }

                                if (foundTT | foundGPXACC) break;
                            }

                            if (foundTT | foundGPXACC) break;
                        }

                        // The layout is chosen in the order TT, then GPXACC, then the default. The
                        // row-writing code repeats the same if/else order, so each row matches the
                        // column line written here.
                        if (foundTT)
                        {
                            writer.WriteLine("LanvaVan Trail Tech GPX CSV File");
                            writer.WriteLine("Time,Latitude,Longitude,Elevation,AirTemp,EngineTemp,Speed,RPM");
                        }
                        else if (foundGPXACC)
                        {
                            writer.WriteLine("LanvaVan Garmin VIRB GPX CSV File");
                            writer.WriteLine("Time,Latitude,Longitude,Elevation,AirTemp,HeartRate,Cadence,Power,AccelX,AccelY,AccelZ");
                        }
                        else
                        {
                            writer.WriteLine("LanvaVan GPX CSV File");
                            writer.WriteLine("Time,Latitude,Longitude,Elevation,AirTemp,HeartRate,Cadence,Power,Roll,Pitch");
                        }

                        // Re-select 'trk' nodes
                        trkNodes = preferredGpxNav.Select(trackPrefix + TRACK_NODE_NAME, manager);

                        // One or more track nodes
                        string lastTimeStr = null;

                        // The first pass left trkNodes already advanced, so it was selected again
                        // above. lastTimeStr spans all tracks and segments, so equal times across
                        // a segment boundary still count as one run.
                        while (trkNodes.MoveNext())
                        {
                            XPathNodeIterator segNodes = trkNodes.Current.Select(trackSegNodeName, manager);
                            while (segNodes.MoveNext())
                            {
                                XPathNodeIterator interPointNodes = segNodes.Current.Select(trackPointNodeName, manager);
                                while (interPointNodes.MoveNext())
                                {
                                    // Every other field defaults to an empty string, so a missing
                                    // element becomes an empty CSV field rather than stopping the
                                    // row.
                                    string latStr = XMLTools.GetRequiredStringAttribute(interPointNodes.Current, LAT_ATTRIBUTE_NAME);
                                    string lonStr = XMLTools.GetRequiredStringAttribute(interPointNodes.Current, LON_ATTRIBUTE_NAME);

                                    string eleStr = "";
                                    string airTempStr = "";
                                    string heartRateStr = "";
                                    string cadenceStr = "";
                                    string powerStr = "";
                                    string engineTempStr = "";
                                    string rollStr = "";
                                    string pitchStr = "";

                                    string speedStr = "";
                                    string rpmStr = "";

                                    // A new list is made for each point, so accel rows are written
                                    // only under the point whose extension held them.
                                    List<AccelInfo> accelInfos = new List<AccelInfo>();

                                    try
                                    {
                                        // Each lookup has its own try, so a failure empties only
                                        // that one field.
                                        XPathNavigator eleNav = interPointNodes.Current.SelectSingleNode(elevationNodeName, manager);
                                        if (eleNav != null)
                                            eleStr = eleNav.Value;
                                    }
                                    catch
                                    {
                                        eleStr = "";
                                    }
                                    try
                                    {
                                        // Roll and pitch are looked up both without a prefix and
                                        // with the track prefix.
                                        XPathNavigator rollNav = interPointNodes.Current.SelectSingleNode(ROLL_NODE_NAME + "|" + trackPrefix + ROLL_NODE_NAME, manager);
                                        if (rollNav != null)
                                            rollStr = rollNav.Value;
                                    }
                                    catch
                                    {
                                        rollStr = "";
                                    }
                                    try
                                    {
                                        XPathNavigator pitchNav = interPointNodes.Current.SelectSingleNode(PITCH_NODE_NAME + "|" + trackPrefix + PITCH_NODE_NAME, manager);
                                        if (pitchNav != null)
                                            pitchStr = pitchNav.Value;
                                    }
                                    catch
                                    {
                                        pitchStr = "";
                                    }

                                    // A single try covers all extension reads. An exception part
                                    // way through keeps the fields already filled and leaves the
                                    // rest empty.
                                    try
                                    {
                                        XPathNavigator extensionsNav = interPointNodes.Current.SelectSingleNode(extensionsNodeName, manager);
                                        if (extensionsNav != null)
                                        {
                                            // In a TT-layout file only the RideData attributes are
                                            // read; other extensions on the point are ignored.
                                            if (foundTT)
                                            {
                                                XPathNavigator rideNav = extensionsNav.SelectSingleNode(ttRideDataNodeName, manager);
                                                if (rideNav != null)
                                                {
                                                    // Note: no heart rate or cadence in TT CSV format

                                                    // Extract TT GPXTT extension data if exists
                                                    engineTempStr = XMLTools.GetStringAttribute(rideNav, ENG_ATTRIBUTE_NAME, "");
                                                    airTempStr = XMLTools.GetStringAttribute(rideNav, AIR_ATTRIBUTE_NAME, "");
                                                    speedStr = XMLTools.GetStringAttribute(rideNav, SPD_ATTRIBUTE_NAME, "");
                                                    rpmStr = XMLTools.GetStringAttribute(rideNav, RPM_ATTRIBUTE_NAME, "");
                                                }
                                            }
                                            else
                                            {
                                                // Extract GPXDATA and GPXTPX extension data
                                                XPathNavigator tpxNav = extensionsNav.SelectSingleNode(gpxtpxTrackPointExtensionNodeName, manager);
                                                // When TrackPointExtension is present, it is used
                                                // and the GPXDATA temp, hr and cadence children of
                                                // the same point are not read.
                                                if (tpxNav != null)
                                                {
                                                    // GPXTPX extension
                                                    XPathNavigator atempNav = tpxNav.SelectSingleNode(gpxtpxAtempNodeName, manager);
                                                    if (atempNav != null)
                                                        airTempStr = atempNav.Value;
                                                    XPathNavigator hrNav = tpxNav.SelectSingleNode(gpxtpxHrNodeName, manager);
                                                    if (hrNav != null)
                                                        heartRateStr = hrNav.Value;
                                                    XPathNavigator cadNav = tpxNav.SelectSingleNode(gpxtpxCadNodeName, manager);
                                                    if (cadNav != null)
                                                        cadenceStr = cadNav.Value;
                                                }
                                                else
                                                {
                                                    // GPXDATA extension
                                                    XPathNavigator tempNav = extensionsNav.SelectSingleNode(gpxdataTempNodeName, manager);
                                                    if (tempNav != null)
                                                        airTempStr = tempNav.Value;
                                                    XPathNavigator hrNav = extensionsNav.SelectSingleNode(gpxdataHrNodeName, manager);
                                                    if (hrNav != null)
                                                        heartRateStr = hrNav.Value;
                                                    XPathNavigator cadNav = extensionsNav.SelectSingleNode(gpxdataCadenceNodeName, manager);
                                                    if (cadNav != null)
                                                        cadenceStr = cadNav.Value;
                                                }

                                                // Accel entries are collected only when the layout
                                                // has accel columns, even if a point carries them.
                                                if (foundGPXACC)
                                                {
                                                    XPathNavigator gpxaccNav = extensionsNav.SelectSingleNode(gpxaccNodeName, manager);
                                                    if (gpxaccNav != null)
                                                    {
                                                        XPathNodeIterator accelNodes = gpxaccNav.Select(accelNodeName, manager);
                                                        while (accelNodes.MoveNext())
                                                        {
                                                            AccelInfo info = new AccelInfo();
                                                            // The offset is treated as milliseconds: it is added
                                                            // as milliseconds in time mode and divided by 1000
                                                            // in synthetic mode.
                                                            info.m_offset = XMLTools.GetRequiredInt32Attribute(accelNodes.Current, OFFSET_ATTRIBUTE_NAME);
                                                            info.m_accelX = XMLTools.GetRequiredStringAttribute(accelNodes.Current, X_ATTRIBUTE_NAME);
                                                            info.m_accelY = XMLTools.GetRequiredStringAttribute(accelNodes.Current, Y_ATTRIBUTE_NAME);
                                                            info.m_accelZ = XMLTools.GetRequiredStringAttribute(accelNodes.Current, Z_ATTRIBUTE_NAME);

                                                            accelInfos.Add(info);
                                                        }
                                                    }
                                                }

                                                // GPXPX extension
                                                XPathNavigator powerNav = extensionsNav.SelectSingleNode(gpxpxNodeName, manager);
                                                // Power is read for both non-TT layouts and written
                                                // in column 8 of each.
                                                if (powerNav != null)
                                                    powerStr = powerNav.Value;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    string destTimeStr = null;

                                    try
                                    {
                                        XPathNavigator timeNav = interPointNodes.Current.SelectSingleNode(timeNodeName, manager);
                                        if (timeNav != null)
                                            destTimeStr = timeNav.Value;
                                    }
                                    catch
                                    {
                                        destTimeStr = null;
                                    }

                                    // These three values are used only by the accel rows below.
                                    // isTime picks real-time or synthetic accel timestamps.
                                    // firstTime is the point's time, including any run offset.
                                    // accelBaseOffset is the point's synthetic time.
                                    bool isTime = true;
                                    DateTime firstTime = DateTime.Now;
                                    double accelBaseOffset = 0.0;

                                    // Trap empty string or null, but also trap a time string that fails to parse,
                                    // convert them all to integer offsets.
                                    // NOTE: Only do this for the first bad node, so we pop up the rate dialog only once
                                    if (string.IsNullOrEmpty(destTimeStr) | emptyTime)
                                    {
                                        // The dialog is shown at most once per file. The wait
                                        // cursor is cleared so the normal pointer shows while the
                                        // user types, and it is restored afterwards.
                                        if (!emptyTime)
                                        {
                                            LoggerRateDialog rateDiag = new LoggerRateDialog();

                                            System.Windows.Input.Mouse.OverrideCursor = null;

                                            rateDiag.ShowDialog();

                                            // Returning here still runs the finally below. The
                                            // writer is disposed, so the CSV keeps the rows
                                            // written before this point.
                                            if (rateDiag.Cancelled)
                                                return null;

                                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                                            logInterval = rateDiag.LogInterval;

                                            // Once this is set, the condition above is true for
                                            // every later point. Even points that do have valid
                                            // times then get synthetic times.
                                            emptyTime = true;
                                        }

                                        // Synthetic times are plain seconds from zero, such as
                                        // "0", "0.5", "1". They are formatted in the invariant
                                        // culture, so the decimal separator is always a point.
                                        destTimeStr = curNode.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                        isTime = false;

                                        // The point's own synthetic time is kept before advancing.
                                        // With logInterval 0.5, successive points get "0", "0.5",
                                        // "1".
                                        accelBaseOffset = curNode;
                                        curNode += logInterval;
                                    }
                                    else
                                    {
                                        // Parsed with the current culture and no styles, so a time
                                        // string that fails to parse throws FormatException to the
                                        // outer catch and the conversion stops. The later
                                        // yyyy/MM/dd HH:mm:ss.fff format uses .NET custom-format
                                        // '/' and ':', which take the current culture's
                                        // separators.
                                        DateTime parsedTime = DateTime.Parse(destTimeStr);

                                        // Example: at 10:00:00 three times, then 10:00:01. The
                                        // first point sets lastTimeStr. The second calls
                                        // GetCurrentRate, gets 1/3 and becomes +0.333 s. The third
                                        // adds another 0.333 for +0.667 s. The fourth differs and
                                        // starts a new run.
                                        if (destTimeStr.Equals(lastTimeStr))
                                        {
                                            // If this is the first time we see 2x the same time, figure out
                                            // how many more we have and use that to compute the logging rate
                                            if (startedRate) curNode += logInterval;
                                            else
                                            {
                                                // The shared iterator is passed in while it sits on
                                                // this second point of the run, which is the
                                                // position GetCurrentRate expects.
                                                logInterval = GetCurrentRate(destTimeStr, interPointNodes, timeNodeName, manager);
                                                curNode = logInterval;
                                                startedRate = true;
                                            }

                                            parsedTime = parsedTime.AddSeconds(curNode);
                                        }
                                        else
                                        {
                                            // A new time ends any run, so the next repeat of this
                                            // time starts a fresh rate calculation.
                                            startedRate = false;
                                            lastTimeStr = destTimeStr;
                                        }

                                        // Convert back to string in UTC time format with no offset
                                        destTimeStr = parsedTime.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss.fff");

                                        // firstTime keeps the local time after any run offset.
                                        // Each accel row adds its own offset to it and converts to
                                        // UTC.
                                        isTime = true;
                                        firstTime = parsedTime;
                                    }

                                    // NOTE: In each case, use "destTimeStr" as our common time variable
                                    if (foundTT)
                                    {
                                        // 8 fields, in the order of the TT column line.
                                        writer.WriteLine(destTimeStr + "," + latStr + "," + lonStr + "," + eleStr + "," +
                                                         airTempStr + "," + engineTempStr + "," + speedStr + "," + rpmStr);
                                    }
                                    else if (foundGPXACC)
                                    {
                                        // 11 fields. The last three accel fields are empty on the
                                        // point row; accel values go on their own rows.
                                        writer.WriteLine(destTimeStr + "," + latStr + "," + lonStr + "," + eleStr + "," +
                                                         airTempStr + "," + heartRateStr + "," + cadenceStr + "," + powerStr + "," + 
                                                         ",,");       // For accel X, Y, Z, ms doesn't actually have accel data

                                        // Write accel info if there is any
                                        if (accelInfos.Count > 0)
                                        {
                                            // Each accel row is the time followed by eight commas,
                                            // which puts AccelX in column 9, after empty position
                                            // and sensor fields.
                                            foreach (AccelInfo info in accelInfos)
                                            {
                                                // For tracking, we need to handle both time and node bases
                                                if (isTime)
                                                    destTimeStr = firstTime.AddMilliseconds(info.m_offset).ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss.fff");
                                                else
                                                {
                                                    // In synthetic mode the offsets add up over the
                                                    // point's entries. With a base of 2.0 and offsets of
                                                    // 100 and 200, the rows get 2.1 and 2.3. In time
                                                    // mode, each offset is added to the point time
                                                    // separately, giving T+0.1 s and T+0.2 s.
                                                    accelBaseOffset += (double)info.m_offset / 1000.0;
                                                    destTimeStr = accelBaseOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                                }

                                                writer.WriteLine(destTimeStr + ",,,,,,,," +
                                                                info.m_accelX + "," + info.m_accelY + "," + info.m_accelZ);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // 10 fields. Roll and pitch are filled whether or not the
                                        // point had extensions.
                                        writer.WriteLine(destTimeStr + "," + latStr + "," + lonStr + "," + eleStr + "," +
                                                         airTempStr + "," + heartRateStr + "," + cadenceStr + "," + powerStr + "," +
                                                         rollStr + "," + pitchStr);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No trk elements, fall back to a waypoint as per Holux GPX CSV
                        writer.WriteLine("LanvaVan Holux GPX CSV File");
                        // The waypoint layout has only 5 columns and reads no extensions.
                        writer.WriteLine("Time,Latitude,Longitude,Elevation,Speed");

                        // Now try to select <wpt> elements
                        XPathNodeIterator wptNodes = preferredGpxNav.Select(trackPrefix + WAYPOINT_NODE_NAME, manager);
                        // Waypoints share emptyTime, curNode and logInterval with the rules above.
                        // Since no track pass ran, that state starts fresh here.
                        while (wptNodes.MoveNext())
                        {
                            string latStr = XMLTools.GetRequiredStringAttribute(wptNodes.Current, LAT_ATTRIBUTE_NAME);
                            string lonStr = XMLTools.GetRequiredStringAttribute(wptNodes.Current, LON_ATTRIBUTE_NAME);

                            string eleStr = "";
                            string speedStr = "";
                            try
                            {
                                XPathNavigator eleNav = wptNodes.Current.SelectSingleNode(elevationNodeName, manager);
                                if (eleNav != null)
                                    eleStr = eleNav.Value;
                            }
                            catch
                            {
                                eleStr = "";
                            }
                            try
                            {
                                XPathNavigator speedNav = wptNodes.Current.SelectSingleNode(speedNodeName, manager);
                                if (speedNav != null)
                                    speedStr = speedNav.Value;
                            }
                            catch
                            {
                                speedStr = "";
                            }

                            string timeStr = null;
                            try
                            {
                                XPathNavigator timeNav = wptNodes.Current.SelectSingleNode(timeNodeName, manager);
                                if (timeNav != null)
                                    timeStr = timeNav.Value;
                            }
                            catch
                            {
                                timeStr = null;
                            }

                            // This follows the same rule as track points: the first missing time
                            // prompts once, and every later waypoint gets a synthetic time.
                            if (string.IsNullOrEmpty(timeStr) | emptyTime)
                            {
                                if (!emptyTime)
                                {
                                    LoggerRateDialog rateDiag = new LoggerRateDialog();

                                    System.Windows.Input.Mouse.OverrideCursor = null;

                                    rateDiag.ShowDialog();

                                    if (rateDiag.Cancelled)
                                        return null;

                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                                    logInterval = rateDiag.LogInterval;

                                    emptyTime = true;
                                }

                                // Example with logInterval 2: waypoints get "0", "2", "4".
                                timeStr = curNode.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                curNode += logInterval;
                            }
                            else
                            {
                                // Like track points, waypoint times are converted back to UTC
                                // before formatting.
                                timeStr = DateTime.Parse(timeStr, System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss.fff");
                            }

                            // No equal-time spreading is done for waypoints; repeated times are
                            // written as they are.
                            writer.WriteLine(timeStr + "," + latStr + "," + lonStr + "," + eleStr + "," + speedStr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This handles any exception from the lookups, parsing or writing. The user gets a
                // message and null is returned, and the CSV keeps any rows already written.
                System.Windows.Input.Mouse.OverrideCursor = null;

                LanvaVanMessageBox.Show("Error converting GPX file to CSV: " + ex.Message, "Conversion Error");

                return null;
            }
            finally
            {
                // Runs after a normal finish, a cancel and an error alike.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }

            // Reached only after the writer has been disposed, so the file is complete on disk.
            return destFilePath;
        }
    }
}
