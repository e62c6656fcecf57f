/*
 * Loads return notes from the returns API, optionally filtered by status, and turns them into
 * bindable rows, each with its own line rows, for a back-office list. It can also open a return's
 * shop. Changing the selected filter starts a reload, and a one-slot semaphore makes overlapping
 * loads run one after another. Each load builds all rows first and then replaces the collection in
 * one main-thread call, which also refreshes TotalValue and the empty-list message. Failures are
 * reported through Message.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// BACK-OFFICE — Returns listed by status so the admin can review them,
/// including each one's lines.
/// </summary>
public partial class ReturnsListViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string _message;

    [ObservableProperty]
    private int _selectedFilterIndex;

    /// <summary>
    /// Each LoadAsync waits on this single slot, so a filter change during a refresh queues behind
    /// it instead of interleaving its Clear and Add calls with the running load.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _gate = new(1, 1);

    public ReturnsListViewModel(IApiService api)
    {
        _api = api;
        // The position in this list is the filter: index 0 means no filter, and any higher index
        // is sent to the API as the status number.
        StatusFilters = new List<string> { "All", "Pending", "Approved", "Rejected" };
        Returns = new ObservableCollection<ReturnRow>();
    }

    // ---- filter / observable state ----------------------------------------

    public List<string> StatusFilters { get; }

    public ObservableCollection<ReturnRow> Returns { get; }

    /// <summary>
    /// Recomputed on every read and 0 when Returns is empty; collection changes do not notify it,
    /// so LoadAsync raises its change by hand after refilling.
    /// </summary>
    public decimal TotalValue => Returns.Sum(r => r.TotalAmount);

    /// <summary>
    /// The returned task is discarded, so this relies on LoadAsync catching its own exceptions;
    /// rapid filter changes queue on the gate and run in turn.
    /// </summary>
    partial void OnSelectedFilterIndexChanged(int value) => _ = LoadAsync();

    // ---- commands / operations --------------------------------------------

    [RelayCommand]
    public async System.Threading.Tasks.Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            var url = "field/returns";
            // For example, index 2 gives "field/returns?status=2".
            if (SelectedFilterIndex > 0)
                url += $"?status={SelectedFilterIndex}";

            // A null response is treated as an empty list, so the user sees the no-match message
            // rather than an error.
            var list = await _api.GetAsync<List<ReturnNoteDto>>(url)
                       ?? new List<ReturnNoteDto>();

            // Build every ReturnRow (and its nested ReturnLineRows) before
            // the one hop back to the main thread.
            var items = list.Select(r => new ReturnRow
            {
                Id = r.Id,
                ShopId = r.ShopId,
                ShopName = r.ShopName,
                ShopPhone = r.ShopPhone,
                FieldOrderId = r.FieldOrderId,
                OrderNumber = r.OrderNumber,
                BillNumber = r.BillNumber,
                Reason = r.Reason,
                ReasonName = r.ReasonName,
                RaisedAtDelivery = r.RaisedAtDelivery,
                Status = r.Status,
                TotalAmount = r.TotalAmount,
                ReturnedAt = r.ReturnedAt,
                Notes = r.Notes,
                ApprovedByName = r.ApprovedByName,
                ApprovedAt = r.ApprovedAt,
                RejectionReason = r.RejectionReason,
                Items = r.Items.Select(i => new ReturnLineRow
                {
                    ProductName = i.ProductName,
                    Sku = i.Sku,
                    Quantity = i.Quantity,
                    UnitPrice = i.UnitPrice,
                    LineTotal = i.LineTotal,
                    IsResaleable = i.IsResaleable,
                    ReasonName = i.ReasonName
                }).ToList()
            }).ToList();

            // ObservableCollection changes reach bound views, so clearing, refilling, the total's
            // notification and the message all happen here in a single main-thread call.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Returns.Clear();
                foreach (var row in items) Returns.Add(row);
                OnPropertyChanged(nameof(TotalValue));
                Message = items.Count == 0 ? "No returns match this filter." : null;
            });
        }
        catch (Exception ex)
        {
            // Rows from the previous successful load stay in place, because Clear only runs on the
            // success path.
            Message = "Could not load returns: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
            // Released last, after both flags are cleared on success or failure, so the next
            // queued load starts with a clean busy state.
            _gate.Release();
        }
    }

    /// <summary>
    /// Navigate to the selected return's shop.
    /// </summary>
    [RelayCommand]
    private async System.Threading.Tasks.Task OpenShopAsync(ReturnRow row)
    {
        // Returns quietly when there is no row, no Shell, or a shop id of zero or less.
        if (row == null || Shell.Current == null || row.ShopId <= 0) return;
        await Shell.Current.GoToAsync($"shoporders?shopId={row.ShopId}");
    }

    // ---- DTOs matching the returns API ------------------------------------

    public record ReturnNoteDto(
        int Id,
        int ShopId,
        string ShopName,
        int? DeliveryId,
        string BillNumber,
        int? FieldOrderId,
        string OrderNumber,
        string ShopPhone,
        ReturnReason? Reason,
        ReturnStatus Status,
        decimal TotalAmount,
        DateTime ReturnedAt,
        string Notes,
        string ApprovedByName,
        DateTime? ApprovedAt,
        string RejectionReason,
        IReadOnlyList<ReturnLineDto> Items,
        string? ReasonName = null,
        bool RaisedAtDelivery = false);

    public record ReturnLineDto(
        int Id,
        int? ProductId,
        string Sku,
        string ProductName,
        decimal Quantity,
        decimal UnitPrice,
        decimal LineTotal,
        ReturnReason? Reason,
        bool IsResaleable,
        int? ReturnReasonId = null,
        string? ReasonName = null);
}
