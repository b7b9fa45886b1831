/*
 * Undoable move of one or more gauges by a fixed offset. Indices are collected with AddMovedGauge;
 * Do adds the offset to each gauge's settings and copies the result onto the gauge, and Undo
 * subtracts it. Repeated moves of the same gauges merge into one step by summing their offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelriRa.Actions.MainWindowActions
{
    class GaugeMoveAction : MainWindowAction
    {
        private float deltaX;
        private float deltaY;

        IList<int> movedGauges = new List<int>();

        public GaugeMoveAction(IActionHandler actionHandler, float deltaX, float deltaY)
            : base(actionHandler)
        {
            this.deltaX = deltaX;
            this.deltaY = deltaY;
        }

        public void AddMovedGauge(int index)
        {
            // Indices are kept in the order they were added, and aggregation compares them in that
            // order.
            movedGauges.Add(index);
        }

        public override void Do()
        {
            Gauge[] movedGaugeArray = new Gauge[movedGauges.Count];

            int i = 0;

            Project project = actionHandler.GetProject();
            foreach (int gaugeIndex in movedGauges)
            {
                GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];

                // The settings hold the position and the Gauge object receives a copy of it, so
                // both agree after Do or Undo.
                gaugeSettings.X += this.deltaX;
                gaugeSettings.Y += this.deltaY;

                Gauge gauge = actionHandler.GetGauge(gaugeIndex);
                movedGaugeArray[i++] = gauge;

                gauge.X = gaugeSettings.X;
                gauge.Y = gaugeSettings.Y;
            }

            actionHandler.OnGaugesChanged(movedGaugeArray);
        }

        public override void Undo()
        {
            Gauge[] movedGaugeArray = new Gauge[movedGauges.Count];
            int i = 0;

            Project project = actionHandler.GetProject();
            foreach (int gaugeIndex in movedGauges)
            {
                GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];

                // Undo subtracts the same offset, returning each gauge to where it was before Do.
                gaugeSettings.X -= this.deltaX;
                gaugeSettings.Y -= this.deltaY;

                Gauge gauge = actionHandler.GetGauge(gaugeIndex);
                movedGaugeArray[i++] = gauge;

                gauge.X = gaugeSettings.X;
                gauge.Y = gaugeSettings.Y;
            }

            actionHandler.OnGaugesChanged(movedGaugeArray);
        }

        public override bool AggregateWith(Action action)
        {
            // Two moves merge only if they list the same indices in the same order. The offsets
            // then add, so moves of (5, 0) and (3, -2) become one move of (8, -2), undone in a
            // single step.
            GaugeMoveAction gmAction = (GaugeMoveAction)action;

            // can't if they moved different gauges
            if (movedGauges.Count != gmAction.movedGauges.Count)
                return false;
            int i = 0;
            foreach (int gaugeIndex in movedGauges)
            {
                if (gaugeIndex != gmAction.movedGauges[i++])
                    return false;
            }
            this.deltaX += gmAction.deltaX;
            this.deltaY += gmAction.deltaY;

            return true;
        }

        public override string Tag
        {
            get
            {
                if (movedGauges.Count == 1)
                    return "Moved Gauge";
                else
                    return "Moved Gauges";
            }
        }

        public override bool SupportsAggregation
        {
            get
            {
                return true;
            }
        }
    }
}
