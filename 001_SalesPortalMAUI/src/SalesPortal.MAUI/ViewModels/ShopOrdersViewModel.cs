/*
 * Loads one shop's order history, keeps its open and past orders as two row lists, and shows
 * whichever list the selected tab picks in the bound Orders collection. LoadAsync fetches the
 * history, maps each order into a row and stores the history record in _shop. Tab changes refill
 * Orders from the stored lists without calling the API again. NewOrderAsync depends on that stored
 * history: it refreshes the catalogue, copies the shop's details into a RouteShopItem and
 * navigates to order capture.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

[QueryProperty(nameof(ShopId), "shopId")]
public partial class ShopOrdersViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IReferenceData _reference;
    private readonly IFeatureStateService _features;

    /// <summary>
    /// Both tabs' rows are held here, so switching tabs only copies rows into Orders; LoadAsync
    /// replaces both lists together.
    /// </summary>
    private List<ShopOrderRow> _current;
    private List<ShopOrderRow> _past;
    /// <summary>
    /// Stays null until a load succeeds, and NewOrderAsync does nothing while it is null.
    /// </summary>
    private ShopOrderHistoryDto? _shop;

    public ShopOrdersViewModel(IApiService api, IReferenceData reference,
        IFeatureStateService features)
    {
        _api = api;
        _reference = reference;
        _features = features;

        // Placeholder title, shown until a load supplies the real shop name.
        ShopName = "Orders";
        Tabs = new List<string> { "Current", "Past" };
        Orders = new ObservableCollection<ShopOrderRow>();
        _current = new List<ShopOrderRow>();
        _past = new List<ShopOrderRow>();
    }

    /// <summary>
    /// Recomputed on every read, so it reflects the feature state at that moment rather than at
    /// construction.
    /// </summary>
    public bool CanTakeOrder => FeatureGate.Can(_features, "order_capture");

    [ObservableProperty] private int _shopId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _shopName;
    [ObservableProperty] private decimal _currentValue;
    [ObservableProperty] private decimal _lifetimeValue;
    [ObservableProperty] private int _selectedTabIndex;

    public List<string> Tabs { get; }
    public ObservableCollection<ShopOrderRow> Orders { get; }

    /// <summary>Empty-state copy that changes with the active tab.</summary>
    public string EmptyMessage =>
        SelectedTabIndex == 0
            ? "Nothing outstanding. Every order this shop placed has been delivered or cancelled."
            : "No completed orders yet.";

    /// <summary>
    /// EmptyMessage is computed from SelectedTabIndex and has no change notification of its own, so
    /// it is raised here after Orders is rebuilt.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        ApplyTab();
        OnPropertyChanged(nameof(EmptyMessage));
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // ShopId arrives through the "shopId" query parameter; while it is zero or negative no
        // request is made.
        if (ShopId <= 0) return;
        IsBusy = true;

        try
        {
            var history = await _api.GetAsync<ShopOrderHistoryDto>($"field/shops/{ShopId}/orders");
            // Returning here still runs the finally block, so the busy and refreshing flags are
            // cleared.
            if (history is null) { Message = "That shop could not be found."; return; }

            _shop = history;
            // Rows are mapped before the main-thread hop, and only the bound properties and Orders
            // are updated on the UI thread.
            _current = history.Current.Select(Map).ToList();
            _past = history.Past.Select(Map).ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                ShopName = history.ShopName;
                CurrentValue = history.CurrentValue;
                LifetimeValue = history.LifetimeValue;
                // Runs after both lists are replaced, so the visible tab shows the new data.
                ApplyTab();
                Message = null;
            });
        }
        catch (Exception ex)
        {
            Message = $"Could not load orders: {ex.Message}";
        }
        finally
        {
            // Clearing IsRefreshing here ends a pull-to-refresh on success, on a missing shop and
            // on error alike.
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private async Task OpenOrderAsync(ShopOrderRow? row)
    {
        if (row is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync(
            $"shoporderdetail?orderId={row.Id}&shopId={ShopId}");
    }

    /// <summary>
    /// Takes a fresh order off this shop, built from the profile that is already loaded.
    /// </summary>
    [RelayCommand]
    private async Task NewOrderAsync()
    {
        // Requires a completed load; a new order is built only from already loaded shop data.
        if (_shop is null || Shell.Current is null || !CanTakeOrder) return;

        IsBusy = true;
        try
        {
            Message = "Fetching the catalogue…";
            // Any failure returns before navigation, after the finally block clears IsBusy.
            await _reference.GetAsync(IReferenceData.Fresh);
            Message = null;
        }
        catch (FieldOfflineException ex)
        {
            Message = ex.Message;
            return;
        }
        catch (Exception ex)
        {
            Message = $"Could not fetch the catalogue: {ex.Message}";
            return;
        }
        finally
        {
            IsBusy = false;
        }

        // Copies the loaded shop's details into the item type that the order capture page
        // receives.
        var shop = new RouteShopItem
        {
            ShopId = _shop.ShopId,
            ShopName = _shop.ShopName,
            OwnerName = _shop.OwnerName,
            Phone = _shop.Phone,
            Category = _shop.Category,
            Address = _shop.Address,
            GstNumber = _shop.GstNumber,
            Latitude = _shop.Latitude,
            Longitude = _shop.Longitude,
            Outstanding = _shop.Outstanding,
            CreditLimit = _shop.CreditLimit,
        };

        // The shop and a RouteId of 0 go as navigation parameters rather than in the query string.
        await Shell.Current.GoToAsync("fieldorder",
            new Dictionary<string, object>
            {
                { "Shop", shop },
                { "RouteId", 0 },
            });
    }

    /// <summary>
    /// Tab index 0 selects the current orders, and any other index selects the past ones; Orders is
    /// cleared and refilled in list order.
    /// </summary>
    private void ApplyTab()
    {
        Orders.Clear();
        foreach (var row in SelectedTabIndex == 0 ? _current : _past)
            Orders.Add(row);
    }

    /// <summary>
    /// Copies each field one to one; PlacedByUserId stays null when the history gives none.
    /// </summary>
    internal static ShopOrderRow Map(ShopOrderItemDto o) => new()
    {
        Id = o.Id,
        OrderNumber = o.OrderNumber,
        BillNumber = o.BillNumber,
        Status = o.Status,
        PlacedAt = o.PlacedAt,
        DeliveryDate = o.DeliveryDate,
        PlacedByName = o.PlacedByName,
        SubTotal = o.SubTotal,
        DiscountAmount = o.DiscountAmount,
        GstAmount = o.GstAmount,
        TotalAmount = o.TotalAmount,
        ItemCount = o.ItemCount,
        Notes = o.Notes,
        PlacedByUserId = o.PlacedByUserId,
        ScheduledDate = o.ScheduledDate,
        DeliveryStatus = o.DeliveryStatus,
        DeliveryPersonName = o.DeliveryPersonName,
    };

    /// <summary>
    /// One order as the shop's order history returns it.
    /// </summary>
    public record ShopOrderItemDto(
        int Id,
        string OrderNumber,
        string? BillNumber,
        FieldOrderStatus Status,
        DateTime PlacedAt,
        DateTime? DeliveryDate,
        string PlacedByName,
        decimal SubTotal,
        decimal DiscountAmount,
        decimal GstAmount,
        decimal TotalAmount,
        int ItemCount,
        string? Notes,
        DateTime? ScheduledDate,
        DeliveryStatus? DeliveryStatus,
        string? DeliveryPersonName,
        int? PlacedByUserId = null);

    /// <summary>A shop's orders split into open and settled, plus its standing.</summary>
    public record ShopOrderHistoryDto(
        int ShopId,
        string ShopName,
        IReadOnlyList<ShopOrderItemDto> Current,
        IReadOnlyList<ShopOrderItemDto> Past,
        decimal CurrentValue,
        decimal LifetimeValue,
        string OwnerName,
        string? Phone,
        string? Category,
        string? Address,
        string? GstNumber,
        double? Latitude,
        double? Longitude,
        decimal Outstanding,
        decimal? CreditLimit);
}
