/*
 * Undoable resize of several project gauges, each with its child components, from property
 * snapshots taken before and after. AddResizedGauge lists the gauges by project index. Do and Undo
 * walk each gauge tree applying the after or before snapshots, copy the gauge's position back into
 * its settings, save and reconfigure it, and report all of them to the handler.
 */
using System.Collections.Generic;

using WelriRa.Property;


namespace WelriRa.Actions.MainWindowActions
{
    class GaugeResizeAction : MainWindowAction
    {
        /// <summary>
        /// Flat lists with one entry per component, in depth-first order across all resized gauges
        /// in the order they were added. Example: gauge A with children A1 (which holds A1a) and
        /// A2, then gauge B, uses entries 0 A, 1 A1, 2 A1a, 3 A2, 4 B.
        /// </summary>
        private IList<IList<PropertyGroup>> preResizeProps;
        private IList<IList<PropertyGroup>> postResizeProps;
        private IList<int> resizedGauges = new List<int>();

        public GaugeResizeAction(IActionHandler actionHandler, IList<IList<PropertyGroup>> preResizeProps,
            IList<IList<PropertyGroup>> postResizeProps) : base(actionHandler)
        {
            this.preResizeProps = preResizeProps;
            this.postResizeProps = postResizeProps;
        }

        public void AddResizedGauge(int index)
        {
            resizedGauges.Add(index);
        }

        public override void Do()
        {
            Gauge[] gauges = new Gauge[resizedGauges.Count];
            Project p = actionHandler.GetProject();
            ApplyProperties(p, postResizeProps, ref gauges);

            // Update dependents
            actionHandler.OnGaugesChanged(gauges);
        }

        public override void Undo()
        {
            Gauge[] gauges = new Gauge[resizedGauges.Count];
            Project p = actionHandler.GetProject();
            ApplyProperties(p, preResizeProps, ref gauges);

            // Update dependents
            actionHandler.OnGaugesChanged(gauges);
        }

        private void ApplyProperties(Component component, IList<IList<PropertyGroup>> props, ref int propertyIndex)
        {
            foreach (PropertyGroup group in props[propertyIndex++])
            {
                group.ApplyTo(component);
            }

            foreach (Component child in component.Children)
            {
                // propertyIndex is shared by ref, so each component consumes the next entry
                // whatever gauge it belongs to.
                ApplyProperties(child, props, ref propertyIndex);
            }
        }

        private void ApplyProperties(Project project, IList<IList<PropertyGroup>> props, ref Gauge[] gauges)
        {
            int gaugesIndex = 0;
            int propertyIndex = 0;
            // Iterate resized gauges
            foreach (int gaugeIndex in resizedGauges)
            {
                Gauge gauge = project.Gauges[gaugeIndex];
                ApplyProperties(gauge, props, ref propertyIndex);
                GaugeSettings gs = project.GaugeSettingsList[gaugeIndex];
                gs.X = gauge.X;
                gs.Y = gauge.Y;
                gauge.Save();
                gauge.Configure(null, project.DataLoggerList);
                gauges[gaugesIndex++] = gauge;
            }
        }

        public override string Tag
        {
            get
            {
                return resizedGauges.Count == 1 ? "Resized Gauge" : "Resized Gauges";
            }
        }
    }
}
