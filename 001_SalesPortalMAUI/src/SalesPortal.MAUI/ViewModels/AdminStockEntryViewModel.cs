/*
 * Backs a Shell page that records one stock movement for a product or variant. Query values
 * preselect the product, variant and kind. LoadAsync fetches balances from the "stock" endpoint,
 * fills the item list and its picker labels, then turns those query values into picker indexes.
 * The kind and item indexes drive the caption, hint and purchase flag, and both indexes re-raise
 * the caption and hint when they change. SaveAsync checks the entries, posts a RecordStockRequest
 * and navigates back on success, and any error lands in Message.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Records one movement of stock. Added, damaged and counted against the book.
/// </summary>
[QueryProperty(nameof(ProductId), "productId")]
[QueryProperty(nameof(VariantId), "variantId")]
[QueryProperty(nameof(KindValue), "kind")]
public partial class AdminStockEntryViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminStockEntryViewModel(IApiService api)
    {
        _api = api;
    }

    [ObservableProperty] private int _productId;
    [ObservableProperty] private int _variantId;
    /// <summary>
    /// Holds the enum's numeric value from the query, not a picker index. LoadAsync compares it
    /// against each typed kind's cast value.
    /// </summary>
    [ObservableProperty] private int _kindValue;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;

    /// <summary>
    /// Index into <see cref="StockKinds.Typed"/> — what the kind picker is bound to. A selection is
    /// an index, not the enum.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsPurchase), nameof(QuantityCaption),
        nameof(Hint))]
    private int _selectedKindIndex;

    public IReadOnlyList<string> KindLabels { get; } = StockKinds.Typed.Select(k => k.Label).ToList();

    /// <summary>
    /// Kept in the same order as ItemLabels, so SelectedItemIndex addresses both. LoadAsync clears
    /// and refills them together.
    /// </summary>
    private readonly List<StockRow> _items = [];

    public ObservableCollection<string> ItemLabels { get; } = [];

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Hint), nameof(QuantityCaption))]
    private int _selectedItemIndex = -1;

    [ObservableProperty] private string? _quantity;
    [ObservableProperty] private DateTime _movementDate = Ist.Today;
    [ObservableProperty] private string? _supplier;
    [ObservableProperty] private string? _billNumber;
    [ObservableProperty] private string? _rate;
    [ObservableProperty] private string? _note;

    public DateTime MaxDate => Ist.Today;

    /// <summary>
    /// The clamp keeps a stray index from throwing. For example, -1 from a cleared picker reads as
    /// the first kind.
    /// </summary>
    private StockMovementKind Kind => StockKinds.Typed[Math.Clamp(SelectedKindIndex, 0,
        StockKinds.Typed.Count - 1)].Kind;

    private StockRow? Item => SelectedItemIndex >= 0 && SelectedItemIndex < _items.Count
        ? _items[SelectedItemIndex] : null;

    /// <summary>Only a purchase asks for a supplier, a bill and a rate.</summary>
    public bool IsPurchase => Kind == StockMovementKind.Purchased;

    /// <summary>A count is of what is there now; the rest move the level.</summary>
    public string QuantityCaption
    {
        get
        {
            // A unit of "kg" gives "Quantity (kg)". A blank or missing unit gives no suffix.
            var suffix = string.IsNullOrEmpty(Item?.Balance.Unit) ? ""
                : $" ({Item!.Balance.Unit})";
            return Kind == StockMovementKind.Counted ? $"Quantity on the shelf now{suffix}" : $"Quantity{suffix}";
        }
    }

    public string? Hint
    {
        get
        {
            if (Item is null) return null;
            return Kind switch
            {
                StockMovementKind.Counted =>
                    $"The book says {Item.QuantityLabel}. Enter what you counted; the difference is recorded.",
                StockMovementKind.DamagedOrLost =>
                    $"In stock: {Item.QuantityLabel}. Damage takes it out with nothing back.",
                _ => $"In stock: {Item.QuantityLabel}.",
            };
        }
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var items = await _api.GetAsync<List<StockBalanceDto>>("stock") ?? [];
            _items.Clear();
            ItemLabels.Clear();
            foreach (var b in items)
            {
                var row = new StockRow { Balance = b };
                _items.Add(row);
                ItemLabels.Add(row.PickerLabel);
            }

            // Arrived from a product row: that item, that kind — what they came to record.
            var k = StockKinds.Typed.ToList().FindIndex(k => (int)k.Kind == KindValue);
            SelectedKindIndex = k >= 0 ? k : 0;
            // A null ProductVariantId counts as 0, so a VariantId of 0 selects the product-level
            // row. When no row matches, FindIndex returns -1 and nothing is picked.
            if (ProductId > 0)
                SelectedItemIndex = _items.FindIndex(
                    r => r.Balance.ProductId == ProductId
                         && (r.Balance.ProductVariantId ?? 0) == VariantId);

            if (_items.Count == 0)
                Message = "There are no products to record stock against yet.";
        }
        catch (Exception ex) { Message = $"Could not load products: {ex.Message}"; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (Item is not { } item)
        {
            Message = "Pick the product.";
            return;
        }
        // Negatives are always rejected. Zero passes only for a count, where an empty shelf sets
        // the level to nothing.
        if (!decimal.TryParse(Quantity, out var quantity) || quantity < 0
            || (quantity == 0 && Kind != StockMovementKind.Counted))
        {
            Message = "Enter a quantity above zero.";
            return;
        }
        decimal? rate = null;
        // The rate is read only for purchases. If left blank, it is sent as null.
        if (IsPurchase && !string.IsNullOrWhiteSpace(Rate))
        {
            if (!decimal.TryParse(Rate, out var r) || r < 0)
            {
                Message = "The rate must be a number, or left blank.";
                return;
            }
            rate = r;
        }

        IsBusy = true;
        try
        {
            // Supplier and bill are sent only for a purchase, so anything typed before switching
            // kinds is dropped. The date goes without its time part.
            await _api.PostAsync<object>("stock", new RecordStockRequest(
                item.Balance.ProductId, item.Balance.ProductVariantId, Kind, quantity,
                MovementDate.Date, IsPurchase ? Supplier : null, IsPurchase ? BillNumber : null,
                rate, Note));

            // Navigation is skipped when no Shell is running, and the page stays where it is.
            if (Shell.Current is not null)
                await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("..");
    }
}
