/*
 * Callbacks that gauge designer actions use to reach the gauge, its components and the project,
 * and to report changes after Do or Undo.
 */
using System.Collections.Generic;

namespace WelriRa.Actions.GaugeDesignerActions
{
    public interface IActionHandler
    {
        Component GetComponent(IList<int> treeIndex);
        Project GetProject();
        int GetProjectGaugeIndex();
        void OnComponentsChanged(IList<Component> components);
        void OnComponentTreeChanged(IList<Component> componentsToSelect);
        void OnGaugeChanged();
        void OnGaugeInputsChanged();
        void OnGaugeThumbnailBackgroundColorChanged();
    }
}
