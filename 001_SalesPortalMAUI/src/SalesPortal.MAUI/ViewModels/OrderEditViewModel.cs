/*
 * Edits an existing shop order: LoadAsync fetches the order from the API using the OrderId that
 * Shell navigation supplies, turns each item into an editable line, and loads the cached product
 * book and the shop's category for the add-line picker. SaveAsync sends the header fields and
 * every line back in a single PUT. LoadAsync has to succeed first, because it sets Loaded, and
 * SaveAsync does nothing until Loaded is true. Totals are summed from Lines each time they are
 * read, and RefreshTotals raises the change notifications when lines are added or removed or a
 * line's LineTotal changes. CanEditAsync is a separate static check based on the current user's
 * role or on who placed the order.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Add to or amend an order the shop has placed.
/// </summary>
[QueryProperty(nameof(OrderId), "orderId")]
public partial class OrderEditViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IReferenceData _referenceData;

    public OrderEditViewModel(IApiService api, IReferenceData referenceData, IAuthStateService auth)
    {
        _api = api;
        _referenceData = referenceData;
        // The delivery date starts as today so the date picker always holds a valid value, even
        // for an order that has no date.
        _deliveryDate = Ist.Today;
        Lines = new ObservableCollection<OrderEditLine>();
        VariantOptions = new ObservableCollection<VariantOption>();
    }

    // --- Navigation --------------------------------------------------------------------

    [ObservableProperty] private int _orderId;

    // --- Status ------------------------------------------------------------------------

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string? _reference;
    [ObservableProperty] private string? _shopName;
    [ObservableProperty] private string? _statusWarning;

    // --- Header fields -----------------------------------------------------------------

    [ObservableProperty] private string? _notes;
    [ObservableProperty] private string? _reason;
    [ObservableProperty] private bool _hasDeliveryDate;
    [ObservableProperty] private DateTime _deliveryDate;
    [ObservableProperty] private bool _loaded;

    // --- Lines -------------------------------------------------------------------------

    public ObservableCollection<OrderEditLine> Lines { get; }

    /// <summary>The shop's category, used to decide whether per-kg pricing applies.</summary>
    private string? _shopCategory;

    /// <summary>
    /// Nothing here is cached, so bindings see new values only after RefreshTotals raises
    /// notifications. For example, lines with NetAmount 100 and 50 and GstAmount 5 and 0 give
    /// SubTotal 150, GstTotal 5 and GrandTotal 155.
    /// </summary>
    public decimal SubTotal => Lines.Sum(static l => l.NetAmount);
    public decimal GstTotal => Lines.Sum(static l => l.GstAmount);
    public decimal GrandTotal => SubTotal + GstTotal;
    /// <summary>
    /// HasGst controls whether GST figures are shown, and it is also sent in the save request as
    /// the order-level GST flag.
    /// </summary>
    public bool HasGst => Lines.Any(static l => l.GstPercent > 0m);
    public bool HasLines => Lines.Count > 0;
    public bool HasMessage => !string.IsNullOrWhiteSpace(Message);
    public bool HasStatusWarning => !string.IsNullOrWhiteSpace(StatusWarning);

    /// <summary>
    /// HasMessage and HasStatusWarning are derived values, so the generated change hooks have to
    /// raise their notifications by hand.
    /// </summary>
    partial void OnMessageChanged(string? value) => OnPropertyChanged(nameof(HasMessage));

    partial void OnStatusWarningChanged(string? value) => OnPropertyChanged(nameof(HasStatusWarning));

    [RelayCommand]
    public async Task LoadAsync()
    {
        // A non-positive id means no order was passed in, so nothing loads and Loaded stays false.
        if (OrderId <= 0) return;

        IsBusy = true;
        try
        {
            ShopOrderDetailDto? detail =
                await _api.GetAsync<ShopOrderDetailDto>($"field/shops/orders/{OrderId}");
            // When the order is not found, Loaded is not set, so Save stays disabled in effect.
            if (detail is null)
            {
                Message = "That order could not be found.";
                return;
            }

            // The full product list is copied into _allProducts here, so the picker has nothing to
            // search until a load succeeds.
            var books = await _referenceData.GetAsync(IReferenceData.Fresh);
            _allProducts = books.Products.ToList();

            // The shop's category, read from the cached shop list.
            System.Nullable<int> shopId = detail.ShopId;
            // The category is looked up only when the order carries a shop id, and it becomes null
            // if no cached shop matches. It is later passed to ProductPackOptions.Build when packs
            // are listed.
            if (shopId is int sid)
            {
                _shopCategory = books.Shops.FirstOrDefault(c => c.ShopId == sid)?.Category;
            }

            // Lines are built off the UI thread. Numbers are formatted with "0.##", so 2.5 shows
            // as "2.5", 3.456 rounds to "3.46" and 10.00 becomes "10".
            IReadOnlyList<OrderEditLine> lines = detail.Items.Select(static i => new OrderEditLine
            {
                ProductId = i.ProductId,
                ProductName = i.ProductName,
                VariantLabel = i.VariantLabel,
                Sku = i.Sku,
                Unit = i.Unit,
                GstPercent = i.GstPercent,
                QuantityText = i.Quantity.ToString("0.##"),
                PriceText = i.SellingPrice.ToString("0.##"),
                DiscountText = i.DiscountPercent.ToString("0.##"),
            }).ToList();

            // The bound properties and the ObservableCollection are updated on the main thread,
            // because bindings observe them.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Reference = detail.Reference?.ToString();
                ShopName = detail.ShopName;
                StatusWarning = null;
                Notes = detail.Notes;

                // Clearing first means a repeated load replaces the lines rather than adding them
                // again.
                Lines.Clear();
                foreach (OrderEditLine line in lines)
                {
                    AttachLine(line);
                }

                // HasDeliveryDate remembers whether the server sent a date. SaveAsync sends
                // DeliveryDate only when this flag is true, so today's date used as a fallback is
                // never saved by itself.
                HasDeliveryDate = detail.DeliveryDate is not null;
                DeliveryDate = detail.DeliveryDate ?? Ist.Today;

                Loaded = true;
                RefreshTotals();
            });
        }
        catch (FieldOfflineException ex)
        {
            // An offline error's own message is shown unchanged, while any other error gets a load
            // prefix.
            Message = ex.Message;
        }
        catch (Exception ex)
        {
            Message = $"Could not load the order: {ex.Message}";
        }
        finally
        {
            // This runs on every path, including the early return for an order that was not found.
            IsBusy = false;
        }
    }

    // --- Line handling -----------------------------------------------------------------

    private void AttachLine(OrderEditLine line)
    {
        // Editing quantity, rate or discount on a line changes its LineTotal, and this handler
        // then raises the order totals again.
        line.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(OrderEditLine.LineTotal)) RefreshTotals();
        };
        Lines.Add(line);
    }

    /// <summary>
    /// RefreshTotals only raises notifications; each total is recomputed when the bindings read it.
    /// </summary>
    private void RefreshTotals()
    {
        OnPropertyChanged(nameof(SubTotal));
        OnPropertyChanged(nameof(GstTotal));
        OnPropertyChanged(nameof(GrandTotal));
        OnPropertyChanged(nameof(HasGst));
        OnPropertyChanged(nameof(HasLines));
    }

    [RelayCommand]
    private void RemoveLine(OrderEditLine? line)
    {
        if (line is null) return;
        Lines.Remove(line);
        RefreshTotals();
    }

    // --- Adding a line -----------------------------------------------------------------

    public ObservableCollection<VariantOption> VariantOptions { get; }

    /// <summary>The whole product book, for searching.</summary>
    private List<CachedProduct> _allProducts = [];

    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private CachedProduct? _selectedProduct;
    [ObservableProperty] private int _selectedVariantIndex;
    [ObservableProperty] private string _newQuantity = "1";
    [ObservableProperty] private string? _newPrice;

    /// <summary>
    /// FilteredProducts is evaluated again on each read, so a change to the search box only needs a
    /// notification.
    /// </summary>
    partial void OnSearchTextChanged(string value) => OnPropertyChanged(nameof(FilteredProducts));

    /// <summary>
    /// What a product tap actually offers under the current box — which is everything while
    /// the box is empty, so opening the picker still shows the list.
    /// </summary>
    public IEnumerable<CachedProduct> FilteredProducts
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // The search text is trimmed, matched through CachedProduct.Matches, and limited
                // to 30 results. An empty box returns the first 30 products instead.
                return _allProducts.Where(p => p.Matches(SearchText.Trim())).Take(30);
            }

            return _allProducts.Take(30);
        }
    }

    public bool HasSelection => SelectedProduct is not null;
    public bool HasVariantChoice => VariantOptions.Count > 1;
    public string SelectionTitle => SelectedProduct?.Title ?? "";

    /// <summary>
    /// An out-of-range index, such as -1 from a picker with nothing selected, falls back to the
    /// first option, or to null when there are no options.
    /// </summary>
    public VariantOption? SelectedVariant =>
        SelectedVariantIndex >= 0 && SelectedVariantIndex < VariantOptions.Count
            ? VariantOptions[SelectedVariantIndex]
            : VariantOptions.FirstOrDefault();

    public string MrpLabel
    {
        get
        {
            VariantOption? v = SelectedVariant;
            // A missing pack or a zero MRP shows "—". An MRP of 120 shows as "120.00", with
            // grouping that depends on the culture.
            return v is { Mrp: > 0m } ? $"{v.Mrp:N2}" : "—";
        }
    }

    public string NewQuantityCaption => SelectedVariant?.Unit is { Length: > 0 } u
        ? $"Quantity ({u})"
        : "Quantity";

    /// <summary>
    /// Runs whenever the product or the pack changes. It overwrites NewPrice with the pack's
    /// selling price, so any rate typed earlier is replaced.
    /// </summary>
    private void SeedPrice()
    {
        OnPropertyChanged(nameof(SelectedVariant));
        OnPropertyChanged(nameof(MrpLabel));
        OnPropertyChanged(nameof(NewQuantityCaption));
        NewPrice = SelectedVariant?.SellingPrice.ToString("0.##");
    }

    [RelayCommand]
    private void SelectProduct(CachedProduct? product) => SelectedProduct = product;

    partial void OnSelectedProductChanged(CachedProduct? value)
    {
        // Pack options are rebuilt for the new product using the shop category. A null product,
        // set after a line is added, goes through the same path.
        VariantOptions.Clear();
        foreach (VariantOption option in ProductPackOptions.Build(value, _shopCategory))
        {
            VariantOptions.Add(option);
        }

        SelectedVariantIndex = 0;
        NewQuantity = "1";
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(HasVariantChoice));
        OnPropertyChanged(nameof(SelectionTitle));
        // This is called directly because setting SelectedVariantIndex to 0 when it is already 0
        // raises no change, so OnSelectedVariantIndexChanged would not reseed the price.
        SeedPrice();
    }

    partial void OnSelectedVariantIndexChanged(int value) => SeedPrice();

    /// <summary>
    /// Adds the selected product × pack as a new line.
    /// </summary>
    [RelayCommand]
    private async Task AddLineAsync()
    {
        // Both a product and a resolvable pack are needed. When either is missing, the command
        // silently does nothing.
        if (SelectedProduct is null || SelectedVariant is not { } pack)
        {
            return;
        }

        // Parsing uses the current culture, and both quantity and rate must be greater than zero
        // before a line is added.
        if (!decimal.TryParse(NewQuantity, out decimal qty) || qty <= 0m)
        {
            await Shell.Current.DisplayAlert(
                "Quantity missing", "Enter how many to add.", "OK");
            return;
        }

        if (!decimal.TryParse(NewPrice, out decimal price) || price <= 0m)
        {
            await Shell.Current.DisplayAlert(
                "Rate missing", "Enter the rate agreed for this pack.", "OK");
            return;
        }

        decimal gst = SelectedProduct.IsGstApplicable ? SelectedProduct.GstRatePercent : 0m;

        // GST is taken from the product only when it is marked applicable. The variant label is
        // kept only when the pack has a variant id, and new lines start with zero discount.
        AttachLine(new OrderEditLine
        {
            ProductId = SelectedProduct.Id,
            ProductVariantId = pack.VariantId,
            ProductName = SelectedProduct.Title,
            VariantLabel = pack.VariantId is null ? null : pack.Label,
            Sku = pack.Sku,
            Unit = pack.Unit,
            Mrp = pack.Mrp,
            GstPercent = gst,
            QuantityText = qty.ToString("0.##"),
            PriceText = price.ToString("0.##"),
            DiscountText = "0",
        });

        // Clearing the selection goes through OnSelectedProductChanged, which empties the pack
        // options and resets quantity and price. Clearing the search text brings back the
        // unfiltered list.
        SelectedProduct = null;
        SearchText = "";
        RefreshTotals();
    }

    // --- Save ---------------------------------------------------------------------------

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The Loaded check stops a save before LoadAsync has filled in the header and lines.
        if (!Loaded) return;

        if (Lines.Count == 0)
        {
            await Shell.Current.DisplayAlert(
                "Nothing to save",
                "An order needs at least one line. If the shopkeeper cancelled it entirely, "
                + "cancel the order rather than emptying it.",
                "OK");
            return;
        }

        // Naming the line beats a generic validation error from the server.
        List<string> emptyQuantity = Lines.Where(static l => l.Quantity <= 0m)
            .Select(static l => l.Title).ToList();
        // Each line with a zero or negative quantity is named by its title, so the user knows
        // which one to fix.
        if (emptyQuantity.Count > 0)
        {
            await Shell.Current.DisplayAlert(
                "Quantity missing",
                "Enter a quantity for:\n\n" + string.Join("\n", emptyQuantity)
                + "\n\nRemove the line if it is no longer wanted.",
                "OK");
            return;
        }

        List<string> noPrice = Lines.Where(static l => l.SellingPrice <= 0m)
            .Select(static l => l.Title).ToList();
        if (noPrice.Count > 0)
        {
            await Shell.Current.DisplayAlert(
                "Rate missing",
                "Enter a rate for:\n\n" + string.Join("\n", noPrice),
                "OK");
            return;
        }

        IsBusy = true;
        try
        {
            // Only the date part of DeliveryDate is sent. Blank notes and reason become null and
            // others are trimmed, and every line carries its product, pack, pricing and GST
            // fields.
            var request = new UpdateShopOrderRequest(
                HasDeliveryDate ? DeliveryDate.Date : null,
                string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim(),
                HasGst,
                Lines.Select(static l => new UpdateShopOrderLineRequest(
                    l.ProductId, l.ProductName, l.VariantLabel, l.Sku, l.Unit,
                    l.Quantity, l.Mrp, l.SellingPrice, l.DiscountPercent,
                    l.GstPercent, l.ProductVariantId)).ToList(),
                string.IsNullOrWhiteSpace(Reason) ? null : Reason.Trim());

            // A null result is still treated as success and shows a default message.
            UpdateShopOrderResult? result = await _api.PutAsync<UpdateShopOrderResult>(
                $"field/orders/{OrderId}", request);

            await Shell.Current.DisplayAlert(
                "Order updated", result?.Message ?? "The order was saved.", "OK");
            // The ".." route goes back to the previous page after a successful save.
            await Shell.Current.GoToAsync("..");
        }
        catch (HttpRequestException ex)
        {
            // HTTP failures appear as an alert, and any other exception is put in Message instead.
            await Shell.Current.DisplayAlert("Could not save the changes", ex.Message, "OK");
        }
        catch (Exception ex)
        {
            Message = $"Could not save: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }


    /// <summary>
    /// Whether the signed-in user may amend this order.
    /// Used only to decide whether to SHOW the editor.
    /// </summary>
    public static async Task<bool> CanEditAsync(
        IAuthStateService auth, System.Nullable<int> placedByUserId)
    {
        // Without a signed-in user, editing is refused.
        UserSession? user = await auth.GetCurrentUserAsync();
        if (user is null) return false;

        // HO is the override, then admin.
        if (user.Role is UserRole.HoExec or UserRole.HoQa or UserRole.Master)
        {
            // Users in the HoExec, HoQa or Master roles may edit any order.
            return true;
        }

        // Other users may edit only an order whose placedByUserId equals their own id.
        return placedByUserId == user.Id;
    }
}
