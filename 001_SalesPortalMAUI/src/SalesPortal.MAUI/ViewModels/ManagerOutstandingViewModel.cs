using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Manager/Admin "Outstanding" screen. Toggle between a per-shop credit-control list and the
/// by-route / by-groupmember chase list, both backed by the ledger outstanding endpoints. Per-shop rows can
/// open record payment or settle for that shop.
/// </summary>
public partial class ManagerOutstandingViewModel : ObservableObject
{
    private readonly IApiService _api;

    public ManagerOutstandingViewModel(IApiService api)
    {
        _api = api;
        Rows = new ObservableCollection<OutstandingRow>();
    }

    public ObservableCollection<OutstandingRow> Rows { get; }

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private bool _groupByRoute;
    [ObservableProperty] private decimal _total;
    [ObservableProperty] private string? _error;

    // Server data (not view state) -- see CustomersViewModel for why single-flight is a SemaphoreSlim, not an IsBusy early-return.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Every toggle reloads from the other endpoint. Overlapping loads wait on _gate instead of
    /// being dropped, so the load started by the last toggle finishes last.
    /// </summary>
    partial void OnGroupByRouteChanged(bool value) => _ = LoadAsync();

    [RelayCommand]
    public async Task LoadAsync()
    {
        // This wait sits outside the try, so the finally only releases the gate after it has been
        // acquired.
        await _gate.WaitAsync();
        IsBusy = true; Error = null;
        try
        {
            List<OutstandingRow> items;
            if (GroupByRoute)
            {
                // A null response counts as an empty list, so the rows are cleared rather than
                // left stale.
                var groups = await _api.GetAsync<List<GroupDto>>("field/ledger/outstanding/by-route") ?? new();
                items = groups.Select(g => new OutstandingRow
                {
                    Name = g.GroupName,
                    Detail = $"{g.ShopCount} shop(s)",
                    Outstanding = g.Outstanding,
                    Over90 = g.Ageing.Over90,
                }).ToList();
            }
            else
            {
                var shops = await _api.GetAsync<List<ShopBalanceDto>>("field/ledger/outstanding") ?? new();
                // Blank owner or phone values are skipped, giving "Owner · Phone", just one of
                // them, or an empty string.
                items = shops.Select(s => new OutstandingRow
                {
                    ShopId = s.ShopId,
                    Name = s.ShopName,
                    Detail = string.Join(" · ", new[] { s.OwnerName, s.Phone }.Where(x => !string.IsNullOrWhiteSpace(x))),
                    Outstanding = s.Outstanding,
                    CreditLimit = s.CreditLimit,
                    IsOverCreditLimit = s.IsOverCreditLimit,
                    Over90 = s.Ageing.Over90,
                }).ToList();
            }
            // Rows is bound to the UI, so it is replaced on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Rows.Clear();
                foreach (var r in items) Rows.Add(r);
                // Total of per-shop outstanding; not meaningful in per-group mode (a group can join several shops).
                Total = GroupByRoute ? 0m : Rows.Sum(r => r.Outstanding);
            });
        }
        catch (Exception ex) { Error = $"Could not load outstanding: {ex.Message}"; }
        finally { IsBusy = false; IsRefreshing = false; _gate.Release(); }
    }

    /// <summary>"Collect" on a per-shop row: open Record payment for that shop.</summary>
    [RelayCommand]
    private async Task CollectAsync(OutstandingRow row)
    {
        // A null row, or one without a positive ShopId, does nothing. Group rows never set ShopId.
        if (row?.ShopId is not > 0 || Shell.Current is null) return;
        // The name is escaped so an "&" or "?" in it cannot break the query string.
        await Shell.Current.GoToAsync($"shoppayment?shopId={row.ShopId}&shopName={Uri.EscapeDataString(row.Name)}");
    }

    /// <summary>"Settle" on a per-shop row: open the settle flow for that shop (zero its outstanding).</summary>
    [RelayCommand]
    private async Task SettleAsync(OutstandingRow row)
    {
        if (row?.ShopId is not > 0 || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"shopsettle?shopId={row.ShopId}&shopName={Uri.EscapeDataString(row.Name)}");
    }

    public record AgeingDto(decimal Current, decimal Days31To60, decimal Days61To90, decimal Over90);
    public record ShopBalanceDto(int ShopId, string ShopName, string? OwnerName, string? Phone, decimal Outstanding, decimal? CreditLimit, bool IsOverCreditLimit, DateTime? OldestUnpaidDate, AgeingDto Ageing);
    public record GroupDto(string GroupKey, string GroupName, int ShopCount, decimal Outstanding, AgeingDto Ageing);
}
