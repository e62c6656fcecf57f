using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Every member is scoped by tenantId, and message ids are never passed without it.
/// </summary>
public interface IInboxService
{
    Task<IReadOnlyList<InboxMessageDto>> ListAsync(int tenantId, InboxMessageStatus? status);
    Task<int> PendingCountAsync(int tenantId);
    Task<InboxMessageDetailDto> GetAsync(int tenantId, int messageId);
    Task<int> SyncNowAsync(int tenantId);
    /// <summary>
    /// Drafts an AI reply seeded from an optional reply template.
    /// <b>Never sends</b> — the tenant only gets text back to review.
    /// </summary>
    Task<ReplyDraftDto> DraftReplyAsync(int tenantId, int messageId, int? templateId);

    /// <summary>
    /// Only this member takes the requester's id in addition to the tenant.
    /// </summary>
    Task SendReplyAsync(int tenantId, int messageId, int requesterId, SendReplyRequest request);
    Task IgnoreAsync(int tenantId, int messageId);
}
