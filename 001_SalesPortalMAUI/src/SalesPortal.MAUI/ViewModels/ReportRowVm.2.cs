/*
 * Display data for one report row. IsRow is the inverse of IsSectionHeader, and HasDetail is false
 * when DetailLine is empty or whitespace.
 */
namespace SalesPortal.MAUI.ViewModels;

public sealed class ReportRowVm
{
    public string Title { get; set; } = "";
    public string Amount { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public string DetailLine { get; set; } = "";
    public bool IsSectionHeader { get; set; }
    public bool IsRow => !IsSectionHeader;
    public bool HasDetail => !string.IsNullOrWhiteSpace(DetailLine);
}
