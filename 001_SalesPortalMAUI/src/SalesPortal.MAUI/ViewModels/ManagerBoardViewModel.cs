/*
 * Runs a manager's day board of deliveries. LoadAsync fetches the board for SelectedDate, turns
 * each record into a BoardRow and, on the main thread, replaces Rows and recomputes the totals.
 * The previous-day and next-day commands shift the date by one day and reload. Every load ends by
 * reloading the embedded live map. Row taps and the map button move through Shell routes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class ManagerBoardViewModel : ObservableObject
{
    private readonly IApiService _api;

    public ManagerBoardViewModel(IApiService api, LiveStaffMapViewModel live)
    { _api = api; Live = live; _selectedDate = Ist.Today; _dayLabel = ""; }

    /// <summary>Embedded live-staff map, refreshed with each board load.</summary>
    public LiveStaffMapViewModel Live { get; }

    public ObservableCollection<BoardRow> Rows { get; } = new();

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private DateTime _selectedDate;
    [ObservableProperty] private string _dayLabel;
    [ObservableProperty] private int _openCount;
    [ObservableProperty] private decimal _totalDue;
    [ObservableProperty] private decimal _totalCollected;
    [ObservableProperty] private decimal _totalReturned;
    [ObservableProperty] private string? _error;

    /// <summary>
    /// Lets only one load run at a time, so day changes made during a load wait here and then load
    /// the newer date.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    [RelayCommand]
    public async Task LoadAsync()
    {
        // The gate covers only the board fetch. It is released in finally, so Live.LoadAsync then
        // runs outside the gate, even after a failed board load.
        await _gate.WaitAsync();
        IsBusy = true;
        Error = null;
        try
        {
            DayLabel = SelectedDate.ToString("dddd, dd MMM");
            var d = $"{SelectedDate:yyyy-MM-dd}";
            // A null response counts as an empty board, not as an error.
            var data = await _api.GetAsync<List<BoardDto>>($"field/deliveries/board?date={d}") ?? new();
            var items = data.Select(r => new BoardRow
            {
                DeliveryId = r.DeliveryId, FieldOrderId = r.FieldOrderId, ShopId = r.ShopId,
                ScheduledDate = r.ScheduledDate, Status = r.Status,
                ShopName = r.ShopName, ShopPhone = r.ShopPhone, BillNumber = r.BillNumber,
                DeliveryPersonName = r.DeliveryPersonName, VehicleRegistration = r.VehicleRegistration,
                AmountDue = r.AmountDue, AmountCollected = r.AmountCollected, OfficeCollected = r.OfficeCollected,
                ReturnedAmount = r.ReturnedAmount, PendingReturnCount = r.PendingReturnCount, FailureReason = r.FailureReason
            }).ToList();

            // Rows is bound to the UI, so clearing it, refilling it and computing the totals from
            // it all run together on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Rows.Clear();
                foreach (var row in items) Rows.Add(row);
                // Only Pending and InTransit deliveries count as open.
                OpenCount = Rows.Count(r => r.Status is DeliveryStatus.Pending or DeliveryStatus.InTransit);
                TotalDue = Rows.Sum(r => r.Outstanding);
                TotalCollected = Rows.Sum(r => r.TotalCollected);
                TotalReturned = Rows.Sum(r => r.ReturnedAmount);
            });
        }
        catch (Exception ex)
        {
            // On failure the board is emptied and the totals are zeroed, so the earlier date's
            // figures don't stay beside the error.
            await MainThread.InvokeOnMainThreadAsync(() => { Rows.Clear(); OpenCount = 0; TotalDue = TotalCollected = TotalReturned = 0m; });
            Error = "Could not load the board: " + ex.Message;
        }
        finally { IsBusy = false; IsRefreshing = false; _gate.Release(); }

        // Refresh the embedded live map alongside the deliveries.
        await Live.LoadAsync();
    }

    [RelayCommand]
    private async Task OpenRowAsync(BoardRow row)
    {
        if (row == null || Shell.Current == null) return;
        // A delivery with no shop passes shopId=0.
        await Shell.Current.GoToAsync($"shoporderdetail?orderId={row.FieldOrderId}&shopId={row.ShopId ?? 0}");
    }

    [RelayCommand]
    private static async Task OpenLiveMapAsync()
    {
        if (Shell.Current == null) return;
        await Shell.Current.GoToAsync("livestaffmap");
    }

    /// <summary>
    /// Two quick taps on next move two days ahead, and each tap queues its own load.
    /// </summary>
    [RelayCommand] private async Task PreviousDayAsync() { SelectedDate = SelectedDate.AddDays(-1); await LoadAsync(); }
    [RelayCommand] private async Task NextDayAsync() { SelectedDate = SelectedDate.AddDays(1); await LoadAsync(); }

    /// <summary>
    /// The API shape of one board record; LoadAsync copies each field into a BoardRow.
    /// </summary>
    public record BoardDto(
        int DeliveryId, int FieldOrderId, int? ShopId, DateTime ScheduledDate, DeliveryStatus Status,
        string? ShopName, string? ShopPhone, string? BillNumber, string? DeliveryPersonName, string? VehicleRegistration,
        decimal AmountDue, decimal AmountCollected, decimal OfficeCollected,
        decimal ReturnedAmount, int PendingReturnCount, string? FailureReason);
}
