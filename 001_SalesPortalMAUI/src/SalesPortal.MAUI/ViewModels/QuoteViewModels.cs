/*
 * View models for the quote screens, each fetching through IApiService and showing failures as
 * Shell alerts instead of throwing. Every LoadAsync sets IsBusy before its request and clears it
 * in finally. QuotesViewModel keeps the full fetched list and re-derives the visible Quotes
 * locally whenever the search text changes. QuoteDetailViewModel loads when Shell navigation
 * supplies the "id" query value, and its follow-up action posts and then reloads.
 * FollowUpsViewModel splits the fetched follow-ups into overdue, today and upcoming lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Services;
using SalesPortal.Core.Time;

namespace SalesPortal.MAUI.ViewModels;

public partial class QuotesViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private List<QuoteSummaryModel> _quotes = new();

    [ObservableProperty]
    private string _searchText = "";

    /// <summary>
    /// Unfiltered server result; Quotes is derived from it so searching never refetches, and an
    /// empty search assigns this same list instance.
    /// </summary>
    private List<QuoteSummaryModel> _allQuotes = new();

    public QuotesViewModel(IApiService api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // A null response becomes an empty list, so FilterQuotes never works on null.
            _allQuotes = await _api.GetAsync<List<QuoteSummaryModel>>("quotes") ?? new();
            FilterQuotes();
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"Could not load quotes: {ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Generated hook that runs when SearchText changes, so typing refilters the cached list with
    /// no network call.
    /// </summary>
    partial void OnSearchTextChanged(string value) => FilterQuotes();

    private void FilterQuotes()
    {
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            Quotes = _allQuotes;
        }
        else
        {
            // Case-insensitive match on quote number or client name, so a search for "ac" keeps a
            // quote whose client is "Acme"; a null Client or Name gives null, and the == true
            // check counts that as no match.
            Quotes = _allQuotes.Where(q =>
                q.QuoteNumber.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                q.Client?.Name?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true
            ).ToList();
        }
    }

    [RelayCommand]
    private async Task OpenQuoteAsync(QuoteSummaryModel quote)
    {
        await Shell.Current.GoToAsync($"quotes/detail?id={quote.Id}");
    }

    [RelayCommand]
    private async Task CreateQuoteAsync()
    {
        await Shell.Current.GoToAsync("quotes/create");
    }
}

[QueryProperty(nameof(QuoteId), "id")]
public partial class QuoteDetailViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private int _quoteId;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private QuoteDetailModel? _quote;

    public QuoteDetailViewModel(IApiService api)
    {
        _api = api;
    }

    /// <summary>
    /// Shell sets QuoteId from the "id" query parameter, and this hook starts the load through the
    /// command without awaiting it.
    /// </summary>
    partial void OnQuoteIdChanged(int value)
    {
        LoadCommand.Execute(null);
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        // The default value 0 or a negative id means nothing was supplied, so no request is made.
        if (QuoteId <= 0) return;
        
        IsBusy = true;
        try
        {
            Quote = await _api.GetAsync<QuoteDetailModel>($"quotes/{QuoteId}");
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"Could not load the quote: {ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SendWhatsAppAsync()
    {
        if (Quote == null) return;

        try
        {
            await _api.PostAsync<object>($"quotes/{Quote.Id}/send-whatsapp", new { });
            await Shell.Current.DisplayAlert("Sent", "Quote shared on WhatsApp", "OK");
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"Could not share the quote: {ex.Message}", "OK");
        }
    }

    [RelayCommand]
    private async Task SetFollowUpAsync()
    {
        if (Quote == null) return;

        // The prompt suggests a date three days after Ist.Today. Cancel returns null, which
        // TryParse rejects, so nothing is posted. Any date text the current culture can parse is
        // accepted, not only yyyy-MM-dd.
        var result = await Shell.Current.DisplayPromptAsync(
            "Follow-up Date", 
            "Enter date (yyyy-MM-dd)", 
            "OK", 
            "Cancel", 
            initialValue: Ist.Today.AddDays(3).ToString("yyyy-MM-dd"));

        if (DateTime.TryParse(result, out var date))
        {
            try
            {
                await _api.PostAsync<object>($"quotes/{Quote.Id}/follow-up", new { Date = date, Notes = "" });
                await Shell.Current.DisplayAlert("Done", "Follow-up scheduled", "OK");
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", $"Could not schedule the follow-up: {ex.Message}", "OK");
            }
            // Reloads after either success or failure, but only when a date was parsed.
            await LoadAsync();
        }
    }
}

public partial class FollowUpsViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private List<FollowUpModel> _followUps = new();
    
    [ObservableProperty]
    private List<FollowUpModel> _overdueFollowUps = new();

    [ObservableProperty]
    private List<FollowUpModel> _todayFollowUps = new();
    
    [ObservableProperty]
    private List<FollowUpModel> _upcomingFollowUps = new();

    public FollowUpsViewModel(IApiService api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var all = await _api.GetAsync<List<FollowUpModel>>("followups");
            FollowUps = all ?? new();
            
            // All three buckets skip completed items. With today as the 10th, a date on the 9th is
            // overdue, 15:00 on the 10th falls under today, and the 11th is upcoming. Overdue
            // compares the full ScheduledDate, while the other two compare only its date part.
            OverdueFollowUps = FollowUps.Where(f => !f.IsCompleted && f.ScheduledDate < Ist.Today).ToList();
            TodayFollowUps = FollowUps.Where(f => !f.IsCompleted && f.ScheduledDate.Date == Ist.Today).ToList();
            UpcomingFollowUps = FollowUps.Where(f => !f.IsCompleted && f.ScheduledDate.Date > Ist.Today).ToList();
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"Could not load follow-ups: {ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CompleteAsync(FollowUpModel followUp)
    {
        try
        {
            await _api.PatchAsync<object>($"followups/{followUp.Id}/complete", new { Notes = "" });
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"Could not complete the follow-up: {ex.Message}", "OK");
        }
        // Reloads even when the request failed, so the lists show the server's current state.
        await LoadAsync();
    }
}
