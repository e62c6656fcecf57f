/*
 * Fetches the offer list from the server, sorts it and copies each item into an OfferRow that the
 * page binds to. Add and edit only navigate to the edit page, and edit passes the offer's Id.
 * Delete asks for confirmation, calls the API and then reuses LoadAsync to refresh. LoadAsync
 * holds a semaphore so that overlapping loads, such as pull-to-refresh and the reload after a
 * delete, run one at a time. Offers, IsBusy and Message are shared by all the commands.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Customer-facing offers that salesmen are shown when they ask. This screen is
/// the manager's library of them: list, add, edit and remove. They live on the
/// server, so every manager's list is the same list.
/// </summary>
public partial class AdminOffersViewModel : ObservableObject
{
    private readonly IApiService api;

    public AdminOffersViewModel(IApiService api)
    {
        this.api = api;
        Offers = new ObservableCollection<OfferRow>();
    }

    public ObservableCollection<OfferRow> Offers { get; }
    public string CountLabel => Offers.Count == 1 ? "1 offer" : $"{Offers.Count} offers";

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isRefreshing;
    [ObservableProperty] private string? message;

    /// <summary>
    /// Lets only one LoadAsync run at a time, so two loads never interleave their Clear and Add
    /// calls on Offers. It is released in the finally block, because a skipped release would make
    /// every later load wait forever.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            // A null response counts as an empty list, so the user sees the empty-state message
            // instead of an error.
            var offers = await api.GetAsync<List<OfferDto>>("fieldsales/offers") ?? new();
            // OrderByDescending on a bool puts active offers before inactive ones. Within each
            // group a lower SortOrder comes first and ties sort by Title, so an inactive offer
            // with SortOrder 0 still follows an active one with SortOrder 5.
            var items = offers
                .OrderByDescending(o => o.IsActive)
                .ThenBy(o => o.SortOrder)
                .ThenBy(o => o.Title)
                .Select(o => new OfferRow
                {
                    Id = o.Id,
                    Title = o.Title,
                    Description = o.Description,
                    Price = o.Price,
                    Currency = o.Currency,
                    ImageUrl = o.ImageUrl,
                    ValidUntil = o.ValidUntil,
                    IsActive = o.IsActive,
                    SortOrder = o.SortOrder,
                }).ToList();

            // Offers is bound to the UI, so it is changed on the main thread. CountLabel is
            // computed, so its change has to be raised by hand after the items are replaced.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Offers.Clear();
                foreach (var o in items) Offers.Add(o);
                OnPropertyChanged(nameof(CountLabel));
                Message = items.Count == 0
                    ? "No offers yet. What you add here is what salesmen are shown when they ask."
                    : null;
            });
        }
        catch (Exception ex)
        {
            // If the fetch fails, the list shown before stays as it was and only the message
            // changes.
            Message = "Could not load offers: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Clearing this in finally stops the refresh indicator even when the load fails.
            IsRefreshing = false;
            _gate.Release();
        }
    }

    [RelayCommand]
    private async Task AddOfferAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("adminofferedit");
    }

    [RelayCommand]
    private async Task EditOfferAsync(OfferRow? row)
    {
        if (row is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminofferedit?offerId={row.Id}");
    }

    [RelayCommand]
    private async Task DeleteOfferAsync(OfferRow? row)
    {
        if (row is null || Shell.Current is null) return;
        var ok = await Shell.Current.DisplayAlert(
            $"Remove “{row.Title}”?",
            "Salesmen stop being shown it. To take it down temporarily instead, edit it and turn it off — that keeps the wording and the picture.",
            "Remove", "Cancel");
        // Choosing Cancel leaves the list and the server unchanged.
        if (!ok) return;

        IsBusy = true;
        try
        {
            if (await api.DeleteAsync($"fieldsales/offers/{row.Id}"))
            {
                // The confirmation is set after LoadAsync because LoadAsync itself sets Message,
                // to null or to the empty-state text, and would overwrite it.
                await LoadAsync();
                Message = $"“{row.Title}” removed.";
            }
            else
            {
                Message = $"“{row.Title}” could not be removed.";
            }
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Shape of one item returned by the offers endpoint. LoadAsync copies every field into an
    /// OfferRow.
    /// </summary>
    public record OfferDto(
        int Id,
        string Title,
        string Description,
        decimal? Price,
        string Currency,
        string? ImageUrl,
        DateTime? ValidUntil,
        bool IsActive,
        int SortOrder);
}
