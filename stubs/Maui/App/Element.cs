// Stand-in for MAUI: BindableObject.Dispatcher (Microsoft.Maui.Controls). Every element dispatches to the one UI
// thread the device runs; the element types themselves are declared in Controls.
using Maui.StandIn;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public partial class BindableObject
{
    /// <summary>The UI thread's dispatcher: the device has one thread for all elements.</summary>
    public IDispatcher Dispatcher => UiDispatcher.Instance;
}
