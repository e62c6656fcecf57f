// Stand-in for MAUI: IDispatcher and its DispatchAsync extensions (Microsoft.Maui.Dispatching). Every element
// dispatches to the one UI thread the device runs (Maui.StandIn.UiThread).
namespace Microsoft.Maui.Dispatching;

public interface IDispatcher
{
    bool IsDispatchRequired { get; }

    /// <summary>Queues the action on the UI thread, even when called from it.</summary>
    bool Dispatch(Action action);

    bool DispatchDelayed(TimeSpan delay, Action action);
}

public static class DispatcherExtensions
{
    public static Task DispatchAsync(this IDispatcher dispatcher, Action action) =>
        dispatcher.DispatchAsync(() => { action(); return true; });

    public static Task DispatchAsync(this IDispatcher dispatcher, Func<Task> action) =>
        dispatcher.DispatchAsync(async () => { await action(); return true; });

    public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<T> func) =>
        dispatcher.DispatchAsync(() => Task.FromResult(func()));

    /// <summary>Queues the work and completes with its result once it has run on the UI thread.</summary>
    public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<Task<T>> func)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        dispatcher.Dispatch(async () =>
        {
            try { done.TrySetResult(await func()); }
            catch (Exception ex) { done.TrySetException(ex); }
        });
        return done.Task;
    }
}
