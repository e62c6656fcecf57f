using SalesPortal.MAUI.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Add or edit one return reason.
///
/// Its own screen rather than a pop-up, so Name and Position get the full width.
/// Reasons are never deleted: an old return still has the reason attached to it.
/// Switching it off is the way out.
/// </summary>
[QueryProperty(nameof(ReasonId), "reasonId")]
public partial class AdminReturnReasonEditViewModel : ObservableObject
{
    private readonly IApiService _api;

    /// <summary>0 means a new reason.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    [NotifyPropertyChangedFor(nameof(IsEditing))]
    private int _reasonId;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;

    [ObservableProperty] private string _name = "";
    [ObservableProperty] private bool _isResaleableByDefault;
    [ObservableProperty] private bool _isActive = true;

    /// <summary>Blank for a new reason (it goes on the end of the list); a number to
    /// reorder an existing one.</summary>
    [ObservableProperty] private string? _sortOrderText;

    public AdminReturnReasonEditViewModel(IApiService api)
    {
        _api = api;
    }

    public string Title => ReasonId > 0 ? "Edit reason" : "New reason";
    public bool IsEditing => ReasonId > 0;

    [RelayCommand]
    public async Task LoadAsync()
    {
        if (ReasonId <= 0) return;

        IsBusy = true;
        try
        {
            // The same list Admin saw, so switched-off reasons can be reopened and
            // switched back on.
            var all = await _api.GetAsync<List<AdminReturnReasonsViewModel.ReasonDto>>(
                          "field/return-reasons?includeInactive=true") ?? new();
            var r = all.FirstOrDefault(x => x.Id == ReasonId);
            if (r is null) { Message = "That reason could not be loaded."; return; }

            Name                  = r.Name;
            IsResaleableByDefault = r.IsResaleableByDefault;
            IsActive              = r.IsActive;
            SortOrderText         = r.SortOrder.ToString();
        }
        catch (Exception ex)
        {
            Message = "Could not open the reason: " + ex.Message;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            Message = "A reason needs a name — it is what the delivery person picks from.";
            return;
        }

        int? sortOrder = null;
        if (IsEditing && !string.IsNullOrWhiteSpace(SortOrderText))
        {
            if (!int.TryParse(SortOrderText, out var parsed))
            {
                Message = "Position must be a whole number, or left blank.";
                return;
            }
            sortOrder = parsed;
        }

        IsBusy = true;
        try
        {
            await _api.PostAsync<object?>("field/return-reasons", new
            {
                Id                    = ReasonId > 0 ? (int?)ReasonId : null,
                Name                  = Name.Trim(),
                IsResaleableByDefault = IsResaleableByDefault,
                SortOrder             = sortOrder,
                IsActive              = IsActive
            });

            if (Shell.Current is not null)
                await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("..");
    }
}
