using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// One shop as field/admin/shops returns it.
/// </summary>
public record AdminShopDto(
    int Id,
    string ShopName,
    string OwnerName,
    string Phone,
    string Category,
    string City,
    string Address,
    string GstNumber,
    double? Latitude,
    double? Longitude,
    bool IsActive,
    bool IsVerified,
    ShopApprovalStatus ApprovalStatus,
    string ApprovalNote,
    string CancellationNote,
    DateTime? ApprovalAt,
    string ApprovalByName,
    int ResubmitCount,
    int? SalesmanId,
    string RegisteredByName,
    decimal Outstanding,
    decimal? CreditLimit,
    DateTime CreatedAt,
    DateTime? ClosedAt = null,
    string ClosureReason = null,
    string ClosedByName = null,
    DateTime? ReopenedAt = null,
    IReadOnlyList<string> RouteNames = null);
