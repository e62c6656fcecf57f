/*
 * Defines the records a report section is built from: column layout, rows of display text with
 * optional numbers and grouping labels, and summaries.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record ReportColumn(
    string Header,
    ReportAlign Align = ReportAlign.Left,
    float Width = 1f,
    bool Numeric = false);

/// <summary>
/// Numbers and its entries are nullable, so a row may carry text without numeric values.
/// </summary>
public record ReportRow(
    System.Collections.Generic.IReadOnlyList<string> Cells,
    System.Collections.Generic.IReadOnlyList<double?>? Numbers = null,
    string? GroupHeading = null,
    string? GroupValue = null);

public record ReportSummary(string Label, string Value);

public record ReportSection(
    string Heading,
    System.Collections.Generic.IReadOnlyList<ReportColumn> Columns,
    System.Collections.Generic.IReadOnlyList<ReportRow> Rows,
    int TitleColumn,
    int SubtitleColumn,
    ReportRow? TotalsRow,
    bool Truncated,
    int GroupColumns = 0);
