/*
 * Carries one audit entry for a shop order: who changed it and when, its status at that time, and
 * optional old and new totals.
 */
namespace SalesPortal.Core.Interfaces;

public record ShopOrderAuditDto(
    int Id,
    DateTime ChangedAt,
    string Action,
    string ChangedByName,
    SalesPortal.Core.Enums.FieldOrderStatus StatusAtEdit,
    decimal? OldTotalAmount,
    decimal? NewTotalAmount,
    string? ChangeSummary,
    string? Reason,
    decimal? LedgerAdjustmentAmount);
