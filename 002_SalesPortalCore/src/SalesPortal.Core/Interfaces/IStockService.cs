namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Products become a real inventory: opening stock,
/// waste, and physical stock-takes by sales reps; orders POST against the
/// stock when the rep takes them; cancellations and returns RESTORE it.
/// The single entry point for every stock change — update THIS service
/// (mirrors the rule for the sale/payment writes).
/// </summary>
public interface IStockService
{
    /// <summary>
    /// Read side only, scoped by tenantId like every member here. Balances are running totals that
    /// DeleteAsync rebuilds from the movements that remain, so they are derived from movement rows.
    /// </summary>
    Task<IReadOnlyList<StockBalanceDto>> GetBalancesAsync(int tenantId, CancellationToken ct);
    /// <summary>
    /// productId and productVariantId are nullable, so a caller may pass either, both or neither
    /// alongside the take count.
    /// </summary>
    Task<IReadOnlyList<StockMovementDto>> GetMovementsAsync(int tenantId, int? productId, int? productVariantId, int take, CancellationToken ct);

    /// <summary>
    /// Records a sales-rep movement and returns the new row id. Throws
    /// ArgumentException on an invalid kind / zero quantity / unknown product;
    /// <see cref="StockTakeFrequencyException"/> when a stock-take (Count) would
    /// exceed the tenant's configured weekly/fortnightly/monthly limit — the
    /// controller surfaces it as HTTP 429.
    /// </summary>
    Task<int> RecordAsync(int tenantId, int userId, RecordStockRequest request, CancellationToken ct);

    /// <summary>
    /// Undoes one movement: removes it and rebuilds the affected product's
    /// running balances from what's left. Returns false when the id is
    /// unknown (or belongs to another tenant). The caller owns the business
    /// rules (who may undo, and for how long).
    /// </summary>
    Task<bool> DeleteAsync(int tenantId, int id, CancellationToken ct);

    /// <summary>
    /// Idempotently mirrors a field order's stock effect: when it is taken
    /// (InProgress/Completed) ensure a negative Sale movement exists for its
    /// lines that resolve to products; when it is cancelled remove that
    /// movement. Lines that don't match a product (legacy items) are skipped.
    /// </summary>
    Task SyncOrderAsync(int tenantId, int fieldOrderId, CancellationToken ct);

    /// <summary>Idempotently mirrors an APPROVED return note as a positive Return movement (dispatched returns don't count).</summary>
    Task SyncReturnAsync(int tenantId, int returnNoteId, CancellationToken ct);
}
