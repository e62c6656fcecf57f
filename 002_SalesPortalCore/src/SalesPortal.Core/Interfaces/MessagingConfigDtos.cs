/*
 * Positional records carrying messaging settings: requested updates to WhatsApp and email
 * configuration, a read shape for email settings, and a drafted quote email.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record UpdateWhatsAppConfigRequest(
    WhatsAppProvider Provider,
    string? ApiKey,
    string? PhoneNumberId,
    string? BusinessAccountId,
    string? FromPhoneNumber,
    bool SendFollowUpToAdmin,
    bool SendFollowUpToSalesPerson,
    bool SendQuoteNotificationToAdmin,
    string? FollowUpMessageTemplate,
    string? QuoteMessageTemplate
);

public record UpdateEmailConfigRequest(
    bool IsEnabled,
    string? Host,
    int Port,
    bool UseSsl,
    string? Username,
    string? Password,
    string? FromName,
    string? FromAddress,
    bool AutoSendQuote
);

/// <summary>
/// Mirrors the email update request, but swaps Password for a HasPassword flag, so this shape
/// reports whether a password exists without carrying it.
/// </summary>
public record EmailConfigDto(
    bool IsEnabled,
    string? Host,
    int Port,
    bool UseSsl,
    string? Username,
    bool HasPassword,
    string? FromName,
    string? FromAddress,
    bool AutoSendQuote
);

public record QuoteEmailDraft(
    string? To,
    string Subject,
    string Body,
    bool AutoSend,
    bool Configured
);
