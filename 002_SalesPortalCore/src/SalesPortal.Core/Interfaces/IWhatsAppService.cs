/*
 * Declares outbound WhatsApp sends that each return a bool. Only SendMessageAsync names a tenant,
 * and the reminder and quote sends take record ids.
 */
namespace SalesPortal.Core.Interfaces;

public interface IWhatsAppService
{
    Task<bool> SendMessageAsync(int tenantId, string toPhone, string message);
    Task<bool> SendOtpAsync(string toPhone, string otp);
    Task<bool> SendTempPasswordAsync(string toPhone, string tempPassword);
    Task<bool> SendFollowUpReminderAsync(int followUpId);
    Task<bool> SendQuoteShareAsync(int quoteId, string toPhone);
}
