// Stand-in for MAUI: the platform's main (UI) thread. A phone runs all UI work on one thread in order; the
// headless device does the same with this dedicated thread and its SynchronizationContext, so `await` in
// page and view-model code comes back to it as on a phone. Not a MAUI type.
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Collections.Concurrent;

namespace Maui.StandIn;

public static class UiThread
{
    private static readonly object gate = new();
    private static UiContext? context;
    private static Thread? thread;
    private static MeterListener? http;
    private static int queued;        // posted callbacks not yet finished
    private static int operations;    // async void methods started on the UI thread and not finished
    private static int invocations;   // InvokeAsync calls whose work has not finished
    private static long requests;     // HTTP requests in flight, from the runtime's own metrics
    private static long timers;       // timers alive when the app was last found idle

    /// <summary>True once the UI thread runs.</summary>
    public static bool IsStarted => thread is not null;

    /// <summary>True on the UI thread.</summary>
    public static bool IsCurrent => thread is not null && Thread.CurrentThread == thread;

    /// <summary>An exception nothing caught on the UI thread (a phone would crash); written to stderr if no one listens.</summary>
    public static event Action<Exception>? Unhandled;

    /// <summary>Starts the UI thread; later calls do nothing.</summary>
    public static void Start()
    {
        lock (gate)
        {
            if (thread is not null) return;
            WatchHttp();
            timers = Timer.ActiveCount;
            context = new UiContext();
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }
    }

    /// <summary>Queues work for the UI thread, behind what is already queued.</summary>
    public static void Post(Action action) => Enqueue(_ => action(), null);

    public static Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return Task.FromResult(true); });

    public static Task InvokeAsync(Func<Task> action) => InvokeAsync(async () => { await action(); return true; });

    public static Task<T> InvokeAsync<T>(Func<T> func) => InvokeAsync(() => Task.FromResult(func()));

    /// <summary>Runs the work on the UI thread (inline when already there) and completes with its result.</summary>
    public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
    {
        if (IsCurrent)
        {
            try { return func(); }
            catch (Exception ex) { return Task.FromException<T>(ex); }
        }
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Interlocked.Increment(ref invocations);
        Post(async () =>
        {
            try { done.TrySetResult(await func()); }
            catch (Exception ex) { done.TrySetException(ex); }
            finally { Interlocked.Decrement(ref invocations); }
        });
        return done.Task;
    }

    /// <summary>
    /// Waits until the app is quiet: nothing queued for the UI thread, no async work started on it still
    /// running (unless it waits on an open dialog), and no HTTP request in flight, for a short settle time;
    /// up to a second longer while more timers are alive than at the last idle point (a search waiting out
    /// a typing pause). False when the timeout passes first. Call it from outside the UI thread.
    /// </summary>
    public static async Task<bool> WaitIdleAsync(TimeSpan timeout)
    {
        if (IsCurrent) throw new InvalidOperationException("WaitIdleAsync would wait on itself on the UI thread.");
        var settle = TimeSpan.FromMilliseconds(60);
        var timerGrace = TimeSpan.FromSeconds(1);
        var clock = Stopwatch.StartNew();
        TimeSpan? quietSince = null;
        while (clock.Elapsed < timeout)
        {
            if (IsQuiet())
            {
                quietSince ??= clock.Elapsed;
                var quiet = clock.Elapsed - quietSince;
                if (quiet >= settle && (Timer.ActiveCount <= Interlocked.Read(ref timers) || quiet >= timerGrace))
                {
                    Interlocked.Exchange(ref timers, Timer.ActiveCount);
                    return true;
                }
            }
            else
            {
                quietSince = null;
            }
            await Task.Delay(10);
        }
        return false;
    }

    private static bool IsQuiet() =>
        Volatile.Read(ref queued) == 0
        && Interlocked.Read(ref requests) <= 0
        && (Volatile.Read(ref operations) + Volatile.Read(ref invocations) == 0 || Headless.OpenDialogs.Count > 0);

    private static void Enqueue(SendOrPostCallback callback, object? state)
    {
        Start();
        Interlocked.Increment(ref queued);
        context!.Queue.Add((callback, state));
    }

    private static void Run()
    {
        SynchronizationContext.SetSynchronizationContext(context);
        foreach (var (callback, state) in context!.Queue.GetConsumingEnumerable())
        {
            try { callback(state); }
            catch (Exception ex) { Report(ex); }
            finally { Interlocked.Decrement(ref queued); }
        }
    }

    private static void Report(Exception ex)
    {
        if (Unhandled is { } listeners) listeners(ex);
        else Console.Error.WriteLine($"Unhandled exception on the UI thread: {ex}");
    }

    /// <summary>Counts HTTP requests in flight so a wait covers the calls a command started.</summary>
    private static void WatchHttp()
    {
        http = new MeterListener
        {
            InstrumentPublished = (instrument, listener) =>
            {
                if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                    listener.EnableMeasurementEvents(instrument);
            },
        };
        http.SetMeasurementEventCallback<long>((_, value, _, _) => Interlocked.Add(ref requests, value));
        http.Start();
    }

    private sealed class UiContext : SynchronizationContext
    {
        public BlockingCollection<(SendOrPostCallback, object?)> Queue { get; } = [];

        public override void Post(SendOrPostCallback d, object? state) => Enqueue(d, state);

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (IsCurrent) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception? error = null;
            Enqueue(_ =>
            {
                try { d(state); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            }, null);
            done.Wait();
            if (error is not null) throw error;
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;
    }
}
