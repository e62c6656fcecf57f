namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Reads/writes the per-quote auto follow-up flag and the tenant reminder settings, and re-arms the single
/// background reminder sweep. Mirrors <see cref="INudgeService"/>'s shape.
/// </summary>
public interface IQuoteFollowUpService
{
    /// <summary>Reads the tenant's reminder switch + cadence.</summary>
    Task<QuoteFollowUpSettingsDto> GetSettingsAsync(int tenantId);

    /// <summary>Saves the switch + cadence, then re-schedules the background job from the new values.</summary>
    Task UpdateSettingsAsync(int tenantId, UpdateQuoteFollowUpSettingsRequest request);

    /// <summary>Flips a single quote's reminder opt-in — the only path that sets the per-quote flag.</summary>
    Task SetQuoteFollowUpEnabledAsync(int quoteId, int requesterId, bool enabled);
}
