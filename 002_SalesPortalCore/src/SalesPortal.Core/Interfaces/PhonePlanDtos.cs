/*
 * Immutable records carry sync data for mandatory product rules, offers, shop summaries and
 * routes; each route nests its visit days and shop summaries as read-only lists.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record SyncMandatorySkuDto(int ProductId, string ProductName, decimal MinQuantity,
    string? Message, MandatorySkuMode Mode, RuleAppliesTo AppliesTo, string? AppliesToValue);
public record SyncOfferDto(int Id, string Title, string? Description, decimal? Price, string? ImageUrl, DateTime? ValidUntil);
/// <summary>
/// Callers that omit the last two arguments get a shop marked Approved with no approval note.
/// </summary>
public record SyncShopSummaryDto(int Id, string ShopName, string OwnerName, string Phone, string? Category,
    string? Address, double? Latitude, double? Longitude, int SortOrder, decimal Outstanding, decimal? CreditLimit,
    ShopApprovalStatus ApprovalStatus = ShopApprovalStatus.Approved, string? ApprovalNote = null);
public record SyncRouteDto(int Id, string Name, string? Code, IReadOnlyList<DayOfWeek> Days, IReadOnlyList<SyncShopSummaryDto> Shops);
