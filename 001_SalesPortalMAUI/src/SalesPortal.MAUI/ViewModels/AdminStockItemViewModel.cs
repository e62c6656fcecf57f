/*
 * Shows the running stock of one product or variant, picked by the navigation query values, with
 * its recent movements, and lets the user start new entries or remove old ones. LoadAsync fetches
 * every balance, picks the matching one, fills the header properties, then fetches up to 200
 * movements and rebuilds Movements on the main thread. The matched balance is kept in a field, and
 * the entry commands use it to build their route. Removing a movement reloads everything, so the
 * balance and history agree again.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.Services;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>The running stock of one item, with its movement history and entry actions.</summary>
[QueryProperty(nameof(ProductId), "productId")]
[QueryProperty(nameof(VariantId), "variantId")]
public partial class AdminStockItemViewModel : ObservableObject
{
    private readonly IApiService api;

    public AdminStockItemViewModel(IApiService api)
    {
        this.api = api;
        title = "Stock";
        balanceLabel = "";
        balanceColor = ThemeColors.Get("OnDarkTitle", "#0F172A");
    }

    /// <summary>One row per movement of the item.</summary>
    public ObservableCollection<StockMovementRow> Movements { get; } = new();

    [ObservableProperty] private int productId;
    /// <summary>
    /// Zero means no variant: the lookup compares it with a null variant id read as zero, and the
    /// movement query then leaves out the variant filter.
    /// </summary>
    [ObservableProperty] private int variantId;

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isRefreshing;
    [ObservableProperty] private string? message;
    [ObservableProperty] private string title;
    [ObservableProperty] private string? subtitle;
    [ObservableProperty] private string balanceLabel;
    [ObservableProperty] private Color balanceColor;

    private StockRow? row;

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // The full balance list is fetched and filtered here; a null response counts as empty
            // and ends in the not-found message.
            var stock = await api.GetAsync<List<StockBalanceDto>>("stock") ?? new();
            var balance = stock.FirstOrDefault(b => b.ProductId == ProductId
                                                    && b.ProductVariantId.GetValueOrDefault() == VariantId);
            // When nothing matches, the kept row, header and Movements keep whatever an earlier
            // load put there.
            if (balance is null)
            {
                Message = "That item could not be found.";
                return;
            }

            row = new StockRow { Balance = balance };
            Title = balance.ProductName;
            Subtitle = row.HasSubtitle ? row.Subtitle : null;
            BalanceLabel = "In stock: " + row.QuantityLabel;
            // A negative quantity turns the balance text to the Danger colour.
            BalanceColor = ThemeColors.Get(balance.Quantity < 0 ? "Danger" : "OnDarkTitle", "#0F172A");

            // For example, ProductId 5 with VariantId 0 gives
            // "stock/movements?productId=5&take=200", while VariantId 3 adds "&variantId=3" before
            // "&take".
            var variant = VariantId > 0 ? $"&variantId={VariantId}" : "";
            var moves = await api.GetAsync<List<StockMovementDto>>(
                $"stock/movements?productId={ProductId}{variant}&take=200") ?? new();

            var unit = balance.Unit ?? "";
            // Movements is rebuilt on the main thread after the awaits above.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Movements.Clear();
                foreach (var movement in moves)
                {
                    Movements.Add(new StockMovementRow { Movement = movement, Unit = unit });
                }
            });

            // The message is cleared when movements exist, which also clears an error left by an
            // earlier load.
            Message = moves.Count == 0
                ? "Nothing recorded yet. Start with a stock count of what is on the shelf."
                : null;
        }
        catch (Exception ex)
        {
            Message = "Could not load: " + ex.Message;
        }
        finally
        {
            // Both flags are reset on every exit, including the not-found return and failures, so
            // the refresh indicator always stops.
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    /// <summary>Opens the entry form for a purchase.</summary>
    [RelayCommand]
    private Task PurchaseAsync() => EntryAsync(StockMovementKind.Purchase);

    /// <summary>Opens the entry form for production.</summary>
    [RelayCommand]
    private Task ProductionAsync() => EntryAsync(StockMovementKind.Production);

    /// <summary>Opens the entry form for damage.</summary>
    [RelayCommand]
    private Task DamageAsync() => EntryAsync(StockMovementKind.Damage);

    /// <summary>Opens the entry form for a stock count.</summary>
    [RelayCommand]
    private Task CountAsync() => EntryAsync(StockMovementKind.Count);

    private async Task EntryAsync(StockMovementKind kind)
    {
        // Until a load has found the item, row is null and the entry buttons do nothing.
        if (row is null || Shell.Current is null)
        {
            return;
        }

        await Shell.Current.GoToAsync(row.Route("adminstockentry", kind));
    }

    /// <summary>Removes one entry after confirmation and reloads the stock.</summary>
    [RelayCommand]
    private async Task DeleteAsync(StockMovementRow row)
    {
        // The parameter row is the tapped movement and hides the field of the same name; rows that
        // cannot be deleted are ignored.
        if (row is null || !row.CanDelete || Shell.Current is null)
        {
            return;
        }

        var confirmed = await Shell.Current.DisplayAlert(
            "Remove this entry?",
            $"{row.KindLabel} of {row.QuantityLabel} on {row.DateLabel}. The stock goes back to what it was without it.",
            "Remove",
            "Keep");
        if (!confirmed)
        {
            return;
        }

        try
        {
            var deleted = await api.DeleteAsync($"stock/{row.Movement.Id}");
            // A false result shows a message and skips the reload, so the list stays as it was.
            if (!deleted)
            {
                Message = "That entry could not be removed.";
                return;
            }

            // LoadAsync catches its own errors, so this catch handles failures of the delete call.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
    }
}
