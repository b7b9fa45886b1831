using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;

namespace WelriRa
{
    /// <summary>
    /// Laps, start/finish, splits and segments of a loaded data file. Positions and distances are in
    /// the units of the GPS X/Y columns (world units), times in the units of the time column.
    /// Lap and segment numbers are zero-based.
    /// </summary>
    public partial class DataProfile
    {
        /// <summary>
        /// A split point on the track; splits divide every lap into segments.
        /// </summary>
        public class SplitElement
        {
            public SplitElement()
            {
            }

            public SplitElement(SplitElement other)
            {
                this.Name = other.Name;
                this.Number = other.Number;
                this.X = other.X;
                this.Y = other.Y;
            }

            public string Name { get; set; }
            public int Number { get; set; }
            public double X { get; set; }
            public double Y { get; set; }

            public override string ToString()
            {
                return this.Name;
            }
        }

        /// <summary>
        /// One lap: rows Start to End (exclusive), its time and, for each segment, the row it starts
        /// at and its time.
        /// </summary>
        private class Lap
        {
            public int Start;
            public int End;
            public int TimeRow;         // row whose time ends the lap
            public double Time;
            public bool Complete;       // went from start (or start/finish) to finish
            public int[] SegmentStarts;
            public double[] SegmentTimes;
        }

        private readonly List<Lap> laps = new List<Lap>();
        private double[] lapRowTimes = new double[0];
        private double[] lapRowX = new double[0];
        private double[] lapRowY = new double[0];
        private double[] lapRowDistance = new double[0];
        private int fastestLap;

        #region Course settings

        public bool ClosedCourse { get; set; } = true;
        public Point LapStart { get; set; }
        public Point LapEnd { get; set; }

        /// <summary>
        /// True once the start came from the UI; until then (and while LapStart is unset) the first
        /// GPS point of the file is taken as the start.
        /// </summary>
        public bool StartFinishSetInUI { get; set; }

        /// <summary>
        /// Radius around the start, finish and split points, in world units, within which the track
        /// counts as passing them.
        /// </summary>
        public double StartFinishDistanceThreshold { get; set; } = 50.0;
        public bool ShowDistanceThreshold { get; set; } = true;
        public bool IgnoreFirstLap { get; set; }
        public bool IgnoreLastLap { get; set; }

        /// <summary>
        /// Seconds after crossing the line during which the current lap time shows the lap just
        /// finished.
        /// </summary>
        public double LapTimeHoldSecs { get; set; }
        public int LapToDraw { get; set; }

        public ObservableCollection<SplitElement> SplitList { get; } = new ObservableCollection<SplitElement>();

        public void SetOpenCourseStart()
        {
            this.SetOpenCourseStart(this.CurrentWorldPosition);
        }

        public void SetOpenCourseStart(Point start)
        {
            this.ClosedCourse = false;
            this.LapStart = start;
            this.StartFinishSetInUI = true;
        }

        public void SetOpenCourseFinish()
        {
            this.SetOpenCourseFinish(this.CurrentWorldPosition);
        }

        public void SetOpenCourseFinish(Point finish)
        {
            this.ClosedCourse = false;
            this.LapEnd = finish;
        }

        public void SetClosedCourse(DataProfile other)
        {
            this.ClosedCourse = other.ClosedCourse;
        }

        public void AddSplit(SplitElement split)
        {
            this.SplitList.Add(split);
            this.InitializeSegments();
        }

        /// <summary>
        /// Removes the split at the same point, which need not be the same object.
        /// </summary>
        public void RemoveSplit(SplitElement split)
        {
            for (int i = 0; i < this.SplitList.Count; ++i)
            {
                if (this.SplitList[i].X == split.X && this.SplitList[i].Y == split.Y)
                {
                    this.RemoveSplitAt(i);
                    return;
                }
            }
        }

        public void RemoveSplitAt(int index)
        {
            this.SplitList.RemoveAt(index);
            this.InitializeSegments();
        }

        public bool HasASplitAtSamePointAs(SplitElement split)
        {
            foreach (SplitElement s in this.SplitList)
            {
                if (s.X == split.X && s.Y == split.Y)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the course, lap settings and splits of another profile (used by the copy constructor).
        /// </summary>
        private void CopyLapSettingsFrom(DataProfile other)
        {
            this.ClosedCourse = other.ClosedCourse;
            this.LapStart = other.LapStart;
            this.LapEnd = other.LapEnd;
            this.StartFinishSetInUI = other.StartFinishSetInUI;
            this.StartFinishDistanceThreshold = other.StartFinishDistanceThreshold;
            this.ShowDistanceThreshold = other.ShowDistanceThreshold;
            this.IgnoreFirstLap = other.IgnoreFirstLap;
            this.IgnoreLastLap = other.IgnoreLastLap;
            this.LapTimeHoldSecs = other.LapTimeHoldSecs;
            this.LapToDraw = other.LapToDraw;
            this.SplitList.Clear();
            foreach (SplitElement s in other.SplitList)
            {
                this.SplitList.Add(new SplitElement(s));
            }
        }

        #endregion

        #region Lap detection

        /// <summary>
        /// Finds the laps from the GPS track. Closed course: a lap runs from one pass of the
        /// start/finish to the next, with the part before the first pass and after the last one as
        /// partial laps. Open course: a lap runs from a pass of the start to the next pass of the
        /// finish. A pass is a stretch of rows within StartFinishDistanceThreshold of the point; it
        /// is placed at its row closest to the point. Without any pass the whole file is one lap.
        /// </summary>
        public void InitializeLapOffsets()
        {
            int rowCount = this.RowCount;
            bool gps = this.HasGpsXYData;
            this.lapRowTimes = new double[rowCount];
            this.lapRowX = new double[rowCount];
            this.lapRowY = new double[rowCount];
            this.lapRowDistance = new double[rowCount];
            int lastValid = -1;
            for (int row = 0; row < rowCount; ++row)
            {
                this.lapRowTimes[row] = this.GetDataValueAtRowIndex(row, this.TimeColumnIndex);
                this.lapRowX[row] = gps ? this.GetDataValueAtRowIndex(row, this.GpsXColumnIndex) : double.NaN;
                this.lapRowY[row] = gps ? this.GetDataValueAtRowIndex(row, this.GpsYColumnIndex) : double.NaN;
                this.lapRowDistance[row] = row > 0 ? this.lapRowDistance[row - 1] : 0;
                if (double.IsNaN(this.lapRowX[row]) || double.IsNaN(this.lapRowY[row]))
                    continue;
                if (lastValid >= 0)
                {
                    this.lapRowDistance[row] += WorldDistance(this.lapRowX[lastValid], this.lapRowY[lastValid], this.lapRowX[row], this.lapRowY[row]);
                }
                else if (!this.StartFinishSetInUI && this.LapStart == default(Point))
                {
                    this.LapStart = new Point(this.lapRowX[row], this.lapRowY[row]);
                }
                lastValid = row;
            }
            if (lastValid >= 0 && this.LapEnd == default(Point))
            {
                this.LapEnd = new Point(this.lapRowX[lastValid], this.lapRowY[lastValid]);
            }

            this.laps.Clear();
            List<int> starts = this.FindPasses(this.LapStart);
            if (this.ClosedCourse)
            {
                if (starts.Count > 0 && starts[0] > 0)
                    this.AddLap(0, starts[0], starts[0], false);
                for (int i = 0; i + 1 < starts.Count; ++i)
                {
                    this.AddLap(starts[i], starts[i + 1], starts[i + 1], true);
                }
                if (starts.Count > 0 && starts[starts.Count - 1] < rowCount - 1)
                    this.AddLap(starts[starts.Count - 1], rowCount, rowCount - 1, false);
            }
            else
            {
                List<int> finishes = this.FindPasses(this.LapEnd);
                for (int i = 0; i < starts.Count; ++i)
                {
                    int nextStart = i + 1 < starts.Count ? starts[i + 1] : rowCount;
                    int finish = finishes.Find(f => f > starts[i]);
                    if (finish > starts[i] && finish < nextStart)
                        this.AddLap(starts[i], finish + 1, finish, true);
                    else if (i + 1 == starts.Count && starts[i] < rowCount - 1)
                        this.AddLap(starts[i], rowCount, rowCount - 1, false);
                }
            }
            if (this.laps.Count == 0 && rowCount > 0)
                this.AddLap(0, rowCount, rowCount - 1, false);

            if (this.IgnoreFirstLap && this.laps.Count > 1)
                this.laps.RemoveAt(0);
            if (this.IgnoreLastLap && this.laps.Count > 1)
                this.laps.RemoveAt(this.laps.Count - 1);

            this.fastestLap = Math.Max(0, this.FindFastestLap(this.laps.Count));
            this.InitializeSegments();
            Trace.WriteLine("Found " + this.laps.Count + " lap(s) in " + this.DataFilename);

            // Calculators with per-lap results depend on the laps just found.
            foreach (Calculator calculator in this.Calculators)
            {
                if (calculator is LapSummaryCalculator)
                    calculator.Initialize(this);
            }
        }

        private void AddLap(int start, int end, int timeRow, bool complete)
        {
            Lap lap = new Lap { Start = start, End = end, TimeRow = timeRow, Complete = complete };
            lap.Time = this.lapRowTimes[timeRow] - this.lapRowTimes[start];
            this.laps.Add(lap);
        }

        /// <summary>
        /// Rows where the track passes the point: for each stretch of rows within the threshold, the
        /// row closest to the point.
        /// </summary>
        private List<int> FindPasses(Point p)
        {
            List<int> passes = new List<int>();
            int best = -1;
            double bestDistance = double.MaxValue;
            for (int row = 0; row < this.lapRowX.Length; ++row)
            {
                double d = WorldDistance(this.lapRowX[row], this.lapRowY[row], p.X, p.Y);
                if (double.IsNaN(d))
                    continue;
                if (d <= this.StartFinishDistanceThreshold)
                {
                    if (d < bestDistance)
                    {
                        best = row;
                        bestDistance = d;
                    }
                }
                else if (best >= 0)
                {
                    passes.Add(best);
                    best = -1;
                    bestDistance = double.MaxValue;
                }
            }
            if (best >= 0)
                passes.Add(best);
            return passes;
        }

        /// <summary>
        /// Splits each lap into segments at the rows where it passes the split points (within the
        /// threshold), in the order the lap passes them.
        /// </summary>
        private void InitializeSegments()
        {
            foreach (Lap lap in this.laps)
            {
                List<int> starts = new List<int> { lap.Start };
                foreach (SplitElement split in this.SplitList)
                {
                    int row = this.GetClosestLapRow(lap.Start + 1, lap.End, split.X, split.Y);
                    if (row >= 0 && !starts.Contains(row) &&
                        WorldDistance(this.lapRowX[row], this.lapRowY[row], split.X, split.Y) <= this.StartFinishDistanceThreshold)
                    {
                        starts.Add(row);
                    }
                }
                starts.Sort();
                lap.SegmentStarts = starts.ToArray();
                lap.SegmentTimes = new double[starts.Count];
                for (int i = 0; i < starts.Count; ++i)
                {
                    int endRow = i + 1 < starts.Count ? starts[i + 1] : lap.TimeRow;
                    lap.SegmentTimes[i] = this.lapRowTimes[endRow] - this.lapRowTimes[starts[i]];
                }
            }
            this.lapValuesRow = -2;
        }

        private static double WorldDistance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        /// <summary>
        /// Row between start and end (exclusive) closest to the point; -1 if none has a position.
        /// </summary>
        private int GetClosestLapRow(int start, int end, double x, double y)
        {
            int best = -1;
            double bestDistance = double.MaxValue;
            for (int row = start; row < end; ++row)
            {
                double d = WorldDistance(this.lapRowX[row], this.lapRowY[row], x, y);
                if (d < bestDistance)
                {
                    best = row;
                    bestDistance = d;
                }
            }
            return best;
        }

        /// <summary>
        /// Fastest of the first lapCount laps, preferring complete laps; -1 if there are none.
        /// </summary>
        private int FindFastestLap(int lapCount)
        {
            int best = -1;
            for (int i = 0; i < lapCount; ++i)
            {
                if (best < 0 || (this.laps[i].Complete && !this.laps[best].Complete) ||
                    (this.laps[i].Complete == this.laps[best].Complete && this.laps[i].Time < this.laps[best].Time))
                {
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Lap of the row; rows before the first lap count as the first lap, rows after a lap's end
        /// as that lap.
        /// </summary>
        private int FindLap(int row)
        {
            int lap = 0;
            while (lap + 1 < this.laps.Count && this.laps[lap + 1].Start <= row)
                ++lap;
            return lap;
        }

        /// <summary>
        /// Time since the start of rows start..end (exclusive) at the row closest to the point.
        /// </summary>
        private double GetSamePosElapsed(int start, int end, double x, double y)
        {
            int row = this.GetClosestLapRow(start, end, x, y);
            return row < 0 ? 0 : this.lapRowTimes[row] - this.lapRowTimes[start];
        }

        #endregion

        #region Laps

        public int LapCount
        {
            get { return this.laps.Count; }
        }

        public int FastestLap
        {
            get { return this.fastestLap; }
        }

        public double FastestLapTime
        {
            get { return this.laps.Count > 0 ? this.laps[this.fastestLap].Time : 0; }
        }

        public double GetLapTime(int lap)
        {
            return this.laps[lap].Time;
        }

        /// <summary>
        /// First row of the lap; for lap == LapCount the row after the last lap.
        /// </summary>
        public int GetLapOffset(int lap)
        {
            if (lap < this.laps.Count)
                return this.laps[lap].Start;
            return this.laps.Count > 0 ? this.laps[this.laps.Count - 1].End : 0;
        }

        public int GetLapRowCount(int lap)
        {
            return this.laps[lap].End - this.laps[lap].Start;
        }

        public int GetLapNumberAtRowIndex(int row)
        {
            return this.FindLap(row);
        }

        public double GetLapTimeAtRowIndex(int row)
        {
            if (this.laps.Count == 0)
                return 0;
            return this.lapRowTimes[row] - this.lapRowTimes[this.laps[this.FindLap(row)].Start];
        }

        public double GetLapDistanceAtRowIndex(int row)
        {
            if (this.laps.Count == 0)
                return 0;
            return this.lapRowDistance[row] - this.lapRowDistance[this.laps[this.FindLap(row)].Start];
        }

        /// <summary>
        /// Row of the fastest lap closest to the given world position.
        /// </summary>
        public int GetFastestLapSamePosRow(double x, double y)
        {
            Lap lap = this.laps[this.fastestLap];
            return this.GetClosestLapRow(lap.Start, lap.End, x, y);
        }

        public Point CurrentWorldPosition
        {
            get { return new Point(this.GetCurrentDataValue(this.GpsXColumnIndex), this.GetCurrentDataValue(this.GpsYColumnIndex)); }
        }

        #endregion

        #region Current lap and segment values

        private int lapValuesRow = -2;
        private double lapValuesTime;
        private int currentLap, fastestLapSoFar, currentSegment, sameSegmentFastestLap, sameSegmentFastestSoFarLap;
        private double lapsRemaining, currentLapTime, currentLapDistance, previousLapTime, fastestLapSamePosTimeDiff,
            fastestLapSoFarTime, fastestLapSoFarSamePosTimeDiff, totalSegmentCount, segmentsRemaining, currentSegmentTime,
            previousSegmentTime, sameSegmentFastestLapTime, sameSegmentFastestLapSamePosTimeDiff, sameSegmentFastestLapSoFarTime,
            sameSegmentFastestLapSoFarSamePosTimeDiff, sameSegmentFastestTime, sameSegmentFastestSamePosTimeDiff,
            sameSegmentFastestSoFarTime, sameSegmentFastestSoFarSamePosTimeDiff;

        public int CurrentLap { get { this.UpdateCurrentLapValues(); return this.currentLap; } }
        public double LapsRemaining { get { this.UpdateCurrentLapValues(); return this.lapsRemaining; } }
        public double CurrentLapTime { get { this.UpdateCurrentLapValues(); return this.currentLapTime; } }
        public double CurrentLapDistance { get { this.UpdateCurrentLapValues(); return this.currentLapDistance; } }
        public double PreviousLapTime { get { this.UpdateCurrentLapValues(); return this.previousLapTime; } }
        public double FastestLapSamePosTimeDiff { get { this.UpdateCurrentLapValues(); return this.fastestLapSamePosTimeDiff; } }
        public int FastestLapSoFar { get { this.UpdateCurrentLapValues(); return this.fastestLapSoFar; } }
        public double FastestLapSoFarTime { get { this.UpdateCurrentLapValues(); return this.fastestLapSoFarTime; } }
        public double FastestLapSoFarSamePosTimeDiff { get { this.UpdateCurrentLapValues(); return this.fastestLapSoFarSamePosTimeDiff; } }
        public double TotalSegmentCount { get { this.UpdateCurrentLapValues(); return this.totalSegmentCount; } }
        public double SegmentsRemaining { get { this.UpdateCurrentLapValues(); return this.segmentsRemaining; } }
        public int CurrentSegment { get { this.UpdateCurrentLapValues(); return this.currentSegment; } }
        public double CurrentSegmentTime { get { this.UpdateCurrentLapValues(); return this.currentSegmentTime; } }
        public double PreviousSegmentTime { get { this.UpdateCurrentLapValues(); return this.previousSegmentTime; } }
        public double SameSegmentFastestLapTime { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestLapTime; } }
        public double SameSegmentFastestLapSamePosTimeDiff { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestLapSamePosTimeDiff; } }
        public double SameSegmentFastestLapSoFarTime { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestLapSoFarTime; } }
        public double SameSegmentFastestLapSoFarSamePosTimeDiff { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestLapSoFarSamePosTimeDiff; } }
        public double SameSegmentFastestTime { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestTime; } }
        public int SameSegmentFastestLap { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestLap; } }
        public double SameSegmentFastestSamePosTimeDiff { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestSamePosTimeDiff; } }
        public double SameSegmentFastestSoFarTime { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestSoFarTime; } }
        public int SameSegmentFastestSoFarLap { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestSoFarLap; } }
        public double SameSegmentFastestSoFarSamePosTimeDiff { get { this.UpdateCurrentLapValues(); return this.sameSegmentFastestSoFarSamePosTimeDiff; } }

        /// <summary>
        /// Works out every current lap and segment value for CurrentRow/CurrentTime, once per
        /// position. Laps with no value give -1 (shown as 0), times 0.
        /// </summary>
        private void UpdateCurrentLapValues()
        {
            int row = this.CurrentRow;
            double time = this.CurrentTime;
            if (row == this.lapValuesRow && time.Equals(this.lapValuesTime))
                return;
            this.lapValuesRow = row;
            this.lapValuesTime = time;

            this.currentLap = this.currentSegment = 0;
            this.fastestLapSoFar = this.sameSegmentFastestLap = this.sameSegmentFastestSoFarLap = -1;
            this.lapsRemaining = this.currentLapTime = this.currentLapDistance = this.previousLapTime = 0;
            this.fastestLapSamePosTimeDiff = this.fastestLapSoFarTime = this.fastestLapSoFarSamePosTimeDiff = 0;
            this.totalSegmentCount = this.segmentsRemaining = this.currentSegmentTime = this.previousSegmentTime = 0;
            this.sameSegmentFastestLapTime = this.sameSegmentFastestLapSamePosTimeDiff = 0;
            this.sameSegmentFastestLapSoFarTime = this.sameSegmentFastestLapSoFarSamePosTimeDiff = 0;
            this.sameSegmentFastestTime = this.sameSegmentFastestSamePosTimeDiff = 0;
            this.sameSegmentFastestSoFarTime = this.sameSegmentFastestSoFarSamePosTimeDiff = 0;
            if (this.laps.Count == 0 || row < 0 || row >= this.lapRowTimes.Length)
                return;

            int lapIndex = this.FindLap(row);
            Lap lap = this.laps[lapIndex];
            bool inLap = row >= lap.Start && row < lap.End;
            double x = this.lapRowX[row], y = this.lapRowY[row];
            double elapsed = inLap ? time - this.lapRowTimes[lap.Start] : (row < lap.Start ? 0 : lap.Time);

            this.currentLap = lapIndex;
            this.lapsRemaining = this.laps.Count - lapIndex - 1;
            this.currentLapTime = elapsed;
            if (inLap && lapIndex > 0 && elapsed < this.LapTimeHoldSecs)
                this.currentLapTime = this.laps[lapIndex - 1].Time;
            this.currentLapDistance = row < lap.Start ? 0 : this.lapRowDistance[Math.Min(row, lap.End - 1)] - this.lapRowDistance[lap.Start];
            this.previousLapTime = lapIndex > 0 ? this.laps[lapIndex - 1].Time : 0;

            Lap fastest = this.laps[this.fastestLap];
            if (inLap)
                this.fastestLapSamePosTimeDiff = elapsed - this.GetSamePosElapsed(fastest.Start, fastest.End, x, y);
            this.fastestLapSoFar = this.FindFastestLap(lapIndex);
            if (this.fastestLapSoFar >= 0)
            {
                Lap soFar = this.laps[this.fastestLapSoFar];
                this.fastestLapSoFarTime = soFar.Time;
                if (inLap)
                    this.fastestLapSoFarSamePosTimeDiff = elapsed - this.GetSamePosElapsed(soFar.Start, soFar.End, x, y);
            }

            // Segments
            int segment = 0;
            while (segment + 1 < lap.SegmentStarts.Length && lap.SegmentStarts[segment + 1] <= row)
                ++segment;
            int segmentStart = lap.SegmentStarts[segment];
            double segmentElapsed = inLap ? time - this.lapRowTimes[segmentStart] : (row < lap.Start ? 0 : lap.SegmentTimes[segment]);
            this.currentSegment = segment;
            this.totalSegmentCount = lap.SegmentStarts.Length;
            this.segmentsRemaining = lap.SegmentStarts.Length - segment - 1;
            this.currentSegmentTime = segmentElapsed;
            if (segment > 0)
                this.previousSegmentTime = lap.SegmentTimes[segment - 1];
            else if (lapIndex > 0)
                this.previousSegmentTime = this.laps[lapIndex - 1].SegmentTimes[this.laps[lapIndex - 1].SegmentTimes.Length - 1];

            this.sameSegmentFastestLapTime = this.GetSegmentValues(this.fastestLap, segment, inLap, segmentElapsed, x, y, out this.sameSegmentFastestLapSamePosTimeDiff);
            this.sameSegmentFastestLapSoFarTime = this.GetSegmentValues(this.fastestLapSoFar, segment, inLap, segmentElapsed, x, y, out this.sameSegmentFastestLapSoFarSamePosTimeDiff);
            this.sameSegmentFastestLap = this.FindFastestSegment(this.laps.Count, segment);
            this.sameSegmentFastestTime = this.GetSegmentValues(this.sameSegmentFastestLap, segment, inLap, segmentElapsed, x, y, out this.sameSegmentFastestSamePosTimeDiff);
            this.sameSegmentFastestSoFarLap = this.FindFastestSegment(lapIndex, segment);
            this.sameSegmentFastestSoFarTime = this.GetSegmentValues(this.sameSegmentFastestSoFarLap, segment, inLap, segmentElapsed, x, y, out this.sameSegmentFastestSoFarSamePosTimeDiff);
        }

        /// <summary>
        /// Time of the segment in the given lap and the current segment time minus that lap's time
        /// at the same position in the segment; 0 and 0 if the lap lacks the segment.
        /// </summary>
        private double GetSegmentValues(int lapIndex, int segment, bool inLap, double segmentElapsed, double x, double y, out double samePosTimeDiff)
        {
            samePosTimeDiff = 0;
            if (lapIndex < 0 || segment >= this.laps[lapIndex].SegmentStarts.Length)
                return 0;
            Lap lap = this.laps[lapIndex];
            int start = lap.SegmentStarts[segment];
            int end = segment + 1 < lap.SegmentStarts.Length ? lap.SegmentStarts[segment + 1] : lap.End;
            if (inLap)
                samePosTimeDiff = segmentElapsed - this.GetSamePosElapsed(start, end, x, y);
            return lap.SegmentTimes[segment];
        }

        /// <summary>
        /// Lap, among the first lapCount, with the fastest time for the segment, preferring complete
        /// laps; -1 if none has it.
        /// </summary>
        private int FindFastestSegment(int lapCount, int segment)
        {
            int best = -1;
            for (int i = 0; i < lapCount; ++i)
            {
                Lap lap = this.laps[i];
                if (segment >= lap.SegmentTimes.Length)
                    continue;
                if (best < 0 || (lap.Complete && !this.laps[best].Complete) ||
                    (lap.Complete == this.laps[best].Complete && lap.SegmentTimes[segment] < this.laps[best].SegmentTimes[segment]))
                {
                    best = i;
                }
            }
            return best;
        }

        #endregion
    }
}
