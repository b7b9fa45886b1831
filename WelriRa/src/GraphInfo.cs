using System.Collections.Generic;
using ZedGraph;

namespace WelriRa
{
    /// <summary>
    /// One graph of a chart: a named data type of one logger, drawn in one pane as one curve per
    /// lap. curveItems is indexed by lap number and holds null for laps that are not drawn.
    /// </summary>
    public class GraphInfo
    {
        public string graphName;
        public string category;
        public DataProfile logger;
        // Set when the curves are drawn against the reference logger's lap distance, else null.
        public DataProfile refLogger;
        public GraphPane pane;
        public List<CurveItem> curveItems = new List<CurveItem>();
        // The X column belongs to refLogger when that is set, otherwise to logger.
        public int xColumn;
        public int yColumn;

        public GraphInfo(string graphName, string category, DataProfile logger, DataProfile refLogger, GraphPane pane, int xColumn, int yColumn)
        {
            this.graphName = graphName;
            this.category = category;
            this.logger = logger;
            this.refLogger = refLogger;
            this.pane = pane;
            this.xColumn = xColumn;
            this.yColumn = yColumn;
        }

        /// <summary>
        /// The lap numbers that have a curve, in ascending order.
        /// </summary>
        public List<int> DrawnLaps
        {
            get
            {
                List<int> laps = new List<int>();
                for (int lap = 0; lap < this.curveItems.Count; ++lap)
                {
                    if (this.curveItems[lap] != null)
                    {
                        laps.Add(lap);
                    }
                }
                return laps;
            }
        }
    }
}
