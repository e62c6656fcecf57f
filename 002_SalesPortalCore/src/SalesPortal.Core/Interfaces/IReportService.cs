namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Builds the sales reports into a format-neutral <see cref="ReportTable"/>, which the exporter then renders.
/// </summary>
public interface IReportService
{
    /// <summary>The filter dropdowns' options, optionally narrowed to one salesperson.</summary>
    Task<ReportFilterOptions> GetFilterOptionsAsync(int tenantId, int? salespersonId, CancellationToken ct);

    /// <summary>Build one report for the tenant.</summary>
    Task<ReportTable> BuildAsync(int tenantId, ReportKind kind, ReportQuery query, CancellationToken ct);

    /// <summary>Serialise a built table into the chosen format.</summary>
    (byte[] Bytes, string ContentType, string Extension) Render(ReportTable table, ReportFormat format);
}
