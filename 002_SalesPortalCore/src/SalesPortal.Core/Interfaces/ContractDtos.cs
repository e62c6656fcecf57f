namespace SalesPortal.Core.Interfaces;

// Request and result shapes that the service contracts name and no other file declares.
// No code reads their members, so they carry none.

/// <summary>The tenant's accounting export settings (IAccountingConfigService).</summary>
public record AccountingConfigDto;

/// <summary>A change to the accounting export settings.</summary>
public record UpdateAccountingConfigRequest;

/// <summary>One row of an accounting import, before it is applied.</summary>
public record ImportRowPreview;

/// <summary>A quote mailed to its client.</summary>
public record SendQuoteEmailRequest;

/// <summary>A mail without a quote attached.</summary>
public record PlainEmail;

/// <summary>The tenant's quote follow-up reminder settings.</summary>
public record QuoteFollowUpSettingsDto;

/// <summary>A change to the quote follow-up reminder settings.</summary>
public record UpdateQuoteFollowUpSettingsRequest;

/// <summary>Why a shop could not be deleted.</summary>
public record DeleteShopResult(bool HasPendingOrderItems);

/// <summary>How a decision on a shop's request to join ended.</summary>
public enum ApprovalDecisionOutcome { Ok }
