/*
 * Immutable report line that is either a section header or a data row; DetailLine joins only the
 * non-blank details with " · ", and HasDetail reports whether any exist.
 */
namespace SalesPortal.MAUI.ViewModels;

/// <summary>Flat row for a report list (read-only).</summary>
public class ReportRowVm
{
    public bool IsSectionHeader { get; init; }

    public string Title { get; init; } = string.Empty;

    public IReadOnlyList<string> Details { get; init; } = Array.Empty<string>();

    public string? Subtitle { get; init; }

    public string? Amount { get; init; }

    public string DetailLine => string.Join(" · ", Details.Where(d => !string.IsNullOrWhiteSpace(d)));

    public bool HasDetail => Details.Any(d => !string.IsNullOrWhiteSpace(d));

    /// <summary>
    /// The inverse of IsSectionHeader, exposed so bindings need no converter.
    /// </summary>
    public bool IsRow => !IsSectionHeader;
}
