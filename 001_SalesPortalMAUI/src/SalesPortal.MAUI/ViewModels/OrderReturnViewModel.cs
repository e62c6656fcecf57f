/*
 * Lets a user record a return against one order: LoadAsync fetches the order and the return
 * reasons, builds one ReturnLine per ordered item, and subscribes to each line so totals and the
 * submit label follow what is typed. Picking a reason copies its default resaleable flag onto
 * every line. SubmitAsync checks the shop, the lines, the reason and the quantities, then asks for
 * confirmation, posts only the lines with a positive quantity to field/returns and navigates back.
 * LoadAsync has to run after OrderId is set, since it returns at once while OrderId is zero or
 * less.
 */
using System.Collections.ObjectModel;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One line being brought back. <c>OrderedQuantity</c> is what the customer took on this order; a return
/// cannot be for more than that.
/// </summary>
public partial class ReturnLine : ObservableObject
{
    public ReturnLine(int? productId, string sku, string productName, string variantLabel, decimal orderedQuantity, decimal unitPrice)
    {
        ProductId = productId;
        Sku = sku;
        ProductName = productName;
        VariantLabel = variantLabel;
        OrderedQuantity = orderedQuantity;
        UnitPrice = unitPrice;
    }

    public int? ProductId { get; }
    public string Sku { get; }
    public string ProductName { get; }
    public string VariantLabel { get; }
    public decimal OrderedQuantity { get; }
    public decimal UnitPrice { get; }

    /// <summary>What comes back. Blank or zero means this line is not in the return.</summary>
    [ObservableProperty]
    private string _quantityText;

    [ObservableProperty]
    private bool _isResaleable;

    public string Title => string.IsNullOrWhiteSpace(VariantLabel) ? ProductName : $"{ProductName} · {VariantLabel}";
    public string OrderedLabel => $"Ordered {OrderedQuantity:0.##} at {UnitPrice:N2}";

    /// <summary>
    /// Unparseable, zero or negative text all count as 0, so "2.5" gives 2.5 while "-1" or "abc"
    /// give 0. Parsing follows decimal.TryParse's current-culture rules.
    /// </summary>
    public decimal ParsedQuantity =>
        decimal.TryParse(QuantityText, out var n) && n > 0 ? n : 0;

    public bool IsReturning => ParsedQuantity > 0;

    /// <summary>
    /// ParsedQuantity and IsReturning are computed from QuantityText and have no setters, so their
    /// change notifications are raised here. The view model's OnLineChanged relies on this to
    /// refresh its totals.
    /// </summary>
    partial void OnQuantityTextChanged(string value)
    {
        OnPropertyChanged(nameof(ParsedQuantity));
        OnPropertyChanged(nameof(IsReturning));
    }
}

/// <summary>
/// Take a return against a delivered order.
///
/// Only lines that are actually coming back are sent. Everything ties back to the order they came from.
/// After it is recorded nothing is written against stock or against any payment: that waits for a
/// manager to approve it.
/// </summary>
[QueryProperty(nameof(OrderId), "orderId")]
[QueryProperty(nameof(ShopId), "shopId")]
public partial class OrderReturnViewModel : ObservableObject
{
    private readonly IApiService _api;

    public OrderReturnViewModel(IApiService api)
    {
        _api = api;
        // Backing fields are assigned directly, so the generated change callbacks do not run here.
        // "Return" is shown until LoadAsync replaces it, and -1 means no reason is picked yet.
        _orderReference = "Return";
        _selectedReasonIndex = -1;
        Lines = new ObservableCollection<ReturnLine>();
        ReasonLabels = new ObservableCollection<string>();
        _reasons = new List<ReasonDto>();
    }

    [ObservableProperty] private int _orderId;
    [ObservableProperty] private int _shopId;

    public ObservableCollection<ReturnLine> Lines { get; }

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _orderReference;
    [ObservableProperty] private string? _notes;

    /// <summary>Index into <see cref="ReasonLabels"/>. Driven from the dropdown, not typed.</summary>
    [ObservableProperty] private int _selectedReasonIndex;
    public ObservableCollection<string> ReasonLabels { get; }

    private List<ReasonDto> _reasons;
    /// <summary>
    /// Any index outside _reasons gives null, including -1 and an index left over after the reasons
    /// list was replaced.
    /// </summary>
    private ReasonDto? SelectedReason =>
        SelectedReasonIndex >= 0 && SelectedReasonIndex < _reasons.Count ? _reasons[SelectedReasonIndex] : null;

    /// <summary>
    /// Null when the loaded order has no delivery; it is sent as null in that case.
    /// </summary>
    private int? _deliveryId;

    /// <summary>
    /// Lines with no usable quantity add 0. For example, 3 at 12.50 plus a blank line gives 37.50.
    /// </summary>
    public decimal ReturnTotal => Lines.Sum(l => l.ParsedQuantity * l.UnitPrice);
    public int ReturningCount => Lines.Count(l => l.IsReturning);
    public string SubmitLabel => ReturningCount == 0
        ? "Enter what is coming back"
        : $"Return {ReturningCount} line(s) · {ReturnTotal:N2}";
    public bool CanSubmit => ReturningCount > 0;

    [RelayCommand]
    public async Task LoadAsync()
    {
        // With no order id nothing is loaded and no message is shown.
        if (OrderId <= 0) return;
        IsBusy = true;
        try
        {
            var detail = await _api.GetAsync<ShopOrderDetailViewModel.ShopOrderDetailDto>($"field/shops/orders/{OrderId}");
            if (detail is null)
            {
                Message = "That order could not be loaded.";
                return;
            }

            // A null reasons response becomes an empty list, which later produces the "no return
            // reasons" message.
            var reasons = await _api.GetAsync<List<ReasonDto>>("field/return-reasons") ?? new();
            _deliveryId = detail.Delivery?.DeliveryId;

            var lines = detail.Items
                .Select(i => new ReturnLine(i.ProductId, i.Sku, i.ProductName, i.VariantLabel, i.Quantity, i.SellingPrice))
                .ToList();

            // All bound collection and property changes are made together inside this single
            // main-thread callback.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                OrderReference = string.IsNullOrWhiteSpace(detail.Order.OrderNumber)
                    ? $"Order #{detail.Order.Id}"
                    : detail.Order.OrderNumber;

                _reasons = reasons;
                ReasonLabels.Clear();
                foreach (var r in reasons) ReasonLabels.Add(r.Name);
                // Resetting to -1 makes the user pick a reason again for the new list. It does not
                // touch the lines, because OnSelectedReasonIndexChanged stops on a null reason.
                SelectedReasonIndex = -1;

                // Handlers are detached from the old lines before clearing. Without this, repeated
                // loads would leave stale lines still subscribed.
                foreach (var old in Lines) old.PropertyChanged -= OnLineChanged;
                Lines.Clear();
                foreach (var l in lines)
                {
                    l.PropertyChanged += OnLineChanged;
                    Lines.Add(l);
                }

                RefreshTotals();
                // An order with no items is reported before missing reasons, so only one of the
                // two messages ever shows.
                Message = lines.Count == 0
                    ? "This order has no line items, so there is nothing to return against it."
                    : reasons.Count == 0
                        ? "No return reasons are switched on for this company. Ask your admin to set some up."
                        : null;
            });
        }
        catch (Exception ex)
        {
            Message = $"Could not load the order: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    // Re-score the entry as it is typed.
    void OnLineChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only quantity changes affect the totals, so edits to the resaleable flag are ignored
        // here.
        if (e.PropertyName is nameof(ReturnLine.QuantityText) or nameof(ReturnLine.ParsedQuantity))
            RefreshTotals();
    }

    void RefreshTotals()
    {
        OnPropertyChanged(nameof(ReturnTotal));
        OnPropertyChanged(nameof(ReturningCount));
        OnPropertyChanged(nameof(SubmitLabel));
        OnPropertyChanged(nameof(CanSubmit));
    }

    /// <summary>
    /// Runs on every index change and overwrites any per-line resaleable edits with the reason's
    /// default. Returning to -1 leaves the lines unchanged.
    /// </summary>
    partial void OnSelectedReasonIndexChanged(int value)
    {
        // Saves the resaleable flag being retyped line by line when the same reason applies to all of them.
        var reason = SelectedReason;
        if (reason is null) return;
        foreach (var line in Lines)
            line.IsResaleable = reason.IsResaleableByDefault;
    }

    [RelayCommand]
    private async Task SubmitAsync()
    {
        // Checks run in a fixed order (shop, at least one quantity, reason, over-quantity,
        // confirmation), and the first failure stops the submit.
        if (ShopId <= 0)
        {
            Message = "This return has no shop to book against.";
            return;
        }

        var returning = Lines.Where(l => l.IsReturning).ToList();
        if (returning.Count == 0)
        {
            Message = "Enter a quantity on at least one line.";
            return;
        }

        var reason = SelectedReason;
        if (reason is null)
        {
            Message = "Pick why these are coming back.";
            return;
        }

        // Catch this here too, so the message says exactly which lines are over.
        var over = returning.Where(l => l.ParsedQuantity > l.OrderedQuantity).ToList();
        if (over.Count > 0)
        {
            await Shell.Current.DisplayAlert(
                "More than was ordered",
                "These lines return more than the order carried:\n\n" +
                string.Join("\n", over.Select(l => $"{l.Title}: {l.ParsedQuantity:0.##} of {l.OrderedQuantity:0.##}")),
                "OK");
            return;
        }

        // Nothing is sent unless the user picks Record.
        if (!await Shell.Current.DisplayAlert(
                "Record return",
                $"{returning.Count} line(s), {ReturnTotal:N2}. This goes to a manager for approval before any credit is raised.",
                "Record", "Cancel")) return;

        IsBusy = true;
        try
        {
            // A fresh Guid is made on each call as clientKey. Each line sends reasonId as null and
            // carries the chosen reason's Id in returnType. Only lines with a positive quantity
            // are included, at the order's selling price.
            await _api.PostAsync<object>("field/returns", new
            {
                clientKey = Guid.NewGuid(),
                shopId = ShopId,
                deliveryId = _deliveryId,
                orderId = OrderId,
                invoiceId = (int?)null,
                returnDate = DateTime.UtcNow,
                notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim(),
                lines = returning.Select(l => new
                {
                    productId = l.ProductId,
                    sku = l.Sku,
                    productName = l.ProductName,
                    quantity = l.ParsedQuantity,
                    unitPrice = l.UnitPrice,
                    reasonId = (int?)null,
                    isResaleable = l.IsResaleable,
                    returnType = reason.Id
                }).ToList()
            });

            // This alert and the navigation run only if the post did not throw; any exception text
            // goes to Message and the page stays open.
            await Shell.Current.DisplayAlert(
                "Return recorded",
                "It is waiting for a manager to approve it. No credit is raised until then.", "OK");
            if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        // Leaves without saving; typed quantities are discarded with the page.
        if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
    }

    /// <summary>Mirrors <c>ApiReturnType</c> on the server.</summary>
    public record ReasonDto(int Id, string Name, bool IsResaleableByDefault, int SortOrder, bool IsActive);
}
