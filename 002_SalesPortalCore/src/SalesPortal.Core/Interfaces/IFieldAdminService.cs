using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Every member takes tenantId first, so each call is scoped to one tenant's shops, routes,
/// vehicles, prices and staff.
/// </summary>
public interface IFieldAdminService
{
    // ---- Shops (approval queue + map) ----
    Task<IReadOnlyList<AdminShopDto>> GetShopsAsync(int tenantId, ShopApprovalStatus? status, string? search, CancellationToken ct, bool includeClosed = false);
    /// <summary>
    /// Single-shop read. Unlike GetShopsAsync it has no includeClosed switch.
    /// </summary>
    Task<AdminShopDto> GetShopAsync(int tenantId, int shopId, CancellationToken ct);
    /// <summary>Create a shop the backend registers itself.</summary>
    Task<int> SaveShopAsync(int tenantId, int actingUserId, SaveShopRequest request, CancellationToken ct);
    /// <summary>
    /// Approve and reject both take actingUserId alongside the shop and return the same
    /// ShopDecisionOutcome shape.
    /// </summary>
    Task<ShopDecisionOutcome> ApproveShopAsync(int tenantId, int actingUserId, int shopId, ShopDecisionRequest request, CancellationToken ct);
    Task<ShopDecisionOutcome> RejectShopAsync(int tenantId, int actingUserId, int shopId, ShopDecisionRequest request, CancellationToken ct);
    /// <summary>Back to Pending (the salesman fixed the details).</summary>
    Task<ShopDecisionOutcome> ResubmitShopAsync(int tenantId, int actingUserId, int shopId, CancellationToken ct);
    /// <summary>Cancel — steps a shop's flow back one stage.</summary>
    Task<ShopDecisionOutcome> CancelShopAsync(int tenantId, int actingUserId, int shopId, ShopResubmitRequest request, CancellationToken ct);

    // ---- route-aware salesman ops ----
    /// <summary>Mark a shop Closed (retail): it leaves the active list but never counts toward visited/pending.</summary>
    Task<CloseShopResult> CloseShopAsync(int tenantId, int actingUserId, int shopId, CloseShopRequest request, CancellationToken ct);
    /// <summary>Full manual recovery — clear a wrongful auto-close or fix the record.</summary>
    Task<CloseShopResult> ReopenShopAsync(int tenantId, int actingUserId, int shopId, ReopenShopRequest request, CancellationToken ct);

    // ---- Routes ----
    Task<IReadOnlyList<RouteDto>> GetRoutesAsync(int tenantId, CancellationToken ct);
    Task<RouteDto> GetRouteAsync(int tenantId, int routeId, CancellationToken ct);
    /// <summary>
    /// Returns the route id that GetRouteAsync, SetRouteShopsAsync and DeleteRouteAsync take.
    /// </summary>
    Task<int> SaveRouteAsync(int tenantId, SaveRouteRequest request, CancellationToken ct);
    /// <summary>
    /// Returns a bool rather than an id, unlike the Save calls.
    /// </summary>
    Task<bool> SetRouteShopsAsync(int tenantId, int routeId, SetRouteShopsRequest request, CancellationToken ct);
    Task<bool> DeleteRouteAsync(int tenantId, int routeId, CancellationToken ct);

    // ---- Vehicles ----
    Task<IReadOnlyList<VehicleDto>> GetVehiclesAsync(int tenantId, CancellationToken ct);
    Task<int> SaveVehicleAsync(int tenantId, SaveVehicleRequest request, CancellationToken ct);

    // ---- Mandatory SKUs ----
    Task<IReadOnlyList<MandatorySkuDto>> GetMandatorySkusAsync(int tenantId, CancellationToken ct);
    Task<int> SaveMandatorySkuAsync(int tenantId, SaveMandatorySkuRequest request, CancellationToken ct);
    /// <summary>
    /// Deletes by the mandatory-SKU row id returned from SaveMandatorySkuAsync, not by product id.
    /// </summary>
    Task<bool> DeleteMandatorySkuAsync(int tenantId, int id, CancellationToken ct);

    // ---- Product prices (the portal's own price books) ----
    Task<IReadOnlyList<ProductPriceDto>> GetProductPricesAsync(int tenantId, int? productId, CancellationToken ct);
    /// <summary>
    /// productId on the read is nullable, so prices can be listed for one product or for all of
    /// them.
    /// </summary>
    Task<int> SaveProductPriceAsync(int tenantId, SaveProductPriceRequest request, CancellationToken ct);
    Task<bool> DeleteProductPriceAsync(int tenantId, int id, CancellationToken ct);

    // ---- Settings ----
    Task<FieldSettingsDto> GetFieldSettingsAsync(int tenantId, CancellationToken ct);
    /// <summary>
    /// sla_minutes belongs with these settings when read, but it is written through
    /// IEvveriaConfigService.UpdateSlaAsync, not here.
    /// </summary>
    Task SaveFieldSettingsAsync(int tenantId, SaveFieldSettingsRequest request, CancellationToken ct);

    // ---- Field staff + live trails ----
    Task<IReadOnlyList<FieldStaffDto>> GetFieldStaffAsync(int tenantId, CancellationToken ct);
    /// <summary>
    /// Takes a single date, so each call returns one day's trail for one user.
    /// </summary>
    Task<StaffTrailDto> GetTrailAsync(int tenantId, int userId, DateTime date, CancellationToken ct);
    /// <summary>Each active salesman's latest ping — the Map Board's live-positions layer.</summary>
    Task<LiveStaffBoardDto> GetLivePositionsAsync(int tenantId, CancellationToken ct);
    /// <summary>
    /// days sets how far back the activity reaches. The int type allows zero or negative values.
    /// </summary>
    Task<StaffActivityDto> GetStaffActivityAsync(int tenantId, int userId, int days, CancellationToken ct);
}
