/*
 * Immutable records that carry offer data across the offer service; the external shape drops
 * validity date, active flag and sort order.
 */
namespace SalesPortal.Core.Interfaces;

public record OfferDto(
    int Id, string Title, string? Description, decimal? Price,
    string? Currency, string? ImageUrl, DateTime? ValidUntil, bool IsActive, int SortOrder);

/// <summary>
/// Mirrors OfferDto without Id, which UpsertAsync receives as a separate nullable argument.
/// </summary>
public record UpsertOfferRequest(
    string Title, string? Description, decimal? Price,
    string? Currency, string? ImageUrl, DateTime? ValidUntil, bool IsActive, int SortOrder);

public record ExternalOfferDto(
    int Id, string Title, string? Description, decimal? Price, string? Currency, string? ImageUrl);

public record ShopVerifiedData(
    string Mobile, string? Name, string? SalesmanWaId, DateTime? VerifiedAt);
