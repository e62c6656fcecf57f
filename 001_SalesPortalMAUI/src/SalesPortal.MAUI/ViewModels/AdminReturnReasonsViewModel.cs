using System.Collections.ObjectModel;
using SalesPortal.MAUI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>One reason in the list — everything a Collection row needs,
/// pre-worded so the XAML stays a dumb layout.</summary>
public class ReturnReasonRow
{
    public int Id { get; init; }
    public string Name { get; init; } = "";

    /// <summary>Whether a returned unit of this reason goes back into the depot's
    /// saleable stock by default (the tech can still override it per item).</summary>
    public bool IsResaleableByDefault { get; init; }

    public int SortOrder { get; init; }
    public bool IsActive { get; init; }

    /// <summary>"Goes back into stock" / "Written off" — what happens when an item
    /// comes back for this reason.</summary>
    public string Subtitle => IsResaleableByDefault ? "Usually goes back into stock" : "Usually written off";

    public string StatusLabel => IsActive ? "In use" : "Switched off";
    public Color StatusColor => IsActive ? ThemeColors.Get("Success", "#0F172A") : ThemeColors.Get("Warning", "#0F172A");
}

/// <summary>
/// Admin → Settings → the list of return reasons a delivery person picks from when
/// an item comes back. Same master-data shape as service outcomes: switch a reason
/// off rather than deleting it, set whether it returns to stock, and say which
/// order it appears in.
/// </summary>
public partial class AdminReturnReasonsViewModel : ObservableObject
{
    private readonly IApiService _api;

    public ObservableCollection<ReturnReasonRow> Reasons { get; } = new();

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;

    private readonly SemaphoreSlim _gate = new(1, 1);

    public AdminReturnReasonsViewModel(IApiService api)
    {
        _api = api;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Pull-to-refresh can re-enter this; each pass waits its turn so two
        // loads never fill the list at the same time.
        await _gate.WaitAsync();

        IsBusy = true;
        try
        {
            // Everything, not just the ones in use - switching a reason off is
            // how Admin takes it off the delivery screen without making that
            // delivery impossible to complete.
            var rows = await _api.GetAsync<List<ReasonDto>>("field/return-reasons?includeInactive=true") ?? new();
            var items = rows
                .OrderByDescending(r => r.IsActive)
                .ThenBy(r => r.SortOrder)
                .ThenBy(r => r.Name)
                .Select(r => new ReturnReasonRow
                {
                    Id                    = r.Id,
                    Name                  = r.Name,
                    IsResaleableByDefault = r.IsResaleableByDefault,
                    SortOrder             = r.SortOrder,
                    IsActive              = r.IsActive
                })
                .ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Reasons.Clear();
                foreach (var i in items) Reasons.Add(i);
                // An empty list would leave a delivery with nothing to pick — say
                // so rather than showing a blank page.
                Message = items.Count(r => r.IsActive) == 0
                    ? "No reason is switched on, so nobody can record an item coming back. Switch one on or add one."
                    : null;
            });
        }
        catch (Exception ex)
        {
            Message = "Could not load return reasons: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
            _gate.Release();
        }
    }

    [RelayCommand]
    private async Task AddReasonAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("adminreturnreasonedit");
    }

    [RelayCommand]
    private async Task EditReasonAsync(ReturnReasonRow row)
    {
        if (row is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminreturnreasonedit?reasonId={row.Id}");
    }

    // Shared row shape for the list and anything else that reads it.
    public record ReasonDto(int Id, string Name, bool IsResaleableByDefault, int SortOrder, bool IsActive);
}
