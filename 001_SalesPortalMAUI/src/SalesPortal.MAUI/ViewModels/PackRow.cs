/*
 * Holds one pack's editable values; the toolkit generates a change-notifying property for each
 * marked field, while Id is fixed once the row is created.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SalesPortal.MAUI.ViewModels;

public partial class PackRow : ObservableObject
{
    public int Id { get; init; }

    [ObservableProperty] private string _variantLabel = "";
    [ObservableProperty] private string? _unit;
    [ObservableProperty] private string? _sku;
    [ObservableProperty] private string? _mrpText;
    [ObservableProperty] private string? _sellingPriceText;
    [ObservableProperty] private string? _casePackSizeText;
    /// <summary>
    /// New rows start active unless set otherwise.
    /// </summary>
    [ObservableProperty] private bool _isActive = true;
}
