namespace SalesPortal.MAUI.Field;

/// <summary>
/// The company data held on the phone. `Fresh` asks the server every time; `Settled` accepts a copy up to 15 minutes old, for settings that change rarely, resulting in less internet usage. </summary>
public interface IReferenceData
{
    /// <summary>
    /// A zero max age makes any held copy too old, so every read goes to the server.
    /// </summary>
    static readonly TimeSpan Fresh = TimeSpan.Zero;
    /// <summary>
    /// A copy fetched 14 minutes ago is reused; one fetched 16 minutes ago is fetched again.
    /// </summary>
    static readonly TimeSpan Settled = TimeSpan.FromMinutes(15);

    /// <summary>The company data, held or fetched.
    /// Throws <see cref="FieldOfflineException"/> when it has to ask the server and cannot get an answer; Callers choose what "no data" means for them. </summary>
    Task<Reference> GetAsync(TimeSpan maxAge, CancellationToken ct = default);

    /// <summary>Drop the held copy so the next read fetches again; call after a change worth refreshing.</summary>
    void Invalidate();
}
