/*
 * Immutable request and result records for editing or cancelling a shop order. An edit request
 * carries its line items and an optional reason. Results report success and a message; edit
 * results may add old and new totals, a ledger adjustment and an audit id.
 */
using System;
using System.Collections.Generic;

namespace SalesPortal.Core.Interfaces;

public record UpdateShopOrderLineRequest(
    int? ProductId,
    string? ProductName,
    string? VariantLabel,
    string? Sku,
    string Unit,
    decimal Quantity,
    decimal Mrp,
    decimal SellingPrice,
    decimal DiscountPercent,
    decimal GstPercent,
    int? ProductVariantId = null);

public record UpdateShopOrderRequest(
    DateTime? DeliveryDate,
    string? Notes,
    bool IsGstApplicable,
    IReadOnlyList<UpdateShopOrderLineRequest> Items,
    string? Reason = null);

public record UpdateShopOrderResult(
    bool Success,
    string Message,
    decimal? OldTotalAmount = null,
    decimal? NewTotalAmount = null,
    decimal? LedgerAdjustmentAmount = null,
    int? AuditId = null);

/// <summary>
/// Explicit values keep each outcome's number fixed even if members are reordered.
/// </summary>
public enum CancelOrderOutcome
{
    Ok = 0,
    NotFound = 1,
    WindowExpired = 2,
    Conflict = 3
}

public record CancelShopOrderRequest(string Reason);

public record CancelShopOrderResult(
    bool Success,
    string? Message,
    CancelOrderOutcome Outcome = CancelOrderOutcome.Ok);
