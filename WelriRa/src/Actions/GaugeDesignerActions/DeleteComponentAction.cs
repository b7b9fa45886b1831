/*
 * Deletes a set of components from the gauge designer tree and can rebuild them on undo.
 * AddDeletedComponent snapshots each one before deletion: its parent's and its own tree index, a
 * fresh instance to serve as a type template, and property groups filled from its current values.
 * Undo recreates each from its template, applies the saved groups and inserts it back at its old
 * position.
 */
using System.Collections.Generic;

using WelriRa.Property;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public class DeleteComponentAction : GaugeDesignerAction
    {
        IList<IList<int>> parentComponents = new List<IList<int>>();
        IList<IList<int>> deletedComponents = new List<IList<int>>();
        IList<Component> componentTypes = new List<Component>();
        IList<IList<PropertyGroup>> componentProperties = new List<IList<PropertyGroup>>();

        public DeleteComponentAction(IActionHandler actionHandler)
            : base(actionHandler)
        {
        }

        public void AddDeletedComponent(Component component)
        {
            // The four lists are parallel, one entry per deleted component, and are all appended
            // here together.
            parentComponents.Add(component.Parent.TreeIndex);
            deletedComponents.Add(component.TreeIndex);
            componentTypes.Add(component.CreateInstance());
            IList<PropertyGroup> propGroups = component.GetPropertyGroups();
            foreach (PropertyGroup group in propGroups)
            {
                group.InitializeFrom(component);
            }
            componentProperties.Add(propGroups);
        }

        public override void Do()
        {
            // Iterate deleted components backwards, removing them from their parents and disposing them
            for (int i = deletedComponents.Count - 1; i >= 0; --i)
            {
                // Going backwards keeps earlier recorded indices valid when components were added
                // in tree order: for siblings [0,1] and [0,3], removing [0,3] first leaves [0,1]
                // in place, while removing [0,1] first would shift the other to [0,2].
                Component component = actionHandler.GetComponent(deletedComponents[i]);
                component.Parent.Children.Remove(component);
                component.Dispose();
            }

            // Signal changes to dependents
            actionHandler.OnComponentTreeChanged(null);
        }

        public override void Undo()
        {
            Component[] recreatedComponents = new Component[deletedComponents.Count];

            // Iterate deleted components forward, readding, and resetting their properties
            for(int i = 0; i < deletedComponents.Count; ++i)
            {
                Component parent = actionHandler.GetComponent(parentComponents[i]);

                Component newComponent = componentTypes[i].CreateInstance();
                recreatedComponents[i] = newComponent;
                newComponent.Parent = parent;
                newComponent.SetDefaults();
                foreach (PropertyGroup group in componentProperties[i])
                {
                    group.ApplyTo(newComponent);
                }
                // Find original component's index
                int origIndex = deletedComponents[i][deletedComponents[i].Count - 1];
                parent.Children.Insert(origIndex, newComponent);
            }
            actionHandler.OnComponentTreeChanged(recreatedComponents);   
        }

        public override string Tag
        {
            get { return deletedComponents.Count == 1 ? "Deleted Component" : "Deleted Components"; }
        }
    }
}
