using CommunityToolkit.Mvvm.Input;

namespace SalesPortal.MAUI;

/// <summary>Page lifecycle help for pages whose view model loads itself.</summary>
public static class Lifecycle
{
    /// <summary>
    /// Starts the view model's load as its page comes up, so the page does not open empty.
    /// With <paramref name="skipWhenRunning"/>, a load already under way is left to finish instead of run twice.
    /// </summary>
    public static void OnAppearing(IAsyncRelayCommand load, bool skipWhenRunning)
    {
        if (skipWhenRunning && load.IsRunning) return;
        _ = load.ExecuteAsync(null);
    }
}
