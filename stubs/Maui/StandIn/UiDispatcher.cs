// Stand-in for MAUI: the platform dispatcher behind IDispatcher and BindableObject.Dispatcher, bound to the
// device's single UI thread. Not a MAUI type.
using Microsoft.Maui.Dispatching;

namespace Maui.StandIn;

/// <summary>The dispatcher of the device's single UI thread.</summary>
public sealed class UiDispatcher : IDispatcher
{
    public static UiDispatcher Instance { get; } = new();

    public bool IsDispatchRequired => !UiThread.IsCurrent;

    public bool Dispatch(Action action)
    {
        UiThread.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => UiThread.Post(action), TaskScheduler.Default);
        return true;
    }
}
