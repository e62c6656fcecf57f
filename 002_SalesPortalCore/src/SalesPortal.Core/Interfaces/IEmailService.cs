/*
 * Contract for tenant email settings and outgoing mail. Config reads and writes take an optional
 * user id, and quote mail has separate draft and send calls.
 */
namespace SalesPortal.Core.Interfaces;

public interface IEmailService
{
    Task<EmailConfigDto> GetConfigAsync(int tenantId, int? userId = null);
    Task UpdateConfigAsync(int tenantId, UpdateEmailConfigRequest request, int? userId = null);

    Task<QuoteEmailDraft> BuildQuoteDraftAsync(int quoteId, int tenantId, int requesterId);
    Task SendQuoteEmailAsync(int quoteId, int tenantId, int requesterId, SendQuoteEmailRequest request);

    Task SendPlainAsync(int tenantId, int requesterId, PlainEmail email);
}
