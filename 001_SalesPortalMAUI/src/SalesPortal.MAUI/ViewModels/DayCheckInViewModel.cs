/*
 * Loads today's check-in record for the signed-in user and lets them check in, then check out
 * once, which closes the day. LoadAsync builds the greeting and fetches the day for the current
 * IST date. ToggleAsync takes a location fix and posts to the check-in or check-out endpoint. Both
 * pass the server's DayDto through Apply, which sets the flags and labels. The status, colour,
 * action and CanAct values are computed from IsCheckedIn and IsClosed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// The Day card: checks the IST day in and out.
public partial class DayCheckInViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _greeting = "Hello";
    [ObservableProperty] private string _prompt = "Check in to start your day";
    /// <summary>
    /// Changing either flag raises change notifications for all four derived properties, so the
    /// card's status and button refresh together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ActionLabel), nameof(CanAct), nameof(StatusLabel), nameof(StatusColor))]
    private bool _isCheckedIn;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ActionLabel), nameof(CanAct), nameof(StatusLabel), nameof(StatusColor))]
    private bool _isClosed;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowDetail))]
    private bool _isLoaded;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowDetail))]
    private string _timeLabel = "";
    [ObservableProperty] private string _dayLabel = "Today";
    [ObservableProperty] private string _placeLabel = "";

    public DayCheckInViewModel(IApiService api, IAuthStateService auth)
    {
        _api = api;
        _auth = auth;
    }

    /// <summary>
    /// Closed is tested first, so a day with both flags set shows as closed rather than checked in.
    /// </summary>
    public string StatusLabel => IsClosed ? "Day closed" : IsCheckedIn ? "Checked in" : "Not started";
    public Microsoft.Maui.Graphics.Color StatusColor =>
        ThemeColors.Get(IsClosed ? "TextSubtle" : IsCheckedIn ? "Success" : "Warning", "#0F172A");
    public string ActionLabel => IsClosed ? "Day closed" : IsCheckedIn ? "Check out" : "Check in";
    public bool CanAct => !IsClosed;

    /// Hidden until the day has actually loaded and there is something to show.
    public bool ShowDetail => IsLoaded && TimeLabel.Length > 0;

    [RelayCommand]
    public async Task LoadAsync()
    {
        try
        {
            var session = await _auth.GetCurrentUserAsync();
            // Uses the first word of the full name, so "Asha Rao" gives "Hello, Asha". A missing
            // session or a blank name falls back to "Hello".
            var first = session?.FullName?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            Greeting = string.IsNullOrWhiteSpace(first) ? "Hello" : $"Hello, {first}";

            var day = await _api.GetAsync<DayDto>(
                $"field/day?date={Ist.Today:yyyy-MM-dd}");
            Apply(day);
            // An earlier error message is cleared only once both calls have succeeded.
            Message = null;
        }
        catch (Exception ex)
        {
            Message = "Could not read today: " + ex.Message;
        }
        finally
        {
            // Set even after a failure, though ShowDetail also needs a non-empty TimeLabel.
            IsLoaded = true;
        }
    }

    [RelayCommand]
    private async Task ToggleAsync()
    {
        // Stops a second post while one is still in flight, and any action after the day is
        // closed.
        if (IsBusy || IsClosed) return;
        IsBusy = true;
        try
        {
            // Waits up to one minute for a fix. If there is no fix, the coordinates and accuracy
            // are sent as null.
            var (_, fix) = await OrderCaptureService.TryGetCurrentFixAsync(
                System.TimeSpan.FromMinutes(1), System.Threading.CancellationToken.None);

            var request = new DayRequest(
                Ist.Today,
                fix?.Latitude,
                fix?.Longitude,
                fix?.Accuracy);

            // The endpoint follows the current state: a checked-in day is checked out, otherwise
            // it is checked in.
            var result = await _api.PostAsync<DayDto>(
                IsCheckedIn ? "field/day/checkout" : "field/day/checkin",
                request);

            // A null reply leaves the card's state unchanged so the user can retry.
            if (result is null)
            {
                Message = "That did not go through. Try again in a moment.";
                return;
            }
            Apply(result);
            Message = null;
        }
        catch (Exception ex)
        {
            Message = "Could not record that: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// Shows the day as the server holds it: not started, checked in, or closed by the check-out.
    private void Apply(DayDto? day)
    {
        // A null day keeps whatever the card already shows.
        if (day is null) return;
        IsCheckedIn = day.CheckedInAt is not null;
        IsClosed = day.CheckedOutAt is not null;
        DayLabel = day.WorkDate.Date == Ist.Today ? "Today" : day.WorkDate.ToString("ddd d MMM");
        // Missing times are filtered out, so a check-in alone gives "In 09:05 AM", and both give
        // "In 09:05 AM · Out 06:10 PM".
        TimeLabel = string.Join(" · ", new[]
        {
            day.CheckedInAt is { } inAt ? $"In {Ist.ToIst(inAt):hh:mm tt}" : null,
            day.CheckedOutAt is { } outAt ? $"Out {Ist.ToIst(outAt):hh:mm tt}" : null,
        }.Where(s => s is not null));
        // Prefers the check-out place, then the check-in place, then an empty string.
        PlaceLabel = day.CheckedOutPlaceName ?? day.CheckedInPlaceName ?? "";
        Prompt = IsClosed ? "Your day is closed" : IsCheckedIn ? "Check out when you finish for the day" : "Check in to start your day";
    }

    /// <summary>
    /// Request body for both endpoints. The coordinate and accuracy fields are null when no fix was
    /// obtained.
    /// </summary>
    public record DayRequest(
        DateTime WorkDate,
        double? Latitude,
        double? Longitude,
        double? AccuracyMetres);

    /// Mirrors the backend's read shape.
    public record DayDto(
        DateTime WorkDate,
        DateTime? CheckedInAt,
        double? CheckedInLatitude,
        double? CheckedInLongitude,
        string? CheckedInPlaceName,
        DateTime? CheckedOutAt,
        string? CheckedOutPlaceName);
}
