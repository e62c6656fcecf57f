namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One option in a client-side facet Picker.
/// </summary>
public record OrderBookOption(int? Id, string Label);
