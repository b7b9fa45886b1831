/*
 * Converts a TCX workout file into a CSV with one row per trackpoint. The single method reads only
 * the first Activity and makes a first pass over its Lap, Track and Trackpoint elements to learn
 * whether distance or extension speed data appear anywhere. It then writes a header that includes
 * those optional columns only if they were found. A second pass writes each point's time, lap
 * number, position, altitude, optional distance and speed, heart rate, cadence and watts. Points
 * without a time get synthetic seconds from an interval the user enters once in a dialog, and any
 * error becomes a message box and a null return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Globalization;
using System.Threading;

namespace WelriRa.DataLoggers {
    /// <summary>
    /// Holds no state; all work happens inside the static method, so separate calls do not affect
    /// each other.
    /// </summary>
    class TCXImporter {
        private const string TCX_NODE_NAME = "TrainingCenterDatabase";
        private const string ACTIVITIES_NODE_NAME = "Activities";
        private const string ACTIVITY_NODE_NAME = "Activity";
        private const string LAP_NODE_NAME = "Lap";
        private const string TRACK_NODE_NAME = "Track";
        private const string TRACK_POINT_NODE_NAME = "Trackpoint";
        private const string TIME_NODE_NAME = "Time";
        private const string POSITION_NODE_NAME = "Position";
        private const string LAT_NODE_NAME = "LatitudeDegrees";
        private const string LON_NODE_NAME = "LongitudeDegrees";
        private const string ALTITUDE_NODE_NAME = "AltitudeMeters";
        private const string DISTANCE_NODE_NAME = "DistanceMeters";
        private const string SPEED_NODE_NAME = "Speed";
        private const string HEART_RATE_NODE_NAME = "HeartRateBpm";
        private const string VALUE_NODE_NAME = "Value";
        private const string CADENCE_NODE_NAME = "Cadence";
        private const string EXTENSIONS_NODE_NAME = "Extensions";
        private const string TPX_NODE_NAME = "TPX";
        private const string WATTS_NODE_NAME = "Watts";

        /// <summary>
        /// These prefixes only bind names inside the XmlNamespaceManager built below. The prefixes
        /// used in the file itself do not matter; only the namespace URIs must match the
        /// document's.
        /// </summary>
        private const string TCX_V2_NAMESPACE_PREFIX = "tcxb";
        private const string TCX_V2_NAMESPACE_URL = "http://www.garmin.com/xmlschemas/TrainingCenterDatabase/v2";
        private const string ACTIVITY_EXTENSION_NAMESPACE_PREFIX = "actb";
        private const string ACTIVITY_EXTENSION_NAMESPACE_URL = "http://www.garmin.com/xmlschemas/ActivityExtension/v2";

        /// <summary>
        /// Writes destDir plus the input name with its last extension replaced by .csv, e.g.
        /// ride.tcx becomes ride.csv and a.b.tcx becomes a.b.csv. Returns that path on success, or
        /// null after an error message or when the user cancels the interval dialog.
        /// </summary>
        public static String ConvertTCXFileToCSV(FileInfo tcxFi, string destDir)
        {
            String csvPath = Path.Combine(destDir, tcxFi.Name.Remove(tcxFi.Name.LastIndexOf('.')) + ".csv");

            try
            {
                // The wait cursor stays for the whole conversion. The finally block clears it on
                // every exit, including the early null return after a cancelled dialog.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Opened with append set to false, so an existing CSV with the same name is
                // overwritten.
                using (StreamWriter streamWriter = new StreamWriter(csvPath, false))
                {
                    // The navigator starts at the document root, so the first selection below
                    // looks for the root element by name.
                    XPathNavigator nav = XMLTools.LoadXPathDocSafely(tcxFi.FullName).CreateNavigator();

                    XmlNamespaceManager xnm = new XmlNamespaceManager(nav.NameTable);
                    xnm.AddNamespace(TCX_V2_NAMESPACE_PREFIX, TCX_V2_NAMESPACE_URL);
                    xnm.AddNamespace(ACTIVITY_EXTENSION_NAMESPACE_PREFIX, ACTIVITY_EXTENSION_NAMESPACE_URL);

                    // Every standard element name is qualified with this prefix, so only elements
                    // in the v2 TCX namespace match; unqualified or differently namespaced
                    // elements are not found.
                    String nmPrefix = TCX_V2_NAMESPACE_PREFIX;

                    // Counts laps during both passes and is reset between them, so output lap
                    // numbers start at 1.
                    int lapNum = 0;
                    // Becomes true once the user has entered a logging interval. From then on,
                    // every trackpoint gets a synthetic time, even one that carries its own Time
                    // element.
                    bool timeValid = false;
                    // Only used after the dialog replaces it, as the step added to the synthetic
                    // clock for each point.
                    double intervalTime = 1; // Seconds
                    // Synthetic clock in seconds. The first synthetic point gets 0 and each later
                    // one adds intervalTime, e.g. an interval of 0.5 gives 0, 0.5, 1.
                    double time = 0;

                    // The TCX spec is somewhat loosey-goosey in the filter it specifies:
                    // http://www.garmin.com/xmlschemas/TrainingCenterDatabasev2.xsd

                    // Grab the activities
                    XPathNavigator trainingCenterDatabaseNode = null;
                    // A missing element makes SelectSingleNode return null, and the next call on
                    // that null navigator throws. The catch then reports the first of the three
                    // that is still null.
                    XPathNavigator activitiesNode = null;
                    XPathNavigator activityNode = null;
                    try
                    {
                        trainingCenterDatabaseNode = nav.SelectSingleNode(nmPrefix + ":" + TCX_NODE_NAME, xnm);
                        activitiesNode = trainingCenterDatabaseNode.SelectSingleNode(nmPrefix + ":" + ACTIVITIES_NODE_NAME, xnm);
                        // SelectSingleNode returns the first match, so only the first Activity is
                        // converted; any later activities are ignored.
                        activityNode = activitiesNode.SelectSingleNode(nmPrefix + ":" + ACTIVITY_NODE_NAME, xnm);
                    }
                    catch (Exception)
                    {
                        // For example, a root with no Activities child produces the message "Could
                        // not find required node <Activities>.", which the outer catch shows in
                        // the message box.
                        string errorString = "Could not find required node <";
                        if (trainingCenterDatabaseNode == null){
                            errorString += TCX_NODE_NAME;
                        }else if (activitiesNode == null){
                            errorString += ACTIVITIES_NODE_NAME;
                        }else{
                            errorString += ACTIVITY_NODE_NAME;
                        }
                        errorString += ">.";
                        throw new Exception(errorString);
                    }

                    // The qualified names are built once here and reused for every trackpoint in
                    // both passes.
                    String nmTrack = nmPrefix + ":" + TRACK_NODE_NAME;
                    String nmTrackPoint = nmPrefix + ":" + TRACK_POINT_NODE_NAME;
                    String nmTime = nmPrefix + ":" + TIME_NODE_NAME;
                    String nmPosition = nmPrefix + ":" + POSITION_NODE_NAME;
                    String nmLat = nmPrefix + ":" + LAT_NODE_NAME;
                    String nmLon = nmPrefix + ":" + LON_NODE_NAME;
                    String nmAltitude = nmPrefix + ":" + ALTITUDE_NODE_NAME;
                    String nmDistance = nmPrefix + ":" + DISTANCE_NODE_NAME;
                    String nmHeartRate = nmPrefix + ":" + HEART_RATE_NODE_NAME;
                    String nmValue = nmPrefix + ":" + VALUE_NODE_NAME;
                    String nmCadence = nmPrefix + ":" + CADENCE_NODE_NAME;
                    String nmExtensions = nmPrefix + ":" + EXTENSIONS_NODE_NAME;
                    // TPX and its Watts and Speed children live in the activity-extension
                    // namespace, so they take the other prefix. Speed is only looked up there,
                    // never as a standard TCX element.
                    String nmTPx = ACTIVITY_EXTENSION_NAMESPACE_PREFIX + ":" + TPX_NODE_NAME;
                    String nmWatts = ACTIVITY_EXTENSION_NAMESPACE_PREFIX + ":" + WATTS_NODE_NAME;
                    String nmSpeed = ACTIVITY_EXTENSION_NAMESPACE_PREFIX + ":" + SPEED_NODE_NAME;

                    // Search for distance data in trackpoints
                    //      and speed data in extensions
                    bool hasDistanceData = false;
                    // First pass: one occurrence of distance or speed anywhere in the activity
                    // adds that column to every row, so the header and rows can agree before any
                    // row is written.
                    bool hasSpeedData = false;
                    foreach (XPathNavigator lapNode in activityNode.Select(nmPrefix + ":" + LAP_NODE_NAME, xnm))
                    {
                        lapNum++;
                        foreach (XPathNavigator trackNode in lapNode.Select(nmTrack, xnm))
                        {
                            foreach (XPathNavigator trackPointNode in trackNode.Select(nmTrackPoint, xnm))
                            {
                                // Each lookup stops once its flag is set. The empty catch treats a
                                // lookup error as the data being absent.
                                if (!hasDistanceData)
                                {
                                    try
                                    {
                                        XPathNavigator distanceNode = trackPointNode.SelectSingleNode(nmDistance, xnm);
                                        if (distanceNode != null)
                                        {
                                            hasDistanceData = true;
                                        }
                                    }
                                    catch { }
                                }
                                // Speed counts only when the full Extensions, TPX and Speed chain
                                // exists on a single trackpoint.
                                if (!hasSpeedData)
                                {
                                    try
                                    {
                                        XPathNavigator extensionsNode = trackPointNode.SelectSingleNode(nmExtensions, xnm);
                                        if (extensionsNode != null)
                                        {
                                            XPathNavigator tpxNode = extensionsNode.SelectSingleNode(nmTPx, xnm);
                                            if (tpxNode != null)
                                            {
                                                XPathNavigator speedNode = tpxNode.SelectSingleNode(nmSpeed, xnm);
                                                if (speedNode != null)
                                                {
                                                    hasSpeedData = true;
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                // Once both flags are set, the break here and the two below leave
                                // the point, track and lap loops in turn, so the rest of the file
                                // is not scanned.
                                if (hasDistanceData & hasSpeedData){
                                    break;
                                }
                            }
                            if (hasDistanceData & hasSpeedData){
                                break;
                            }
                        }
                        if (hasDistanceData & hasSpeedData){
                            break;
                        }
                    }

                    // Write out CSV headers
                    streamWriter.WriteLine("LanvaVan TCX CSV File");
                    // Optional columns sit between Altitude and HeartRate, and each data row must
                    // insert them at the same place or values shift under the wrong heading. For
                    // example, with distance data but no speed data there are 9 columns.
                    streamWriter.WriteLine("Time" + "," + "Lap" + "," + "Latitude" + "," + "Longitude" + "," + "Altitude" + 
                        (hasDistanceData ? "," + "Distance" : "") +
                        (hasSpeedData ? "," + "Speed" : "") +
                        "," + "HeartRate" + "," + "Cadence" + "," + "Watts");

                    // Populate the CSV
                    lapNum = 0;
                    // The second pass walks the same Lap, Track and Trackpoint nesting. Every
                    // point in a lap's tracks carries that lap's number, counted in document
                    // order.
                    foreach (XPathNavigator lapNode in activityNode.Select(nmPrefix + ":" + LAP_NODE_NAME, xnm))
                    {
                        lapNum++;
                        foreach (XPathNavigator trackNode in lapNode.Select(nmTrack, xnm))
                        {
                            foreach (XPathNavigator trackPointNode in trackNode.Select(nmTrackPoint, xnm))
                            {
                                // timeStr starts as null while the other fields start empty. A
                                // point without a Time element therefore takes the synthetic-time
                                // branch, and any other missing value becomes an empty CSV cell.
                                String timeStr = null;
                                String latitudeStr = "";
                                String longitudeStr = "";
                                String altitudeStr = "";
                                String distanceStr = "";
                                String heartRateStr = "";
                                String cadenceStr = "";
                                String wattsStr = "";
                                String speedStr = "";

                                // !!!! Must Have: Time
                                try
                                {
                                    // The time is taken as raw text here and only parsed when the
                                    // row is built below.
                                    XPathNavigator tempNav = trackPointNode.SelectSingleNode(nmTime, xnm);
                                    if (tempNav != null)
                                    {
                                        timeStr = tempNav.Value;
                                    }
                                }
                                catch
                                {
                                    timeStr = null;
                                }

                                // Position - Latitude
                                try
                                {
                                    // Latitude and longitude are read only from inside Position,
                                    // so a point without Position leaves both cells empty. The
                                    // values are copied as text without parsing or rounding.
                                    XPathNavigator positionNode = trackPointNode.SelectSingleNode(nmPosition, xnm);
                                    if (positionNode != null)
                                    {
                                        XPathNavigator tempNav = positionNode.SelectSingleNode(nmLat, xnm);
                                        if (tempNav != null)
                                        {
                                            latitudeStr = tempNav.Value;
                                        }
                                        // Position - Longitude
                                        tempNav = positionNode.SelectSingleNode(nmLon, xnm);
                                        if (tempNav != null)
                                        {
                                            longitudeStr = tempNav.Value;
                                        }
                                    }
                                }
                                catch
                                {
                                    latitudeStr = "";
                                    longitudeStr = "";
                                }

                                // AltitudeMeters
                                try
                                {
                                    // Altitude is a direct child of the trackpoint and is copied
                                    // unchanged.
                                    XPathNavigator tempNav = trackPointNode.SelectSingleNode(nmAltitude, xnm);
                                    if (tempNav != null)
                                    {
                                        altitudeStr = tempNav.Value;
                                    }
                                }
                                catch
                                {
                                    altitudeStr = "";
                                }

                                // Read only when the first pass found distance somewhere, so the
                                // cell exists exactly when the header has the column. A point
                                // lacking its own distance gets an empty cell.
                                if (hasDistanceData)
                                {
                                    // DistanceMeters
                                    try
                                    {
                                        XPathNavigator tempNav = trackPointNode.SelectSingleNode(nmDistance, xnm);
                                        if (tempNav != null)
                                        {
                                            distanceStr = tempNav.Value;
                                        }
                                    }
                                    catch
                                    {
                                        distanceStr = "";
                                    }
                                }

                                // HeartRate
                                try
                                {
                                    // The heart rate number sits in a Value child of HeartRateBpm,
                                    // so both levels must be present for the cell to be filled.
                                    XPathNavigator tempNav = trackPointNode.SelectSingleNode(nmHeartRate, xnm);
                                    if (tempNav != null)
                                    {
                                        XPathNavigator tempNav2 = tempNav.SelectSingleNode(nmValue, xnm);
                                        if (tempNav2 != null)
                                        {
                                            heartRateStr = tempNav2.Value;
                                        }
                                    }
                                }
                                catch
                                {
                                    heartRateStr = "";
                                }

                                // Cadence
                                try
                                {
                                    // Cadence is a direct child of the trackpoint and is copied as
                                    // text.
                                    XPathNavigator tempNav = trackPointNode.SelectSingleNode(nmCadence, xnm);
                                    if (tempNav != null)
                                    {
                                        cadenceStr = tempNav.Value;
                                    }
                                }
                                catch
                                {
                                    cadenceStr = "";
                                }

                                // Extensions
                                try
                                {
                                    // Watts and Speed both need the chain Extensions, then TPX. If
                                    // either level is missing, both cells stay empty.
                                    XPathNavigator extensionsNode = trackPointNode.SelectSingleNode(nmExtensions, xnm);
                                    if (extensionsNode != null)
                                    {
                                        XPathNavigator tpxNode = extensionsNode.SelectSingleNode(nmTPx, xnm);
                                        if (tpxNode != null)
                                        {
                                            // Watts has its own try, so a failure reading it still
                                            // lets Speed be read. The outer catch below clears
                                            // both cells.
                                            try
                                            {
                                                // Watts
                                                XPathNavigator tempNav = tpxNode.SelectSingleNode(nmWatts, xnm);
                                                if (tempNav != null)
                                                {
                                                    wattsStr = tempNav.Value;
                                                }
                                            }
                                            catch
                                            {
                                                wattsStr = "";
                                            }

                                            // Speed is read only when the header has a Speed
                                            // column, keeping the cell count equal to the
                                            // header's.
                                            if (hasSpeedData)
                                            {
                                                // Speed
                                                try
                                                {
                                                    XPathNavigator tempNav = tpxNode.SelectSingleNode(nmSpeed, xnm);
                                                    if (tempNav != null)
                                                    {
                                                        speedStr = tempNav.Value;
                                                    }
                                                }
                                                catch
                                                {
                                                    speedStr = "";
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    wattsStr = "";
                                    speedStr = "";
                                }

                                // !!!! Note: If no time data, we ask the user for interval value
                                if (String.IsNullOrEmpty(timeStr) | timeValid)
                                {
                                    // The dialog appears at most once, for the first point without
                                    // a Time. After that, timeValid keeps this branch taken for
                                    // every remaining point, so a file that mixes timed and
                                    // untimed points switches to synthetic seconds from that point
                                    // on.
                                    if (timeValid == false)
                                    {
                                        LoggerRateDialog dialog = new LoggerRateDialog();

                                        // The wait cursor is cleared while the modal dialog is
                                        // open and restored after it closes, so the user gets a
                                        // normal pointer in the dialog.
                                        System.Windows.Input.Mouse.OverrideCursor = null;
                                        dialog.ShowDialog();
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                                        if (dialog.Cancelled == true)
                                        {
                                            // On cancel, the using block closes the writer, the
                                            // finally block clears the cursor, and the caller
                                            // receives null.
                                            return null;
                                        }
                                        else
                                        {
                                            // The entered interval becomes the step in seconds
                                            // between synthetic timestamps.
                                            intervalTime = dialog.LogInterval;
                                            timeValid = true;
                                        }
                                    }

                                    // Synthetic time is written as plain seconds in invariant
                                    // culture, so the decimal separator is always a dot whatever
                                    // the user's locale.
                                    timeStr = time.ToString(CultureInfo.InvariantCulture);
                                    time += intervalTime;
                                }
                                else
                                {
                                    // Parsed with the current culture. AssumeUniversal treats a
                                    // value without an offset as UTC, and the result is written in
                                    // UTC as yyyy/MM/dd HH:mm:ss.fff, the same format the NMEA
                                    // converter writes. An unparsable value throws and ends the
                                    // conversion in the catch below.
                                    timeStr = DateTime.Parse(timeStr, Thread.CurrentThread.CurrentCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss.fff");
                                }
                                
                                // Write the data to the file
                                streamWriter.WriteLine(
                                    timeStr + ","
                                    + lapNum + ","
                                    + latitudeStr + ","
                                    + longitudeStr + ","
                                    + altitudeStr +
                                    (hasDistanceData ? "," + distanceStr : "") +
                                    (hasSpeedData ? "," + speedStr : "") +
                                    "," + heartRateStr + ","
                                    + cadenceStr + ","
                                    + wattsStr);
                            }
                        }
                    }
                }

                // Reached only after every trackpoint of the first activity has been written and
                // the writer has been closed.
                return csvPath;
            }
            catch (Exception exception)
            {
                // Any exception ends up here, including a missing required node or an unparsable
                // Time. The cursor is cleared before the modal message box so the user sees a
                // normal pointer, and null tells the caller no CSV is usable.
                System.Windows.Input.Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show("Error converting TCX file to CSV: " + exception.Message, "Conversion Error");
                return null;
            }
            finally
            {
                // Runs on every exit, including a successful return, a cancelled dialog and an
                // error, so the wait cursor never stays set.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
    }
}
