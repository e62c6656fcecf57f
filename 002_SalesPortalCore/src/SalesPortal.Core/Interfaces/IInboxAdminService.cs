namespace SalesPortal.Core.Interfaces;

public interface IInboxAdminService
{
    // ---- Inbox connection (IMAP + triage) ----
    Task<InboxConfigDto> GetInboxConfigAsync(int tenantId, int? userId = null);
    Task UpdateInboxConfigAsync(int tenantId, UpdateInboxConfigRequest request, int? userId = null);
    /// <summary>
    /// Tests the connection described in the request, separately from UpdateInboxConfigAsync.
    /// </summary>
    Task<InboxTestResultDto> TestConnectionAsync(int tenantId, TestInboxConnectionRequest request, int? userId = null);

    // ---- AI reply drafting ----
    Task<AiConfigDto> GetAiConfigAsync(int tenantId);
    /// <summary>
    /// AI settings take no userId, unlike the inbox connection calls.
    /// </summary>
    Task UpdateAiConfigAsync(int tenantId, UpdateAiConfigRequest request);

    // ---- Reply templates the staff picks from to seed a draft ----
    Task<IReadOnlyList<ReplyTemplateDto>> GetTemplatesAsync(int tenantId, bool activeOnly = false);
    /// <returns>The template id (new or updated).</returns>
    Task<int> UpsertTemplateAsync(int tenantId, int? id, UpsertReplyTemplateRequest request);
    Task DeleteTemplateAsync(int tenantId, int id);
}
