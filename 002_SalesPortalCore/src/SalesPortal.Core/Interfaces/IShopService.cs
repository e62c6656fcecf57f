using SalesPortal.Core.Entities;
using SalesPortal.Shared.DTOs;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Create, lookup, list, delete shops within company scope and hierarchy.
/// </summary>
public interface IShopService
{
    /// <summary>
    /// Create (fresh Pending_Approval, audit Submit) or edit-resubmit from Returned
    /// (reset, audit Resubmit) depending on <paramref name="request"/>.Id.
    /// </summary>
    Task<Shop?> SaveShopAsync(Guid currentUserId, SaveShopRequest request, CancellationToken ct = default);

    /// <summary>Beat Planner pool: shops reporting users can serve. Visibility-scoped.</summary>
    Task<IReadOnlyList<ShopResponse>> GetMyShopPoolAsync(Guid currentUserId, CancellationToken ct = default);

    /// <summary>
    /// Takes no caller id, so nothing in this call can narrow the result below the company, unlike
    /// the neighbouring members that take currentUserId to apply visibility.
    /// </summary>
    Task<Shop?> GetShopAsync(Guid shopId, int companyId, CancellationToken ct = default);

    /// <summary>Company-scoped shop master list (print/export name), same visibility rules as <see cref="GetShopPageFlatAsync"/>.</summary>
    Task<IReadOnlyList<Shop>> GetShopMasterListAsync(Guid currentUserId, int companyId, CancellationToken ct = default);
    /// <summary>
    /// Returns entities, not a ShopPageResponse, and takes a plain take count instead of the page
    /// request GetShopPageFlatAsync uses; the signature allows a null nameFilter.
    /// </summary>
    Task<IReadOnlyList<Shop>> ListShopsVisibleToUserAsync(
        Guid currentUserId,
        int companyId,
        string? nameFilter,
        int take,
        bool showDuplicates,
        CancellationToken ct = default);

    /// <summary>Visibility-scoped, paginated and server-sorted; used by the Shops admin grid.</summary>
    Task<ShopPageResponse> GetShopPageFlatAsync(Guid currentUserId, ShopPageRequest request, CancellationToken ct = default);

    /// <summary>
    /// <para>Deletes the shop by <paramref name="shopId"/> (rejects missing/wrong company and a recorded visit).</para>
    /// <para>
    /// When the shop still has a shop-scoped receipt it is refused outright; otherwise
    /// <paramref name="cascadePendingOrderItems"/> controls how a still-referencing (not yet delivered) order is handled —
    /// <c>false</c> reports <see cref="DeleteShopResult.HasPendingOrderItems"/> so the caller can confirm first,
    /// <c>true</c> removes those order items too (orders left empty are cancelled; approved ones are adjusted).
    /// Once an order is dispatched its shop is frozen, so a dispatched order never blocks.
    /// </para>
    /// </summary>
    Task<DeleteShopResult> DeleteShopAsync(
        Guid currentUserId,
        Guid shopId,
        int companyId,
        CancellationToken cancellationToken = default,
        bool cascadePendingOrderItems = false);

    // ---- Approval decisions. Authority enforced inside; false ⇒ not eligible. ----
    Task<bool> ApproveShopAsync(Guid currentUserId, Guid shopId, int companyId, string? note, CancellationToken ct = default);
    /// <summary>
    /// The note is nullable here, while RejectCloseAsync takes a non-nullable reason and a join
    /// rejection requires a note, so this signature allows a plain rejection with no note.
    /// </summary>
    Task<bool> RejectShopAsync(Guid currentUserId, Guid shopId, int companyId, string? note, CancellationToken ct = default);
    /// <summary>
    /// A returned shop comes back through SaveShopAsync: a request carrying its Id takes the
    /// edit-resubmit path there, which resets the shop and records an audit Resubmit.
    /// </summary>
    Task<bool> ReturnShopForEditAsync(Guid currentUserId, Guid shopId, int companyId, string? note, CancellationToken ct = default);

    /// <summary>
    /// Close (deactivate) a shop (soft): <c>IsActive = false</c>, orders/billing-on
    /// untouched, routes cleared (past downloads still replay). Docs → Closed_Pending_Approval
    /// (reversible); called by the shop's own creator it self-approves straight to Closed +
    /// cascade. Back-office list flags → Pending_Deletion.
    /// </summary>
    Task<CloseShopResult> CloseShopAsync(Guid currentUserId, Guid shopId, int companyId, string? reason, CancellationToken ct = default);

    /// <summary>Approve a pending close: Closed_Pending_Approval → Closed + cascade.</summary>
    Task<bool> ApproveCloseAsync(Guid currentUserId, Guid shopId, int companyId, string? note, CancellationToken ct = default);

    /// <summary>Reject a pending close: Closed_Pending_Approval → Active_Closure_Rejected (reason required, notified).</summary>
    Task<bool> RejectCloseAsync(Guid currentUserId, Guid shopId, int companyId, string reason, CancellationToken ct = default);

    /// <summary>
    /// Find a shop by its exact billing name so its
    /// pending join request can be surfaced on the same full grid. Shops have no code field, so
    /// in practice this matches the name; scoped to the caller's company and visibility.
    /// </summary>
    Task<Shop?> FindShopByCodeAsync(Guid currentUserId, int companyId, string code, CancellationToken ct = default);

    /// <summary>
    /// Approver decision on a pending shop JOIN request.
    /// <c>Approve</c>: Active + company mapping + audit Approve + notify the submitter.
    /// <c>Reject</c>: Rejected (requires <paramref name="note"/>), deleted so the name is free again, approvers notified.
    /// </summary>
    Task<ApprovalDecisionOutcome> DecideShopJoinAsync(
        Guid shopId,
        int companyId,
        Guid currentUserId,
        bool approve,
        string? note,
        CancellationToken cancellationToken = default);
}

/// <summary>Save a Quick Shop: new (Submit) or edit (Resubmit), depending on <see cref="Id"/>.</summary>
public record SaveShopRequest(int Id, string ShopName, string OwnerName, string Phone,
    string? Category, string? City, string? Address, double? Latitude, double? Longitude, decimal? CreditLimit, string? GstNumber = null);

/// <summary>Optional free-text note for an approve/reject decision.</summary>
public record ShopDecisionRequest(string? Note);

/// <summary>Optional reason for closing a shop.</summary>
public record CloseShopRequest(string? Reason);

/// <summary>Optional reason for reopening a deleted shop.</summary>
public record ReopenShopRequest(string? Reason = null);

/// <summary>Shop-close result. <see cref="Outcome"/> mirrors <see cref="ShopDecisionOutcome"/>.</summary>
public record CloseShopResult(
    bool Success,
    string Message,
    ShopDecisionOutcome Outcome = ShopDecisionOutcome.Ok,
    int RoutesRemovedFrom = 0,
    decimal OutstandingAtClosure = 0m);

/// <summary>Optional comment recorded when a creator resubmits.</summary>
public record ShopResubmitRequest(string? Comment);

/// <summary>
/// Effective cold-shop fence + live-tracking settings for the sales app, from the
/// caller's owning-company <c>SyncSettings</c>.
/// </summary>
public record SyncSettingsDto(
    int OrderGeofenceRadiusMetres,
    int PingIntervalSeconds,
    bool TrackingEnabled);

/// <summary>
/// The owning company's receiving UPI settings, synced into every device
/// so the QR is rendered locally (works offline) instead of hitting a server image endpoint.
/// </summary>
public record SyncPaymentConfigDto(
    string? UpiVpa,
    string? PayeeName,
    bool IsUpiEnabled);
