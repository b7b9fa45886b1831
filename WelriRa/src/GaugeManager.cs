/*
 * Keeps the application's library of gauges, each stored as a folder under the data directory's
 * gauges folder, and moves copies of those folders between that toolbox area, the project sandbox,
 * a project's own folder and a temp folder. One shared instance holds three pieces of state: a
 * name-sorted cache of loaded Gauge objects, an observable list of thumbnails for the gauges that
 * pass the toolbox filter, and a table of component prototypes keyed by XML node name.
 * EnumerateGauges rebuilds the cache and thumbnails from disk, and AddGauge and RemoveGauge keep
 * both lists in step afterwards. Resource packs are zip files of gauge folders: packing writes
 * them, and unpacking restores the same layout in a temp folder that CopyGaugeResource then reads
 * from. Failures are mostly reported through Trace or a message box with a null or false result,
 * while a few methods rethrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Zip;
using WelriRa.Settings;
using System.Linq;
using System.Reflection;

namespace WelriRa
{
    public class GaugeManager
    {
        public static string LanvaVanResourceExtension
        {
            get { return ".lanvavan"; }
        }

        public static string LanvaVanGaugesDragDropName
        {
            get { return "LanvaVan_Gauges"; }
        }

        /// <summary>
        /// Inside GaugeManager this name hides the framework ObservableCollection. Its bulk methods
        /// write straight into Items, which raises no per-item events, and then raise a single
        /// Reset, so a bound toolbox view refreshes once per batch instead of once per item.
        /// </summary>
        public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
        {
            public void AddRange(IEnumerable<T> collection)
            {
                foreach(var i in collection)
                    Items.Add(i);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            public void RemoveRange(IEnumerable<T> collection)
            {
                foreach (var i in collection)
                    Items.Remove(i);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            /// <summary>
            /// Replaces the whole contents with this single item. It does not swap one matching
            /// element.
            /// </summary>
            public void Replace(T item)
            {
                ReplaceRange(new T[] { item });
            }

            public void ReplaceRange(IEnumerable<T> collection)
            {
                // The copy of the old items is taken before clearing, and nothing else in this
                // class reads it.
                var oldList = new List<T>(Items);

                Items.Clear();

                foreach (var i in collection)
                    Items.Add(i);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            public ObservableCollection() { }
            public ObservableCollection(IEnumerable<T> collection) : base(collection) { }
        }

        /// <summary>
        /// Pairs a gauge with a thumbnail at a fixed size. It owns the memory stream filled in by
        /// GenerateThumbnail and releases that stream on Dispose. The gauge itself is not disposed
        /// here; the manager disposes gauges separately.
        /// </summary>
        public class GaugeThumb : IDisposable
        {
            bool disposed = false;

            MemoryStream bitmapMemoryStream;

            public void Dispose()
            {
                Dispose(true);

                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// There is no finalizer, so this only runs through Dispose(), which passes true. The
            /// disposed flag makes repeated calls harmless.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        if (bitmapMemoryStream != null)
                        {
                            bitmapMemoryStream.Dispose();
                            bitmapMemoryStream = null;
                        }
                    }
                }
                disposed = true;
            }

            public GaugeThumb(Gauge gauge, int thumbSize)
            {
                Gauge = gauge;

                ThumbSize = thumbSize;

                BitmapSource thumbnail = null;

                // The stream is handed back alongside the bitmap and kept in a field so that
                // Dispose can release it when the thumb goes away.
                Gauge.GenerateThumbnail(thumbSize, out thumbnail, out bitmapMemoryStream);

                Thumbnail = thumbnail;
            }

            public Gauge Gauge { get; set; }
            public int ThumbSize { get; set; }
            public BitmapSource Thumbnail { get; set; }

            /// <summary>
            /// Builds a fresh full-size thumbnail on each read by calling the GenerateThumbnail
            /// overload that takes no size. Nothing is cached, and the stream from that call is not
            /// kept.
            /// </summary>
            public BitmapSource FullThumbnail
            {
                get
                {
                    BitmapSource thumbnail = null;
                    MemoryStream bitmapMemoryStream = null;

                    Gauge.GenerateThumbnail(out thumbnail, out bitmapMemoryStream);

                    return thumbnail;
                }
            }
        }

        /// <summary>
        /// Orders gauges by Name using string.CompareTo, which is culture-sensitive. This is the
        /// same comparison AddGauge(string) uses to decide where to insert.
        /// </summary>
        public class GaugeNameComparer : IComparer<Gauge>
        {
            public int Compare(Gauge left, Gauge right)
            {
                return left.Name.CompareTo(right.Name);
            }
        }

        static GaugeManager s_singleton = null;

        /// <summary>
        /// Characters rejected by IsGaugeNameValid, because a gauge name becomes a folder name.
        /// </summary>
        static string s_badDirNameChars = "\\/:*?\"<>|";

        /// <summary>
        /// Loaded gauges, kept sorted by name when filled through EnumerateGauges or
        /// AddGauge(string). The manager owns these objects and disposes them in Clear and
        /// RemoveGauge.
        /// </summary>
        List<Gauge> gaugeCache = new List<Gauge>();

        /// <summary>
        /// Only the gauges that passed GaugeMatchesFilter when they were added. Its contents can
        /// therefore be a subset of gaugeCache.
        /// </summary>
        ObservableCollection<GaugeThumb> gaugeThumbs = new ObservableCollection<GaugeThumb>();

        /// <summary>
        /// Prototype components keyed by XmlNodeName. GetComponent looks up entries here by node
        /// name.
        /// </summary>
        Dictionary<string, Component> components = new Dictionary<string, Component>();

        string gaugesRootDir;

        /// <summary>
        /// Created on first access. Every later access returns the same instance, so cache and
        /// thumbnails are shared application-wide.
        /// </summary>
        public static GaugeManager Singleton
        {
            get
            {
                if(s_singleton == null)
                {
                    s_singleton = new GaugeManager();
                }

                return s_singleton;
            }
        }

        /// <summary>
        /// Everything is inside one try block, and an exception is only written to Trace. A failure
        /// such as a duplicate XmlNodeName (Dictionary.Add throws on that) stops the remaining
        /// registrations, but the instance is still returned with fewer components.
        /// </summary>
        private GaugeManager()
        {
            try
            {
                // The filter must be a non-null string before first use, because
                // GaugeMatchesFilter calls Trim on it.
                GaugeThumbSize = 75;
                GaugeToolboxFilter = "";

                // Depends on ApplicationSettings.Singleton already having a DataDirectory when
                // this manager is first created.
                gaugesRootDir = Path.Combine(ApplicationSettings.Singleton.DataDirectory, Gauge.GaugesRootDir);

                Trace.WriteLine("GaugeManager: dir = '" + gaugesRootDir + "'");

                // Create our components as our base gauge implementation types.
                Trace.WriteLine("GaugeManager: Creating our components.");

                // Images
                AddComponent(new AnalogFace());
                AddComponent(new Bar());
                AddComponent(new Digit());
                AddComponent(new DynamicGaugeText());
                AddComponent(new GaugeImage());
                AddComponent(new GPlot());
                AddComponent(new ImageNeedle());
                AddComponent(new NonLinearImageNeedle());
                AddComponent(new MapDot());
                AddComponent(new MapPositionImage());
                AddComponent(new MapComponent());
                AddComponent(new Needle());
                AddComponent(new NonLinearNeedle());
                AddComponent(new StaticGaugeText());

                // Shapes
                AddComponent(new EllipseComponent());
                AddComponent(new FilledEllipseComponent());
                AddComponent(new RectangleComponent());
                AddComponent(new FilledRectangleComponent());

                // Paths
                AddComponent(new ArcComponent());
                AddComponent(new AnimatedArcComponent());
                AddComponent(new NonLinearAnimatedArcComponent());
                AddComponent(new PieComponent());
                AddComponent(new AnimatedPieComponent());
                AddComponent(new NonLinearAnimatedPieComponent());

                // Charts
                AddComponent(new ChartComponent());

                // Ticker Taps
                AddComponent(new TickerTapeComponent());

                Trace.WriteLine("GaugeManager: Constructor finished.");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        void AddComponent(Component component)
        {
            components.Add(component.XmlNodeName, component);
        }

        public void EnumerateGauges()
        {
            EnumerateGauges(null);
        }

        public delegate void EnumerateGaugesDelegate(Gauge gauge);

        /// <summary>
        /// With a null delegate, the cache and thumbnails are cleared and refilled. With a
        /// delegate, the cache is left untouched and each loaded gauge goes to the callback, which
        /// then owns it.
        /// </summary>
        public void EnumerateGauges(EnumerateGaugesDelegate enumerateGaugesDelegate)
        {
            try
            {
                if(enumerateGaugesDelegate == null)
                {
                    Clear();
                }

                // A fresh data folder has no gauges folder yet.
                Directory.CreateDirectory(gaugesRootDir);
                string[] dirs = Directory.GetDirectories(gaugesRootDir);
                // Array.Sort uses the default string comparer, so gauges are added in name order.
                // AddGauge(Gauge) appends without sorting, so this ordering is what keeps the
                // cache sorted.
                Array.Sort(dirs);

                foreach (string dir in dirs)
                {

                    // Only folders that contain the gauge file count as gauges. Other folders are
                    // silently skipped.
                    if (File.Exists(Path.Combine(dir, Gauge.GaugeFilename)))
                    {

                        Gauge gauge = null;

                        // A failure in one folder is traced and the loop moves on to the next
                        // folder. The gauge is non-null here only when construction succeeded and
                        // adding it or the callback threw, in which case it is disposed.
                        try
                        {
                            gauge = new Gauge(dir);

                            if(enumerateGaugesDelegate == null)
                            {
                                AddGauge(gauge);
                            }
                            else
                            {
                                enumerateGaugesDelegate(gauge);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Error constructing gauge from '" + dir + "': " + ex.Message + "\n" + ex.StackTrace);
                            if (gauge != null)
                            {
                                gauge.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(MethodBase.GetCurrentMethod().Name + ": exception " + ex);
                MessageBox.Show("Exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Matches names case-insensitively and removes at most the first match from each list. The
        /// thumb is taken out of the observable list before being disposed, so views no longer hold
        /// it.
        /// </summary>
        public void RemoveGauge(string gaugeName)
        {
            for (int i = 0; i < gaugeThumbs.Count; i++)
            {
                var thumb = gaugeThumbs[i];
                if (thumb.Gauge.Name.Equals(gaugeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    gaugeThumbs.RemoveAt(i);
                    thumb.Dispose();
                    break;
                }
            }

            for (int i = 0; i < gaugeCache.Count; i++)
            {
                var gauge = gaugeCache[i];
                if (gauge.Name.Equals(gaugeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    gaugeCache.RemoveAt(i);
                    gauge.Dispose();
                    break;
                }
            }
        }

        /// <summary>
        /// Loads the gauge from its toolbox folder and inserts it into both lists at its sorted
        /// position. Failures are traced and shown rather than thrown.
        /// </summary>
        public void AddGauge(string gaugeName)
        {
            try
            {
                Gauge gauge = new Gauge(Path.Combine(gaugesRootDir, gaugeName));

                // Insert the gauge into the cache sorted.
                bool inserted = false;
                // Inserts before the first entry whose name is not smaller. For example, with the
                // cache holding Alpha and Gamma, Beta compares greater than Alpha and not greater
                // than Gamma, so it goes in at index 1. A duplicate name lands in front of the
                // existing entry.
                for(int index = 0; index < gaugeCache.Count; ++index)
                {
                    if(gauge.Name.CompareTo(gaugeCache[index].Name) <= 0)
                    {
                        gaugeCache.Insert(index, gauge);
                        inserted = true;
                        break;
                    }
                }

                if (!inserted)
                    gaugeCache.Add(gauge);

                // Add the thumbnail sorted in case there is nothing in the cache yet
                // that would cause it to be inserted in the wrong order later.
                if (GaugeMatchesFilter(gauge))
                {
                    GaugeThumb gaugeThumb = new GaugeThumb(gauge, GaugeThumbSize);

                    inserted = false;
                    for(int index = 0; index < gaugeThumbs.Count; ++index)
                    {
                        if(gauge.Name.CompareTo(gaugeThumbs[index].Gauge.Name) <= 0)
                        {
                            gaugeThumbs.Insert(index, gaugeThumb);
                            inserted = true;
                            break;
                        }
                    }

                    if (!inserted)
                        gaugeThumbs.Add(gaugeThumb);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error adding gauge to toolbox list: " + ex);
                LanvaVanMessageBox.Show("Error adding gauge to toolbox list: " + ex);
            }
        }

        /// <summary>
        /// Appends without sorting, so callers must add in name order themselves, as
        /// EnumerateGauges does. Passing false for addThumbnail caches the gauge without any
        /// toolbox entry.
        /// </summary>
        public void AddGauge(Gauge gauge, bool addThumbnail = true)
        {
            gaugeCache.Add(gauge);

            if (addThumbnail && GaugeMatchesFilter(gauge))
            {
                GaugeThumb gaugeThumb = new GaugeThumb(gauge, GaugeThumbSize);

                gaugeThumbs.Add(gaugeThumb);
            }
        }

        /// <summary>
        /// Adds the thumbs to the toolbox list only, with a single Reset notification. The gauges
        /// behind them are not put into the cache.
        /// </summary>
        public void AddGauges(IEnumerable<GaugeThumb> gaugeThumbs)
        {
            this.gaugeThumbs.AddRange(gaugeThumbs);
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, unlike RemoveGauge. A lookup for speed
        /// does not find a cached Speed, and null comes back when nothing matches.
        /// </summary>
        public Gauge GetGauge(string name)
        {
            foreach (var g in gaugeCache)
            {
                if (g.Name.Equals(name))
                {
                    return g;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads a gauge from the sandbox gauges folder, flags it as a project gauge and returns it
        /// uncached, so the caller must dispose it. Any construction failure is traced and turned
        /// into null.
        /// </summary>
        public Gauge GetProjectGauge(string gaugeName)
        {
            Gauge gauge = null;

            var dir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), gaugeName);

            try
            {
                gauge = new Gauge(dir);
                gauge.IsProjectGauge = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error constructing gauge from '" + dir + "': " + ex.Message + "\n" + ex.StackTrace);
                if (gauge != null)
                {
                    gauge.Dispose();
                }
                return null;
            }

            return gauge;
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown node name throws KeyNotFoundException instead
        /// of returning null.
        /// </summary>
        public Component GetComponent(string xmlNodeName)
        {
            return components[xmlNodeName];
        }

        /// <summary>
        /// Thumbs are disposed before the gauges they point to. Clearing the observable list then
        /// raises one Reset for the toolbox.
        /// </summary>
        public void Clear()
        {
            foreach (var thumb in gaugeThumbs)
            {
                thumb.Dispose();
            }

            foreach (var gauge in gaugeCache)
            {
                gauge.Dispose();
            }

            gaugeCache.Clear();
            gaugeThumbs.Clear();
        }

        /// <summary>
        /// Drops and disposes the toolbox entries but keeps every cached gauge. This lets the
        /// thumbnails be rebuilt, for example after the filter changes.
        /// </summary>
        public void ClearThumbs()
        {
            foreach (var thumb in gaugeThumbs)
            {
                thumb.Dispose();
            }

            gaugeThumbs.Clear();
        }

        /// <summary>
        /// A failure to create the folder is rethrown with the folder path in the message.
        /// Exceptions from Save itself propagate unchanged.
        /// </summary>
        public void SaveGauge(Gauge gauge)
        {
            if (!Directory.Exists(gauge.GaugeDir))
            {
                try
                {
                    Directory.CreateDirectory(gauge.GaugeDir);
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not create gauge directory '" + gauge.GaugeDir + "': " + ex.Message);
                }
            }

            gauge.Save();
        }

        /// <summary>
        /// Checks only the loaded cache, with the same case-sensitive match as GetGauge. Folders on
        /// disk that were never loaded are not considered.
        /// </summary>
        public bool IsGaugeNameUnique(string gaugeName)
        {
            return GetGauge(gaugeName) == null;
        }

        /// <summary>
        /// Rejects null, empty, and any name containing one of the characters in s_badDirNameChars;
        /// the message lists those characters. Uniqueness is not checked here.
        /// </summary>
        public bool IsGaugeNameValid(string gaugeName, out string errorMessage)
        {
            if (gaugeName == null || gaugeName.Length == 0)
            {
                errorMessage = "You must specify a gauge name.";
                return false;
            }

            foreach (char c in gaugeName)
            {
                if (s_badDirNameChars.IndexOf(c) != -1)
                {
                    errorMessage = "Invalid gauge name '" + gaugeName + "'.\nA gauge name may not contain any of the following characters:\n" + s_badDirNameChars;
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Writes a default gauge into a sandbox folder named after the gauge and disposes it right
        /// away. Nothing is cached or given a thumbnail.
        /// </summary>
        public void CreateProjectGauge(string gaugeName)
        {
            var dir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), gaugeName);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            using (Gauge gauge = new Gauge())
            {
                gauge.SetDefaults();
                gauge.Name = gaugeName;
                gauge.GaugeDir = dir;

                gauge.Save();
            }
        }

        /// <summary>
        /// When the folder already exists, the user decides: Yes reuses it and returns true, No
        /// returns false. A creation error is shown to the user and returns false.
        /// </summary>
        public bool CreateGaugeDir(string gaugeName)
        {
            var dir = gaugesRootDir + @"\" + gaugeName;

            if (Directory.Exists(dir))
            {
                if (MessageBox.Show("A gauge directory named '" + gaugeName + "' already exists. Use it?", "Gauge Dir Exists", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    return true;
                }

                return false;
            }

            try
            {

                Directory.CreateDirectory(dir);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error creating directory '" + dir + "':\n" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies only the top-level files, overwriting any existing ones, and clears read-only on
        /// each copy so later saves can write it. It stops at the first failure and returns false,
        /// leaving the files already copied in place.
        /// </summary>
        public static bool CopyGaugeFiles(string sourceDir, string destDir)
        {
            string[] files = Directory.GetFiles(sourceDir);

            foreach (string file in files)
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    File.Copy(file, Path.Combine(destDir, fileInfo.Name), true);

                    var copiedFileInfo = new FileInfo(Path.Combine(destDir, fileInfo.Name));
                    if (copiedFileInfo.IsReadOnly)
                    {
                        copiedFileInfo.IsReadOnly = false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error copying '" + file + "' to '" + destDir + "':\n" + ex.Message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies a toolbox gauge directly into the sandbox root, not into its gauges folder,
        /// clears its read-only flag, and returns the folder name that was actually used. It
        /// returns null if the copy fails.
        /// </summary>
        public string CopyToolboxGaugeToTempDir(string gaugeName)
        {
            var tempToolboxDir = ProjectManager.Singleton.ProjectSandboxDir;

            if (!Directory.Exists(tempToolboxDir))
            {
                Directory.CreateDirectory(tempToolboxDir);
            }

            var dir = Path.Combine(tempToolboxDir, gaugeName);
            var newDir = dir;
            int counter = 0;
            // Each candidate is built from the base name. For example, if Speed and Speed (1) both
            // exist, counter reaches 2 and Speed (2) is created.
            while (Directory.Exists(newDir))
            {
                newDir = dir + " (" + ++counter + ")";
            }
            Directory.CreateDirectory(newDir);

            if (!CopyGaugeFiles(Path.Combine(gaugesRootDir, gaugeName), newDir))
                return null;

            using (var newGauge = new Gauge(newDir))
            {
                newGauge.IsReadOnly = false;
                newGauge.Save();
            }

            var dirInfo = new DirectoryInfo(newDir);

            return dirInfo.Name;
        }

        /// <summary>
        /// Takes a folder name returned by CopyToolboxGaugeToTempDir and copies it into the sandbox
        /// gauges folder under a free name, numbered the same way. The temporary copy is left in
        /// place, and the returned name can differ from gaugeName.
        /// </summary>
        public string CopyTempDirGaugeToProjectSandbox(string tempGaugeName, string gaugeName)
        {
            try
            {
                string gaugeRootDir = Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir);
                if (!Directory.Exists(gaugeRootDir))
                {
                    Directory.CreateDirectory(gaugeRootDir);
                }

                var dir = Path.Combine(gaugeRootDir, gaugeName);
                var newDir = dir;
                int counter = 0;
                while (Directory.Exists(newDir))
                {
                    newDir = dir + " (" + ++counter + ")";
                }
                Directory.CreateDirectory(newDir);
                if (!CopyGaugeFiles(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, tempGaugeName), newDir))
                    return null;

                var dirInfo = new DirectoryInfo(newDir);

                return dirInfo.Name;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error copying gauge '" + gaugeName + "' to project: " + ex);
                MessageBox.Show("Error copying gauge '" + gaugeName + "' to project:\n" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Copies into the clone folder, reusing it if it already exists and overwriting matching
        /// files. Any failure is traced and rethrown as a plain Exception carrying the original
        /// message.
        /// </summary>
        public void CloneProjectGauge(string origGaugeName, string cloneGaugeName)
        {
            try
            {
                var gaugeRootDir = Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir);
                string origDir = Path.Combine(gaugeRootDir, origGaugeName);
                string cloneDir = Path.Combine(gaugeRootDir, cloneGaugeName);

                if (!Directory.Exists(cloneDir))
                {
                    Directory.CreateDirectory(cloneDir);
                }

                if (!CopyGaugeFiles(origDir, cloneDir))
                {
                    throw new Exception("Error copying gauge files to clone.");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error cloning project gauge '" + origGaugeName + "':  " + ex);
                throw new Exception("Error cloning project gauge '" + origGaugeName + "':  " + ex.Message);
            }
        }

        /// <summary>
        /// May prompt the user through CreateGaugeDir. After copying, it reopens the clone and
        /// saves it with IsReadOnly false so the copy can be edited.
        /// </summary>
        public bool CloneGauge(string origGaugeName, string cloneGaugeName)
        {
            if (!CreateGaugeDir(cloneGaugeName))
                return false;

            var origDir = Path.Combine(gaugesRootDir, origGaugeName);
            var cloneDir = Path.Combine(gaugesRootDir, cloneGaugeName);

            if (!CopyGaugeFiles(origDir, cloneDir))
                return false;

            using (var gauge = new Gauge(cloneDir))
            {
                gauge.IsReadOnly = false;
                gauge.Save();
            }
            return true;
        }

        /// <summary>
        /// resourceRootDir is expected to hold a gauges folder, for example the unpackRootDir
        /// produced by UnpackLanvaVanResourceFile. If the position reset or save fails, the files
        /// have still been copied and only a trace line is written.
        /// </summary>
        public void CopyGaugeResource(string resourceRootDir, string resourceGaugeName, string newGaugeName)
        {
            if (!CreateGaugeDir(newGaugeName))
                return;

            string resourceGaugeDir = Path.Combine(Path.Combine(resourceRootDir, Gauge.GaugesRootDir), resourceGaugeName);
            string gaugeDir = Path.Combine(gaugesRootDir, newGaugeName);

            if (CopyGaugeFiles(resourceGaugeDir, gaugeDir))
            {
                // Force the x,y to zero when copying a gauge from a resource file to a
                // dashboard.
                try
                {
                    using (var gauge = new Gauge(gaugeDir))
                    {
                        gauge.X = gauge.Y = 0f;
                        gauge.IsReadOnly = false;
                        gauge.Save();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error fixing gauge properties when copying to toolbox: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Works like CopyGaugeResource but reads from the sandbox gauges folder and leaves
        /// IsReadOnly as it is.
        /// </summary>
        public void CopyGaugeFromProject(string projectGaugeName, string newGaugeName)
        {
            if (!CreateGaugeDir(newGaugeName))
                return;

            string projectGaugeDir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), projectGaugeName);
            string gaugeDir = Path.Combine(gaugesRootDir, newGaugeName);

            if (CopyGaugeFiles(projectGaugeDir, gaugeDir))
            {
                // Force the x,y to zero when copying a gauge from a projects to dashboard.
                try
                {
                    using (var gauge = new Gauge(gaugeDir))
                    {
                        gauge.X = gauge.Y = 0f;
                        gauge.Save();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error forcing gauge x,y to 0,0 when copying to toolbox: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Renames a sandbox gauge folder. All errors are rethrown with both paths in the message.
        /// </summary>
        public void RenameProjectGauge(string oldGaugeName, string newGaugeName)
        {
            var oldGaugeDir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), oldGaugeName);
            var newGaugeDir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), newGaugeName);

            try
            {
                if (oldGaugeName.Equals(newGaugeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // A case change only, so we must rename to a temp dir and then to
                    // new dir because we're on a case INSENSITIVE file system.
                    Random rnd = new Random();
                    string tempGauge = null;
                    string tempGaugeDirName = null;
                    DirectoryInfo info = null;
                    // Tries random names until one is free, moves the folder there, and then lets
                    // the final Move rename it. For example, speed becomes TempGauge plus a number
                    // and then Speed.
                    do
                    {
                        tempGauge = "TempGauge" + rnd.Next();
                        tempGaugeDirName = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), tempGauge);
                        info = new DirectoryInfo(tempGaugeDirName);
                    } while (info.Exists);

                    Directory.Move(oldGaugeDir, tempGaugeDirName);
                    oldGaugeDir = tempGaugeDirName;
                }

                Directory.Move(oldGaugeDir, newGaugeDir);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error renaming project gauge directory '" + oldGaugeDir + "' to '" + newGaugeDir + "': " + ex);
                throw new Exception("Error renaming project gauge directory '" + oldGaugeDir + "' to '" + newGaugeDir + "':\n" + ex.Message);
            }
        }

        /// <summary>
        /// Toolbox counterpart of RenameProjectGauge. Instead of throwing, it shows the error and
        /// returns false; on success it returns true.
        /// </summary>
        public bool RenameGauge(string oldGaugeName, string newGaugeName)
        {
            var oldGaugeDir = Path.Combine(gaugesRootDir, oldGaugeName);
            var newGaugeDir = Path.Combine(gaugesRootDir, newGaugeName);

            try
            {
                if (oldGaugeName.Equals(newGaugeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // A case change only, so we must rename to a temp dir and then to
                    // new dir because we're on a case INSENSITIVE file system.
                    Random rnd = new Random();
                    string tempGauge = null;
                    string tempGaugeDirName = null;
                    DirectoryInfo info = null;
                    do
                    {
                        tempGauge = "TempGauge" + rnd.Next();
                        tempGaugeDirName = Path.Combine(Singleton.GaugeRootDir, tempGauge);
                        info = new DirectoryInfo(tempGaugeDirName);
                    } while (info.Exists);

                    Directory.Move(oldGaugeDir, tempGaugeDirName);
                    oldGaugeDir = tempGaugeDirName;
                }

                Directory.Move(oldGaugeDir, newGaugeDir);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error renaming toolbox gauge directory '" + oldGaugeDir + "' to '" + newGaugeDir + "':\n" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the sandbox gauge into a new folder under TempDir with a random numeric name not
        /// already in use. It returns that path, or null when copying fails.
        /// </summary>
        public string BackupProjectGauge(string gaugeName)
        {
            try
            {
                var gaugeDir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), gaugeName);

                if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
                {
                    Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
                }

                Random rnd = new Random();
                string backupDir = null;
                while (backupDir == null || Directory.Exists(backupDir))
                {
                    backupDir = Path.Combine(ApplicationSettings.Singleton.TempDir, rnd.Next().ToString());
                }
                Directory.CreateDirectory(backupDir);

                if (!CopyGaugeFiles(gaugeDir, backupDir))
                    return null;

                return backupDir;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error backing up project gauge '" + gaugeName + "':\n" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Moves the folder instead of copying it, so the sandbox gauge is gone until
        /// MoveBackupGaugeToProject or RestoreProjectGaugeFromBackup puts it back. It returns the
        /// backup path, or null on error.
        /// </summary>
        public string MoveProjectGaugeToBackup(string gaugeName)
        {
            try
            {
                var gaugeDir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), gaugeName);

                if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
                {
                    Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
                }

                Random rnd = new Random();
                string backupDir = null;
                while (backupDir == null || Directory.Exists(backupDir))
                {
                    backupDir = Path.Combine(ApplicationSettings.Singleton.TempDir, rnd.Next().ToString());
                }

                Directory.Move(gaugeDir, backupDir);

                return backupDir;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error backing up project gauge '" + gaugeName + "':\n" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Directory.Move throws when the destination exists. The gauge folder must therefore be
        /// absent, which it is after MoveProjectGaugeToBackup.
        /// </summary>
        public bool MoveBackupGaugeToProject(string gaugeName, string backupDir)
        {
            try
            {
                var projectGaugeDir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), gaugeName);
                Directory.Move(backupDir, projectGaugeDir);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error restoring backed up project gauge '" + gaugeName + "' from '" + backupDir + "':\n" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes the project's gauges folder an exact copy of the sandbox: the old folder is
        /// deleted first, so gauges removed from the sandbox disappear from the project. A failed
        /// gauge copy shows its own message and the loop continues with the next gauge.
        /// </summary>
        public void CopySandboxGaugesToProject(Project project)
        {
            string gaugeDir = Path.Combine(project.DirName, Gauge.GaugesRootDir);

            // Clean out the gauge dir.
            if (Directory.Exists(gaugeDir))
            {
                Directory.Delete(gaugeDir, true);
            }

            // Copy all of our temp gauges into it.
            DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir));
            if (dirInfo.Exists)
            {
                foreach (DirectoryInfo di in dirInfo.GetDirectories())
                {
                    var dir = Path.Combine(gaugeDir, di.Name);
                    Directory.CreateDirectory(dir);

                    CopyGaugeFiles(di.FullName, dir);
                }
            }
        }

        /// <summary>
        /// A folder that does not exist counts as success. Only a failed recursive delete is shown
        /// to the user and returns false.
        /// </summary>
        bool DeleteGaugeHelper(string gaugePath)
        {
            try
            {
                if (Directory.Exists(gaugePath))
                {
                    Directory.Delete(gaugePath, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error deleting gauge directory '" + gaugePath + "': " + ex);
                MessageBox.Show("Error deleting gauge directory '" + gaugePath + "':\n" + ex.Message);
                return false;
            }
            return true;
        }

        public bool DeleteGauge(string gaugeName)
        {
            var gaugePath = Path.Combine(gaugesRootDir, gaugeName);

            return DeleteGaugeHelper(gaugePath);
        }

        /// <summary>
        /// ClearGauges is called on the project before the sandbox folder is deleted.
        /// </summary>
        public bool DeleteProjectGauge(Project project, string gaugeName)
        {
            project.ClearGauges();

            var gaugePath = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), gaugeName);

            return DeleteGaugeHelper(gaugePath);
        }

        /// <summary>
        /// Unlike MoveBackupGaugeToProject, this deletes any existing sandbox folder first so the
        /// Move cannot collide. Exceptions are not caught here and propagate to the caller.
        /// </summary>
        public void RestoreProjectGaugeFromBackup(Project project, string gaugeName, string backupDir)
        {
            project.ClearGauges();

            var gaugeDir = Path.Combine(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir), gaugeName);

            if (Directory.Exists(gaugeDir))
            {
                Directory.Delete(gaugeDir, true);
            }

            Directory.Move(backupDir, gaugeDir);
        }

        /// <summary>
        /// Builds the pack in a fresh random folder under TempDir. A single gauge names the file
        /// after that gauge; any other count, including zero, uses the pack name.
        /// </summary>
        public string CreateLanvaVanResourceFileFromGauges(IList<Gauge> gauges)
        {
            if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
            {
                Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
            }

            Random rnd = new Random();
            string tempDir = null;
            while (tempDir == null || Directory.Exists(tempDir))
            {
                tempDir = Path.Combine(ApplicationSettings.Singleton.TempDir, rnd.Next().ToString());
            }
            Directory.CreateDirectory(tempDir);

            string resourceFilename = null;

            if (gauges.Count == 1)
            {
                resourceFilename = Path.Combine(tempDir, gauges[0].Name + LanvaVanResourceExtension);
            }
            else
            {
                resourceFilename = Path.Combine(tempDir, "LanvaVan Gauge Pack" + LanvaVanResourceExtension);
            }

            return CreateLanvaVanResourceFileFromGauges(resourceFilename, gauges);
        }

        /// <summary>
        /// Returns null as soon as it meets a gauge folder with no files; the using block still
        /// closes the zip file. Otherwise it returns the path it was given.
        /// </summary>
        public string CreateLanvaVanResourceFileFromGauges(string resourceFilename, IList<Gauge> gauges)
        {
            using (ZipOutputStream s = new ZipOutputStream(File.Create(resourceFilename)))
            {

                s.SetLevel(9); // 0 - store only to 9 - means best compression

                byte[] buffer = new byte[4096];

                foreach (var gauge in gauges)
                {
                    string[] files = Directory.GetFiles(gauge.GaugeDir);
                    if (files.Length == 0)
                        return null;

                    foreach (string file in files)
                    {
                        // Entries are stored as gauges folder, then gauge name, then file name,
                        // the layout UnpackLanvaVanResourceFile and CopyGaugeResource read back.
                        ZipEntry entry = new ZipEntry(Path.Combine(Gauge.GaugesRootDir, Path.Combine(gauge.Name, Path.GetFileName(file))));
                        entry.DateTime = DateTime.Now;
                        s.PutNextEntry(entry);

                        using (FileStream fs = File.OpenRead(file))
                        {
                            int sourceBytes;
                            // Copies in 4096-byte chunks until Read returns 0. The last pass
                            // writes zero bytes.
                            do
                            {
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                s.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                }
            }

            return resourceFilename;
        }

        /// <summary>
        /// Extracts into a new random folder under TempDir and reports that folder as
        /// unpackRootDir. gaugeNames lists the folder names found under its gauges folder, or stays
        /// null when the pack has none.
        /// </summary>
        public void UnpackLanvaVanResourceFile(string resourceFilename, out string unpackRootDir, out string[] gaugeNames)
        {
            if (!Directory.Exists(ApplicationSettings.Singleton.TempDir))
            {
                Directory.CreateDirectory(ApplicationSettings.Singleton.TempDir);
            }

            Random rnd = new Random();
            string tempDir = null;
            while (tempDir == null || Directory.Exists(tempDir))
            {
                tempDir = Path.Combine(ApplicationSettings.Singleton.TempDir, rnd.Next().ToString());
            }
            Directory.CreateDirectory(tempDir);

            unpackRootDir = tempDir;

            gaugeNames = null;

            using (ZipInputStream s = new ZipInputStream(File.OpenRead(resourceFilename)))
            {
                ZipEntry theEntry;

                while ((theEntry = s.GetNextEntry()) != null)
                {
                    var entryDirName = Path.GetDirectoryName(theEntry.Name);
                    var entryFileName = Path.GetFileName(theEntry.Name);
                    var filePathName = Path.Combine(tempDir, entryFileName);

                    // Entries whose folder would resolve outside tempDir, such as one containing
                    // .., are skipped entirely. Entries without a folder part are written directly
                    // into tempDir.
                    if (entryDirName.Length > 0)
                    {
                        var entryPathName = Path.Combine(tempDir, entryDirName);
                        if (!IsPathInsideDir(tempDir, entryPathName))
                        {
                            continue;
                        }
                        Directory.CreateDirectory(entryPathName);
                        filePathName = Path.Combine(entryPathName, entryFileName);
                    }

                    // Folder-only entries have an empty file name and are not written as files.
                    // The full file path is checked against tempDir again before anything is
                    // created.
                    if (entryFileName != String.Empty && IsPathInsideDir(tempDir, filePathName))
                    {
                        using (FileStream streamWriter = File.Create(filePathName))
                        {

                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            string gaugesDir = Path.Combine(tempDir, Gauge.GaugesRootDir);
            if (Directory.Exists(gaugesDir))
            {
                string[] gaugeDirs = Directory.GetDirectories(gaugesDir);

                gaugeNames = new string[gaugeDirs.Length];
                int i = 0;
                foreach (string dir in gaugeDirs)
                {
                    gaugeNames[i++] = Path.GetFileName(dir);
                }
            }
        }

        /// <summary>
        /// Compares full paths with a trailing separator on both sides. For example, the root
        /// C:\T\1\ accepts C:\T\1\a\ and C:\T\1 itself, because it becomes C:\T\1\, but rejects
        /// C:\T\12\ and C:\T\1\..\x, which resolves to C:\T\x\. The comparison ignores case.
        /// </summary>
        private static bool IsPathInsideDir(string baseDir, string path)
        {
            var separator = Path.DirectorySeparatorChar.ToString();
            var root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(separator))
            {
                root += separator;
            }
            var fullPath = Path.GetFullPath(path) + separator;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public string GaugeToolboxFilter { get; set; }
        public int GaugeThumbSize { get; set; }

        /// <summary>
        /// Returns the live cache rather than a copy. Changes made through it bypass the thumbnail
        /// list.
        /// </summary>
        public List<Gauge> GaugeList
        {
            get
            {
                return gaugeCache;
            }
        }

        public ObservableCollection<GaugeThumb> GaugeThumbs
        {
            get
            {
                return gaugeThumbs;
            }
        }

        public IDictionary<string, Component> ComponentList
        {
            get
            {
                return components;
            }
        }

        public string GaugeRootDir
        {
            get
            {
                return gaugesRootDir;
            }
        }

        /// <summary>
        /// The filter is trimmed and lower-cased, and an empty filter matches everything. For
        /// example, a filter of " RPM " becomes rpm and matches a gauge whose name or any input tag
        /// contains it, such as EngineRPM.
        /// </summary>
        public bool GaugeMatchesFilter(Gauge gauge)
        {
            string filter = GaugeToolboxFilter.Trim().ToLower();

            if (String.IsNullOrEmpty(filter))
                return true;

            if (gauge.Name.ToLower().Contains(filter))
                return true;

            foreach (var input in gauge.Inputs)
            {
                if (input.Tag.ToLower().Contains(filter))
                    return true;
            }

            return false;
        }
    }
}
