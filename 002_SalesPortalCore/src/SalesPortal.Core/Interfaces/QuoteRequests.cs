/*
 * Immutable request records carry quote data for creation and update, each with a list of
 * line-item records; the update shape matches the create shape minus ClientId.
 */
namespace SalesPortal.Core.Interfaces;

public record CreateQuoteRequest(
    int ClientId,
    string? Title,
    string? Notes,
    decimal DiscountPercent,
    decimal TaxPercent,
    decimal TransportCharges,
    string CurrencyCode,
    DateTime? ValidUntil,
    string? TermsAndConditions,
    string? InternalNotes,
    List<QuoteItemRequest> Items
);

public record UpdateQuoteRequest(
    string? Title,
    string? Notes,
    decimal DiscountPercent,
    decimal TaxPercent,
    decimal TransportCharges,
    string CurrencyCode,
    DateTime? ValidUntil,
    string? TermsAndConditions,
    string? InternalNotes,
    List<QuoteItemRequest> Items
);

public record QuoteItemRequest(
    string Description,
    string Unit,
    decimal Quantity,
    decimal UnitPrice,
    decimal DiscountPercent,
    decimal TaxPercent,
    int SortOrder
)
{
    /// <summary>
    /// These optional properties sit outside the positional constructor, so callers set them with
    /// an object initializer; left unset, they stay null.
    /// </summary>
    public int? ProductId { get; init; }
    public string? Area { get; init; }
    public decimal? LengthFt { get; init; }
    public decimal? WidthFt { get; init; }
    public string? CustomValues { get; init; }
}
