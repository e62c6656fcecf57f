using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Shared wording and quantity formatting for the stock screens.</summary>
public static class StockKinds
{
    /// <summary>What each kind of movement means, in plain English.</summary>
    public static string LabelFor(StockMovementKind kind) => kind switch
    {
        StockMovementKind.Opening => "Stock count",
        StockMovementKind.StockIn => "Purchase",
        StockMovementKind.Production => "Production",
        StockMovementKind.Damage => "Damage",
        StockMovementKind.Delivered => "Delivered",
        StockMovementKind.Returned => "Returned",
        _ => kind.ToString()
    };

    /// <summary>A quantity with up to three decimals and no trailing zeros.</summary>
    public static string Qty(decimal q) => q.ToString("0.###");

    /// <summary>How the entry screen names each movement when the person needs to pick which it is.</summary>
    public static readonly IReadOnlyList<(StockMovementKind Kind, string Label)> Typed =
    [
        (StockMovementKind.StockIn, "Purchase (stock in)"),
        (StockMovementKind.Production, "Production (stock in)"),
        (StockMovementKind.Damage, "Damage (stock out)"),
        (StockMovementKind.Opening, "Stock count (set to)"),
    ];
}

/// <summary>One row of the stock list.</summary>
public class StockRow
{
    public required StockBalanceDto Balance { get; init; }

    public string Title => Balance.ProductName;

    /// <summary>Size/colour when there is one, then the code, so two products that look alike don't.</summary>
    public string Subtitle => string.Join(" · ", new[] { Balance.VariantLabel, Balance.Sku }
        .Where(s => !string.IsNullOrWhiteSpace(s)));

    public bool HasSubtitle => Subtitle.Length > 0;

    /// <summary>
    /// Trim drops the trailing space when there is no unit, e.g. 2.5 with an empty unit shows
    /// "2.5".
    /// </summary>
    public string QuantityLabel => $"{StockKinds.Qty(Balance.Quantity)} {Balance.Unit}".Trim();

    /// <summary>Goes red below zero so a negative balance is spotted.</summary>
    public Microsoft.Maui.Graphics.Color QuantityColor =>
        ThemeColors.Get(Balance.Quantity < 0 ? "Danger"
            : Balance.Quantity == 0 ? "Warning"
            : "TextPrimary", fallback: "#0F172A");

    /// <summary>
    /// No date means nothing has been recorded for this item yet.
    /// </summary>
    public string LastLabel => Balance.LastMovementDate is { } d
        ? $"Last moved {d:d MMM yyyy}" : "Not counted yet";

    /// <summary>What the product/size pickers show.</summary>
    public string PickerLabel => string.IsNullOrWhiteSpace(Balance.VariantLabel)
        ? Balance.ProductName : $"{Balance.ProductName} — {Balance.VariantLabel}";

    /// <summary>A route for one product, optionally pre-filled to a kind of movement.</summary>
    public string Route(string page, StockMovementKind? kind = null) =>
        $"{page}?productId={Balance.ProductId}&variantId={Balance.ProductVariantId ?? 0}"
        + (kind is { } k ? $"&kind={(int)k}" : "");
}

/// <summary>Depot stock for the admin: what is on hand, and the entry that changes it.</summary>
public partial class AdminStockViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _summary = "";
    [ObservableProperty] private string? _search;

    private List<StockRow> _all = [];
    private readonly SemaphoreSlim _gate = new(1, 1);

    public AdminStockViewModel(IApiService api)
    {
        _api = api;
        Rows = new ObservableCollection<StockRow>();
    }

    public ObservableCollection<StockRow> Rows { get; }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Only one load runs at a time, so a refresh started while another is in flight waits
        // instead of racing it to overwrite _all and Rows.
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            var balances = await _api.GetAsync<List<StockBalanceDto>>("stock") ?? [];
            // _all is swapped for a new list rather than changed in place, so a filter never sees
            // a half-built list.
            _all = balances.Select(b => new StockRow { Balance = b }).ToList();

            // Zero counts as out of stock as well as a negative balance.
            var outOfStock = balances.Count(r => r.Quantity <= 0);
            Summary = balances.Count == 0 ? "No products yet"
                : outOfStock == 0 ? $"{balances.Count} items in stock"
                : $"{balances.Count} items · {outOfStock} out of stock";

            // A successful load clears any earlier error so it doesn't stay on screen.
            Message = balances.Count == 0
                ? "Add products under Depot setup → Products first." : null;

            // Rows is bound to the list on screen, so it is changed on the main thread even when
            // the load resumes elsewhere.
            await MainThread.InvokeOnMainThreadAsync(ApplyFilter);
        }
        catch (Exception ex)
        {
            // On failure _all and Rows keep whatever the last good load left.
            Message = "Could not load stock: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Always reset, so the pull-to-refresh spinner stops even after a failure.
            IsRefreshing = false;
            // Released in finally so a failed load can't leave later loads waiting forever.
            _gate.Release();
        }
    }

    private void ApplyFilter()
    {
        var q = Search?.Trim();
        // A blank or all-space search shows everything. Otherwise it matches the product name, the
        // size/colour or the code, ignoring case.
        var shown = string.IsNullOrEmpty(q) ? _all
            : _all.Where(r => r.PickerLabel.Contains(q, StringComparison.OrdinalIgnoreCase)
                              || (r.Balance.Sku?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)).ToList();

        Rows.Clear();
        foreach (var r in shown) Rows.Add(r);
    }

    partial void OnSearchChanged(string? value) => ApplyFilter();

    [RelayCommand]
    private async Task OpenAsync(StockRow? row)
    {
        // Nothing to navigate with when there is no row or Shell yet.
        if (row == null || Shell.Current == null) return;
        await Shell.Current.GoToAsync(row.Route("adminstockitem"));
    }

    [RelayCommand]
    private async Task AddEntryAsync()
    {
        if (Shell.Current != null) await Shell.Current.GoToAsync("adminstockentry");
    }
}

/// <summary>One movement in a product's history.</summary>
public class StockMovementRow
{
    public required StockMovementDto Movement { get; init; }
    public required string Unit { get; init; }

    public string KindLabel => StockKinds.LabelFor(Movement.Kind);

    /// <summary>Signed, so a glance tells how it affected the stock.</summary>
    public string QuantityLabel =>
        $"{(Movement.Quantity > 0 ? "+" : "")}{StockKinds.Qty(Movement.Quantity)} {Unit}".Trim();

    /// <summary>
    /// Only a negative movement goes red; zero and above show as success.
    /// </summary>
    public Microsoft.Maui.Graphics.Color QuantityColor =>
        ThemeColors.Get(Movement.Quantity < 0 ? "Danger"
            : "Success", fallback: "#0F172A");

    public string DateLabel => Movement.MovementDate.ToString("d MMM yyyy");

    /// <summary>The rest of the line: who it came from, or which order and customer it went to, or the note.</summary>
    public string Detail => string.Join(" · ", new[]
    {
        Movement.Supplier,
        string.IsNullOrWhiteSpace(Movement.BillNumber) ? null : "Bill " + Movement.BillNumber,
        Movement.Rate is { } r ? $"₹{r:0.##} each" : null,
        Movement.Kind == StockMovementKind.Delivered
            ? $"Order {Movement.OrderNumber ?? Movement.FieldOrderId?.ToString()}" : null,
        Movement.Kind == StockMovementKind.Returned ? $"Return #{Movement.ReturnNoteId}" : null,
        Movement.Kind == StockMovementKind.Delivered || Movement.Kind == StockMovementKind.Returned
            ? null
            : Movement.Note,
        Movement.RecordedByName is { } by ? "by " + by : null,
    }.Where(s => !string.IsNullOrWhiteSpace(s)));

    public bool HasDetail => Detail.Length > 0;

    public bool CanDelete => Movement.CanDelete;
}
