using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// AI reply drafting for the inbox — turns a customer message into editable reply text.
/// <b>It never sends anything</b>: the tenant reviews the text and sends it through the
/// normal inbox reply path.
/// </summary>
public interface IReplyDraftService
{
    /// <summary>True when the tenant has the AI reply feature on AND it is fully configured (model + key).</summary>
    Task<bool> IsEnabledAsync(int tenantId);

    /// <summary>
    /// Drafts a reply to the message for the given staff member. Never sends mail.
    /// </summary>
    Task<string> DraftAsync(int tenantId, InboxMessage message, string staffName, CancellationToken ct = default);
}
