/*
 * Loads the signed-in user, quotes and follow-ups, then turns them into greeting text, summary
 * counts, an accepted total and two short lists for binding. The toolkit attributes generate the
 * bindable properties and commands. Nothing is filled until LoadAsync runs; the other commands
 * only navigate.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class DashboardViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _greeting;

    [ObservableProperty]
    private int _totalQuotes;

    [ObservableProperty]
    private int _pendingFollowUps;

    [ObservableProperty]
    private int _overdueFollowUps;

    [ObservableProperty]
    private decimal _acceptedValue;

    [ObservableProperty]
    private List<QuoteSummaryModel> _recentQuotes;

    [ObservableProperty]
    private List<FollowUpModel> _upcomingFollowUps;

    public DashboardViewModel(IApiService api, IAuthStateService auth)
    {
        _api = api;
        _auth = auth;
        // Starting with an empty string and empty lists keeps bindings non-null before the first
        // load.
        _greeting = "";
        _recentQuotes = new List<QuoteSummaryModel>();
        _upcomingFollowUps = new List<FollowUpModel>();
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var user = await _auth.GetCurrentUserAsync();
            // Uses the first word of the full name, so "Asha Rao" gives "Hello, Asha 👋"; a missing
            // user or name leaves a blank in the greeting.
            Greeting = $"Hello, {user?.FullName?.Split(' ').FirstOrDefault()} 👋";

            // A null response counts as an empty list, so every count becomes zero.
            var quotes = await _api.GetAsync<List<QuoteSummaryModel>>("quotes") ?? new();
            var followUps = await _api.GetAsync<List<FollowUpModel>>("followups") ?? new();

            TotalQuotes = quotes.Count;
            AcceptedValue = quotes.Where(q => q.Status == QuoteStatus.Accepted).Sum(q => q.TotalAmount);
            PendingFollowUps = followUps.Count(f => !f.IsCompleted);
            // Overdue ones are a subset of pending: open and scheduled before Ist.Today.
            OverdueFollowUps = followUps.Count(f => !f.IsCompleted && f.ScheduledDate < Ist.Today);
            RecentQuotes = quotes.OrderByDescending(q => q.CreatedAt).Take(5).ToList();
            // Shows the five open follow-ups with the earliest scheduled dates first.
            UpcomingFollowUps = followUps.Where(f => !f.IsCompleted).OrderBy(f => f.ScheduledDate).Take(5).ToList();
        }
        catch (Exception ex)
        {
            // Any failure shows an alert; properties already set before the failure keep their new
            // values.
            await Shell.Current.DisplayAlert("Error", $"Could not load the dashboard: {ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task NavigateToQuotesAsync()
    {
        await Shell.Current.GoToAsync("quotes");
    }

    [RelayCommand]
    private async Task NavigateToFollowUpsAsync()
    {
        await Shell.Current.GoToAsync("followups");
    }

    [RelayCommand]
    private async Task CreateQuoteAsync()
    {
        await Shell.Current.GoToAsync("quotes/create");
    }
}
