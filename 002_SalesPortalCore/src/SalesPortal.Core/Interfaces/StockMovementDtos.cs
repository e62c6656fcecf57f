using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Flattened, read-only view of one stock movement for display.
/// Product names are resolved so the UI doesn't need to re-lookup
/// per row. `VariantLabel` is null when the movement targets the
/// product itself rather than a specific variant.
/// `OrderNumber` and `ReturnNoteId` are null where the movement has
/// no parent order or return note.
/// </summary>
public record StockMovementDto(
    int Id,
    int ProductId,
    int? ProductVariantId,
    string ProductName,
    string? VariantLabel,
    StockMovementKind Kind,
    decimal Quantity,
    DateTime MovementDate,
    string? Supplier,
    string? BillNumber,
    decimal? Rate,
    string? Note,
    int? FieldOrderId,
    string? OrderNumber,
    int? ReturnNoteId,
    string RecordedByName,
    DateTime CreatedAt,
    bool CanDelete);

/// <summary>
/// Inputs for recording a purchase / adjustment / opening balance.
/// `MovementDate` may be omitted.
/// `Supplier` and `BillNumber` are meant for Purchases.
/// </summary>
public record RecordStockRequest(
    int ProductId,
    int? ProductVariantId,
    StockMovementKind Kind,
    decimal Quantity,
    DateTime? MovementDate,
    string? Supplier,
    string? BillNumber,
    decimal? Rate,
    string? Note);
