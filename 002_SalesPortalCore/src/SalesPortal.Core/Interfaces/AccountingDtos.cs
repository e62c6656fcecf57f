/*
 * Immutable records that carry accounting import previews and commit counts, exported file
 * contents, and orders listed for delivery.
 */
using System;
using System.Collections.Generic;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Per-row details sit in Rows alongside the aggregate counts, and nothing here checks that the
/// counts match Rows or TotalRows.
/// </summary>
public record ImportPreviewDto(
    string Token,
    AccountingEntityType EntityType,
    int TotalRows,
    int NewCount,
    int UpdateCount,
    int InvalidCount,
    List<ImportRowPreview> Rows);

public record ImportCommitResult(int Created, int Updated, int Skipped);

public record AccountingCommitRequest(string Token);

/// <summary>
/// Holds the whole file in memory as a byte array, together with its name and content type.
/// </summary>
public record AccountingExportFile(byte[] Bytes, string FileName, string ContentType);

// Orders that are ready to hand to the delivery team.
public record DeliverableOrderDto(
    int OrderId,
    string OrderNumber,
    int? ShopId,
    string ShopName,
    string? ShopPhone,
    string? ShopAddress,
    decimal TotalAmount,
    DateTime? RequestedDeliveryDate,
    DateTime PlacedAt,
    int ItemCount);
