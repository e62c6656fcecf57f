/*
 * Loads one day's collections from the API and exposes the totals, per-collector summaries and
 * receipt rows for binding. LoadAsync runs behind a one-slot semaphore, queries the endpoint with
 * the same day as both `from` and `to`, and then refills the collections and totals on the main
 * thread. Partial change hooks re-raise the formatted labels and voided-line text that derive from
 * the totals. RaiseListProperties re-raises the Has flags after the lists change. The day commands
 * shift SelectedDate and reload, and the drill-in commands navigate through Shell using the row's
 * shop id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Read-only collections ledger for one working day: the money the team took and when,
/// broken into a per-mode totals strip, per-collector summaries and the day's receipt rows.
///
/// This screen never changes a number. It reads what the day's billing recorded and shows it.
/// Voided rows stay in the list and are never added to the totals.
/// </summary>
public partial class CollectionsViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// Cleared only in LoadAsync's finally block, so a bound refresh indicator stops whenever a
    /// load ends, whether it succeeded or failed.
    /// </summary>
    [ObservableProperty]
    private bool _isRefreshing;

    /// <summary>
    /// After a load this holds null (rows found), the no-data text, the empty-day text or the error
    /// text.
    /// </summary>
    [ObservableProperty]
    private string? _message;

    /// <summary>
    /// Changing this does not reload by itself; the day commands call LoadAsync afterwards.
    /// </summary>
    [ObservableProperty]
    private DateTime _selectedDate;

    [ObservableProperty]
    private string _dayLabel;

    [ObservableProperty]
    private decimal _total;

    [ObservableProperty]
    private decimal _cashTotal;

    [ObservableProperty]
    private decimal _digitalTotal;

    [ObservableProperty]
    private int _voidedCount;

    /// <summary>
    /// A second load waits for the first instead of being skipped. Two quick next-day taps from the
    /// 10th set the date to the 11th and then the 12th. The first load has already read the 11th,
    /// and the queued one then reads the 12th, so the screen ends on the 12th.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public CollectionsViewModel(IApiService api)
    {
        _api = api;
        // Assigns the backing fields directly, so no change notifications fire during
        // construction.
        _selectedDate = Ist.Today;
        _dayLabel = string.Empty;
    }

    /// <summary>
    /// Both collections are cleared and refilled in place, never replaced, so bindings keep the
    /// same instance.
    /// </summary>
    public ObservableCollection<CollectionRow> Rows { get; } = new();
    public ObservableCollection<CollectorRow> ByCollector { get; } = new();

    /// <summary>The money received that counts — voided receipts are excluded.</summary>
    public string TotalLabel => $"₹{Total:N2}";

    public string CashLabel => $"₹{CashTotal:N2}";
    public string DigitalLabel => $"₹{DigitalTotal:N2}";

    /// <summary>
    /// Computed from Count with no automatic notification, which is why RaiseListProperties
    /// re-raises these after every refill.
    /// </summary>
    public bool HasRows => Rows.Count > 0;
    public bool HasCollectors => ByCollector.Count > 0;

    /// <summary>Copy that explains the voided rows — only shown when there are some.</summary>
    public string? VoidedLine => VoidedCount <= 0 ? null
        : VoidedCount == 1
            ? "1 reversed receipt is listed below and is not counted in the totals."
            : $"{VoidedCount} reversed receipts are listed below and are not counted in the totals.";

    public bool HasVoidedLine => VoidedLine != null;

    /// <summary>
    /// The labels are derived getters, so each total's change hook must raise the matching label.
    /// </summary>
    partial void OnTotalChanged(decimal value) => OnPropertyChanged(nameof(TotalLabel));

    partial void OnCashTotalChanged(decimal value) => OnPropertyChanged(nameof(CashLabel));

    partial void OnDigitalTotalChanged(decimal value) => OnPropertyChanged(nameof(DigitalLabel));

    /// <summary>
    /// A count of 0 gives a null line, 1 gives the singular sentence and 3 gives "3 reversed
    /// receipts…".
    /// </summary>
    partial void OnVoidedCountChanged(int value)
    {
        OnPropertyChanged(nameof(VoidedLine));
        OnPropertyChanged(nameof(HasVoidedLine));
    }

    // ── Load ───────────────────────────────────────────────────────────────────────────────────────────

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            // DayLabel and the query day are both read after the gate is acquired, so they reflect
            // the date current at that moment.
            DayLabel = SelectedDate.ToString("dddd, dd MMM yyyy");
            var day = SelectedDate.ToString("yyyy-MM-dd");
            // The same day is sent as both bounds, so the request covers exactly one day.
            var data = await _api.GetAsync<CollectionsDto>($"field/ledger/collections?from={day}&to={day}");

            // The collections and the bound properties are changed on the main thread because the
            // UI observes them.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Rows.Clear();
                ByCollector.Clear();

                // With no response, everything is zeroed so the previous day's figures do not
                // linger under the new DayLabel.
                if (data == null)
                {
                    Total = 0m;
                    CashTotal = 0m;
                    DigitalTotal = 0m;
                    VoidedCount = 0;
                    Message = "Nothing came back for that day.";
                    RaiseListProperties();
                    return;
                }

                // Source is cast to its number (Door 1, Office 2). CollectedByUserId, DeliveryId
                // and Notes are not carried into the row.
                foreach (var r in data.Rows)
                    Rows.Add(new CollectionRow
                    {
                        Id = r.Id,
                        Source = (int)r.Source,
                        CollectedAt = r.CollectedAt,
                        Mode = r.Mode,
                        Amount = r.Amount,
                        ShopId = r.ShopId,
                        ShopName = r.ShopName,
                        ShopPhone = r.ShopPhone,
                        CollectedByName = r.CollectedByName,
                        BillNumber = r.BillNumber,
                        OrderNumber = r.OrderNumber,
                        ReferenceNumber = r.ReferenceNumber,
                        InvoicedAmount = r.InvoicedAmount,
                        ShopOutstanding = r.ShopOutstanding,
                        IsVoided = r.IsVoided,
                        VoidReason = r.VoidReason,
                    });

                foreach (var c in data.ByCollector)
                    ByCollector.Add(new CollectorRow
                    {
                        UserId = c.UserId,
                        Name = c.Name,
                        Count = c.Count,
                        Total = c.Total,
                        CashTotal = c.CashTotal,
                    });

                // The three non-cash modes all read as "digital" to the team.
                Total = data.Total;
                // The totals are taken as the server sent them, not summed from Rows.
                CashTotal = data.CashTotal;
                // For example, UPI 500 + Online 200 + Cheque 300 gives a digital total of 1000.
                DigitalTotal = data.UpiTotal + data.OnlineTotal + data.ChequeTotal;
                VoidedCount = data.VoidedCount;
                // Setting null on a non-empty day clears any earlier message.
                Message = Rows.Count == 0 ? "Nothing was collected on this day." : null;
                RaiseListProperties();
            });
        }
        catch (Exception ex)
        {
            // A failure also empties the lists and zeroes the totals, so stale figures are not
            // shown beside the error.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Rows.Clear();
                ByCollector.Clear();
                Total = 0m;
                CashTotal = 0m;
                DigitalTotal = 0m;
                VoidedCount = 0;
                RaiseListProperties();
            });
            Message = "Could not load collections: " + ex.Message;
        }
        finally
        {
            // This runs on success and on failure. Releasing the gate here lets a queued load
            // proceed.
            IsBusy = false;
            IsRefreshing = false;
            _gate.Release();
        }
    }

    private void RaiseListProperties()
    {
        OnPropertyChanged(nameof(HasRows));
        OnPropertyChanged(nameof(HasCollectors));
    }

    // ── Day navigation ──────────────────────────────────────────────────────────────

    [RelayCommand]
    private async Task PreviousDayAsync()
    {
        // The date moves before the load, so LoadAsync fetches the new day.
        SelectedDate = SelectedDate.AddDays(-1);
        await LoadAsync();
    }

    [RelayCommand]
    private async Task NextDayAsync()
    {
        SelectedDate = SelectedDate.AddDays(1);
        await LoadAsync();
    }

    // ── Drill-in ──────────────────────────────────────────────────────────────────────────────────

    [RelayCommand]
    private async Task SettleAsync(CollectionRow? row)
    {
        // `is not > 0` returns when ShopId is null or not positive, or when there is no Shell to
        // navigate with.
        if (row?.ShopId is not > 0 || Shell.Current == null) return;
        // The shop name is escaped, so spaces or an ampersand in it cannot break the query string.
        await Shell.Current.GoToAsync(
            $"shopsettle?shopId={row.ShopId}&shopName={Uri.EscapeDataString(row.ShopName ?? string.Empty)}");
    }

    [RelayCommand]
    private async Task ViewShopAsync(CollectionRow? row)
    {
        if (row?.ShopId is not > 0 || Shell.Current == null) return;
        await Shell.Current.GoToAsync($"shoporders?shopId={row.ShopId}");
    }

    // ── Wire shapes ───────────────────────────────────────────────────────────────────────────────
    //
    // Mirrors the backend read model.

    private record CollectionsDto(
        DateTime From,
        DateTime To,
        IReadOnlyList<CollectionRowDto> Rows,
        decimal Total,
        decimal CashTotal,
        decimal UpiTotal,
        decimal OnlineTotal,
        decimal ChequeTotal,
        IReadOnlyList<CollectorTotalDto> ByCollector,
        int VoidedCount);

    /// <summary>
    /// The wire shape for one receipt. Voided rows arrive with IsVoided set and stay in the list.
    /// </summary>
    private record CollectionRowDto(
        int Id,
        CollectionSourceDto Source,
        DateTime CollectedAt,
        PaymentMode Mode,
        decimal Amount,
        int? ShopId,
        string? ShopName,
        string? ShopPhone,
        int? CollectedByUserId,
        string? CollectedByName,
        int? DeliveryId,
        string? BillNumber,
        string? OrderNumber,
        string? ReferenceNumber,
        string? Notes,
        decimal? InvoicedAmount,
        decimal ShopOutstanding,
        bool IsVoided,
        string? VoidReason);

    /// <summary>
    /// The per-collector figures, copied into CollectorRow unchanged.
    /// </summary>
    private record CollectorTotalDto(
        int? UserId,
        string? Name,
        int Count,
        decimal Total,
        decimal CashTotal);

    /// <summary>
    /// The numeric values matter because LoadAsync passes them on as plain ints.
    /// </summary>
    private enum CollectionSourceDto
    {
        Door = 1,
        Office = 2,
    }
}
