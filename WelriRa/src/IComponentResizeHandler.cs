/*
 * Receives live resize notifications and, when resizing finishes, each resized component's
 * property groups from before and after the resize.
 */
using System.Collections.Generic;

using WelriRa.Property;

namespace WelriRa
{
    interface IComponentResizeHandler
    {
        void ConfigureSelectedGauges();
        void OnGaugeComponentsResized(IList<Component> resizedComponents);
        void OnGaugeComponentsResizingComplete(IList<Component> resizedComponents, IList<IList<PropertyGroup>> preResizeProps, IList<IList<PropertyGroup>> postResizeProps);
        IList<Component> SelectedComponents { get; }
    }
}
