namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Sends a Evveria custom-template WhatsApp nudge to a shop. The single send
/// path for both the scheduled sweep ( <see cref="INudgeSweepJob"/>) and ad-hoc sends,
/// so the gates (caller-enabled, valid number, same-day dedup) live in exactly one place.
/// </summary>
public interface INudgeService
{
    /// <summary>
    /// Resolves the named template for the tenant, then sends one WhatsApp message.
    /// Returns Skipped (never an error) when the tenant switch is off, the shop had
    /// no valid WhatsApp, or it was already nudged today.
    /// </summary>
    Task<NudgeSendResult> SendNudgeAsync(
        int tenantId,
        string toWaId,
        IReadOnlyList<string> bodyParams,
        DateTime? sendAtUtc = null,
        bool skipIfSentToday = false,
        CancellationToken ct = default);

    /// <summary>
    /// Nudges one salesman's shops with the same gates the background sweep uses — for the page's Remind action.
    /// </summary>
    Task<NudgeSendResult> RemindSalesmanAsync(
        int tenantId, int salesmanId, bool skipIfSentToday = false, int? sentByUserId = null,
        CancellationToken ct = default);
}
