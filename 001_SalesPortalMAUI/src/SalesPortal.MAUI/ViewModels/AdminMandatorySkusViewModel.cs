/*
 * Loads the push-list rules from the admin API into a bindable collection, sorted with active
 * rules first and then by product name. Admins can open the edit page to add or change a rule, or
 * delete a rule after confirming. Loads pass through a one-slot semaphore, so overlapping loads
 * run one at a time. A successful delete reloads the list and then sets its own status message.
 * The DTO record mirrors the API payload and is copied field by field into display rows.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Admin: the push list of products that salespeople are reminded to raise.
/// </summary>
public partial class AdminMandatorySkusViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminMandatorySkusViewModel(IApiService api)
    {
        _api = api;
        Rules = new ObservableCollection<MandatorySkuRow>();
    }

    public ObservableCollection<MandatorySkuRow> Rules { get; }

    /// <summary>Footer count under the list.</summary>
    public string CountLabel => Rules.Count == 1 ? "1 rule" : $"{Rules.Count} rules";

    /// <summary>Serializes reloads; always released so the next reload can run.</summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    [ObservableProperty] private bool _isBusy;

    [ObservableProperty] private bool _isRefreshing;

    /// <summary>Result of the last load or delete, shown to the admin.</summary>
    [ObservableProperty]
    private string? _message;

    [RelayCommand]
    public async Task LoadAsync()
    {
        // The wait comes before any state change, so a second refresh queues behind the first
        // rather than interleaving Clear and Add on Rules; the finally releases the slot even when
        // the call throws.
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            // A null response becomes an empty list, so it ends in the empty-list message rather
            // than an exception.
            var data = await _api.GetAsync<List<MandatorySkuDto>>("field/admin/mandatory-skus") ?? new();

            // Descending on a bool puts true before false, so an active rule for "Zinc" lists
            // above an inactive one for "Apples"; names order rules within each group.
            var items = data.OrderByDescending(r => r.IsActive).ThenBy(r => r.ProductName).Select(r => new MandatorySkuRow
            {
                Id = r.Id, ProductId = r.ProductId, ProductName = r.ProductName,
                MinQuantity = r.MinQuantity, Message = r.Message,
                AppliesTo = r.AppliesTo, AppliesToValue = r.AppliesToValue,
                Mode = r.Mode, ValidFrom = r.ValidFrom, ValidTo = r.ValidTo, IsActive = r.IsActive
            }).ToList();

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Rules.Clear();
                    foreach (var row in items) Rules.Add(row);
                    // CountLabel is computed from Rules, so it must be raised by hand after the
                    // collection changes.
                    OnPropertyChanged(nameof(CountLabel));
                    // An empty list is stated rather than left blank.
                    Message = items.Count == 0
                        ? "No push list yet. Add a rule and salespeople will be reminded to raise that product."
                        : null;
                });
        }
        catch (Exception ex) { Message = "Could not load the push list: " + ex.Message; }
        finally { IsBusy = false; IsRefreshing = false; _gate.Release(); }
    }

    [RelayCommand]
    private async Task AddRuleAsync()
    {
        if (Shell.Current != null)
            await Shell.Current.GoToAsync("adminmandatoryskuedit");
    }

    [RelayCommand]
    private async Task EditRuleAsync(MandatorySkuRow? row)
    {
        if (row == null || Shell.Current == null) return;
        // The ruleId query value tells the edit page which rule to open; adding navigates without
        // it.
        await Shell.Current.GoToAsync($"adminmandatoryskuedit?ruleId={row.Id}");
    }

    /// <summary>
    /// Remove a rule outright after confirmation. To stop one temporarily,
    /// edit it and turn it off instead.
    /// </summary>
    [RelayCommand]
    private async Task DeleteRuleAsync(MandatorySkuRow? row)
    {
        if (row == null || Shell.Current == null) return;
        var confirm = await Shell.Current.DisplayAlert(
            $"Remove {row.ProductName} from the push list?",
            "Salespeople stop being reminded to raise it. Orders already taken are unaffected. To pause it instead, edit the rule and turn it off.",
            "Remove", "Cancel");
        if (!confirm) return;

        IsBusy = true;
        try
        {
            var ok = await _api.DeleteAsync($"field/admin/mandatory-skus/{row.Id}");
            if (ok)
            {
                await LoadAsync();
                // This must follow LoadAsync, which resets Message to null or the empty-list text
                // and would otherwise overwrite this result.
                Message = $"{row.ProductName} removed from the push list.";
            }
            else Message = $"{row.ProductName} could not be removed.";
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// ProductSku is optional with a null default and is not copied into rows.
    /// </summary>
    public record MandatorySkuDto(int Id, int ProductId, string ProductName, decimal MinQuantity,
        string? Message, RuleAppliesTo AppliesTo, string? AppliesToValue, MandatorySkuMode Mode,
        DateTime? ValidFrom, DateTime? ValidTo, bool IsActive, string? ProductSku = null);
}
