namespace SalesPortal.MAUI.Services;

/// <summary>
/// Which feature keys are switched off for the current rep.
/// </summary>
public interface IFeatureStateService
{
    /// <summary>featureKeys switched off for this rep; empty = everything on.</summary>
    IReadOnlySet<string> Current { get; }

    /// <summary>Re-resolve from the API and store it.</summary>
    Task<IReadOnlySet<string>> RefreshAsync();

    /// <summary>Drop the set (logout — features are per-rep).</summary>
    void Clear();
}
