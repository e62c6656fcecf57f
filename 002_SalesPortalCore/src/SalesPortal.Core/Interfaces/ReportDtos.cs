using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// A generated, tabular report — a flat table or several titled sections, each its own
/// column-named grid.
/// </summary>
public record ReportTable(
    ReportKind Kind,
    string Title,
    string Subtitle,
    IReadOnlyList<ReportSummary> Summary,
    IReadOnlyList<ReportSection> Sections)
{
    /// <summary>A flat, single-section report.</summary>
    public static ReportTable Single(ReportKind kind, string title, string subtitle,
        IReadOnlyList<ReportColumn> columns, IReadOnlyList<ReportRow> rows,
        int titleColumn, int subtitleColumn, IReadOnlyList<ReportSummary> summary,
        ReportRow? totalsRow, bool truncated, int groupColumns = 0)
        => new(kind, title, subtitle, summary,
            [new ReportSection(null, columns, rows, titleColumn, subtitleColumn, totalsRow, truncated, groupColumns)]);

    /// <summary>
    /// The whole report counts as truncated as soon as any one section was cut short, even if every
    /// other section is complete, so a single check here covers all sections. A report with no
    /// sections is never truncated, because Any returns false on an empty list.
    /// </summary>
    public bool Truncated => Sections.Any(s => s.Truncated);
}

/// <summary>Filters for a report. Unset fields leave a dimension unfiltered.</summary>
public record ReportQuery(
    DateTime? From = null,
    DateTime? To = null,
    int? SalespersonId = null,
    int? ShopId = null,
    int? RouteId = null,
    FieldOrderStatus? Status = null,
    string? Search = null,
    ReportView View = ReportView.Detail,
    int Take = 5000);

/// <summary>An id/name pair for a dropdown.</summary>
public record ReportOption(int Id, string Name);

/// <summary>The filter options a report screen offers the caller.</summary>
public record ReportFilterOptions(
    IReadOnlyList<ReportOption> Shops,
    IReadOnlyList<ReportOption> Routes,
    IReadOnlyList<ReportOption> Salespeople,
    bool CanChooseSalesperson);
