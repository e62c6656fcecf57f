// Stand-in for MAUI Essentials: MainThread (Microsoft.Maui.ApplicationModel). The main thread is the device's
// UI thread (Maui.StandIn.UiThread): work from it runs inline, work from elsewhere is queued to it.
using Maui.StandIn;

namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => UiThread.IsCurrent;

    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread) action();
        else UiThread.Post(action);
    }

    public static Task InvokeOnMainThreadAsync(Action action) => UiThread.InvokeAsync(action);

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => UiThread.InvokeAsync(funcTask);

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => UiThread.InvokeAsync(func);

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => UiThread.InvokeAsync(funcTask);
}
