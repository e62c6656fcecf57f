using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Every member takes tenantId first, so each call is scoped to one tenant.
/// </summary>
public interface IFlowSubmissionService
{
    Task<IReadOnlyList<FlowSubmissionListItemDto>> ListAsync(int tenantId, FlowSubmissionStatus? status, CancellationToken ct = default);
    Task<FlowSubmissionDto> GetAsync(int tenantId, int id, CancellationToken ct = default);
    /// <summary>
    /// Returns the same per-status shape used for the report's Totals.
    /// </summary>
    Task<FlowQueueCountsDto> CountsAsync(int tenantId, CancellationToken ct = default);
    /// <summary>
    /// userId is passed separately from the submission id. request.Approve picks approval or
    /// rejection, and its Fields and Notes may both be null.
    /// </summary>
    Task ProcessAsync(int tenantId, int id, int userId, ProcessSubmissionRequest request, CancellationToken ct = default);

    /// <summary>The Delivery adapter's capture endpoint — inlines the synced shop, visit, order or stock count
    /// onto the submission so the queue drawer can show its actual data.</summary>
    Task<FlowSubmissionListItemDto> CaptureAsync(int tenantId, CapturedSubmission data, CancellationToken ct = default);

    /// <summary>Shops for the Field Sales page's Shops tab.</summary>
    Task<IReadOnlyList<ShopListItemDto>> ListShopsAsync(int tenantId, CancellationToken ct = default);

    /// <summary>The last 200 visits, newest first, each joined to its shop's name/ref and the primary photo's URL.</summary>
    Task<IReadOnlyList<VisitDto>> ListVisitsAsync(int tenantId, CancellationToken ct = default);

    /// <summary>The last 200 cart orders, newest first — <c>product_json</c> deserialized into items.</summary>
    Task<IReadOnlyList<CartOrderDto>> ListCartOrdersAsync(int tenantId, CancellationToken ct = default);

    /// <summary>The salesmen directory.</summary>
    Task<IReadOnlyList<SalesmanListItemDto>> ListSalesmenAsync(int tenantId, CancellationToken ct = default);

    /// <summary>The Managers directory.</summary>
    Task<IReadOnlyList<ManagerDto>> ListManagersAsync(int tenantId, CancellationToken ct = default);

    /// <summary>Point a submission at another salesman (or clear it) and re-send it.</summary>
    Task ReassignAsync(int tenantId, int submissionId, int? userId, CancellationToken ct = default);

    /// <summary>The Reports tab — agent performance over the last <paramref name="days"/> days.</summary>
    Task<FieldSalesReportDto> ReportAsync(int tenantId, int days, CancellationToken ct = default);
}
