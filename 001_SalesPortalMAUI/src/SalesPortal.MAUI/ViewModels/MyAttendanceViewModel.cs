/*
 * Loads and marks the signed-in user's own attendance for the day. LoadAsync sets a greeting from
 * the first name, then fetches the day from attendance/me. MarkAsync takes one location fix, posts
 * it to the same endpoint, then applies the returned day and shows the server's message. Apply is
 * the one place screen state is derived from a day, and Show always sets the text and its error
 * flag together.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

// What a sales boy sees, and what a senior who works in the field sees about
// themselves.
public partial class MyAttendanceViewModel : ObservableObject
{
    /// <summary>
    /// Set only while MarkAsync runs, so a second tap cannot send another mark.
    /// </summary>
    [ObservableProperty] private bool _isBusy;

    [ObservableProperty] private string? _message;
    [ObservableProperty] private bool _messageIsError;

    [ObservableProperty] private string _greeting   = "Hello";
    /// <summary>
    /// Holds the phone's IST date until a loaded day replaces it with the server's work date.
    /// </summary>
    [ObservableProperty] private string _dateLabel  = Ist.Today.ToString("dddd, d MMMM");
    [ObservableProperty] private string _statusLabel = "";
    [ObservableProperty] private Color _statusColor = ThemeColors.Get("TextSubtle", "#0F172A");

    [ObservableProperty] private string? _detail;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanMark))]
    private bool _isMarked;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanMark))]
    private bool _isOfficeSet = true;

    public bool CanMark => !IsMarked && IsOfficeSet;

    private readonly IApiService _api;
    private readonly IAuthStateService _auth;

    public MyAttendanceViewModel(IApiService api, IAuthStateService auth)
    {
        _api = api;
        _auth = auth;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        try
        {
            // First name only. The full name helps nobody.
            var user = await _auth.GetCurrentUserAsync();
            // Splitting with RemoveEmptyEntries skips leading or repeated spaces. A null user or
            // name falls back to a plain "Hello".
            var first = user?.FullName?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            Greeting = string.IsNullOrWhiteSpace(first) ? "Hello" : "Hello, " + first;

            // The greeting is set before this fetch, so it stays even if the fetch throws.
            var day = await _api.GetAsync<MyAttendanceDto>("attendance/me");
            Apply(day);
        }
        catch (Exception ex)
        {
            Show("Could not read today: " + ex.Message, isError: true);
        }
    }

    [RelayCommand]
    private async Task MarkAsync()
    {
        // CanMark is checked again here because the command can run without the button's enabled
        // state.
        if (IsBusy || !CanMark) return;
        IsBusy = true;
        Message = null;

        try
        {
            // One honest read, no waiting. If the GPS is not ready she tries
            // again, and gets told why.
            var (geo, fix) = await OrderCaptureService
                .TryGetCurrentFixAsync(TimeSpan.Zero, CancellationToken.None);

            if (fix is null)
            {
                // Denied permission and location turned off get their own hints; every other
                // result gets the generic one.
                var why = geo switch
                {
                    GeofenceResult.PermissionDenied =>
                        "Allow location for this app, so it can see you are at the office.",
                    GeofenceResult.LocationServicesOff =>
                        "Turn on location on this phone and try again.",
                    _ => "Could not find where you are. Step near a window and try again.",
                };
                Show(why, isError: true);
                return;
            }

            // The coordinates, accuracy and mock-provider flag all go to the server, which decides
            // whether the mark counts.
            var result = await _api.PostAsync<SelfMarkResultDto>("attendance/me",
                new SelfMarkRequest(fix.Latitude, fix.Longitude, fix.Accuracy, fix.IsFromMockProvider));

            if (result is null)
            {
                Show("That did not go through. Try again in a moment.", isError: true);
                return;
            }

            Apply(result.Day);
            // The returned day is applied even when marking was refused, and the message is then
            // shown as an error.
            Show(result.Message, isError: !result.Marked);
        }
        catch (Exception ex)
        {
            Show("Could not mark attendance: " + ex.Message, isError: true);
        }
        finally
        {
            // This runs after the early returns and after exceptions too, so the button never
            // stays locked.
            IsBusy = false;
        }
    }

    /// <summary>Shows the day as the office holds it; with nothing back, the screen stays as it was.</summary>
    private void Apply(MyAttendanceDto? day)
    {
        if (day is null) return;
        // Any status at all counts as marked, which turns CanMark off.
        IsMarked = day.Status is not null;
        IsOfficeSet = day.IsOfficeSet;
        DateLabel = day.WorkDate.ToString("dddd, d MMMM");
        StatusLabel = StaffTypes.StatusLabel(day.Status);
        StatusColor = StaffTypes.StatusColor(day.Status);
        // Checked in order: office not set, then not yet marked, then marked by someone else, then
        // self-marked with time and distance. A distance of 42.6 prints as "43 m".
        Detail = !day.IsOfficeSet ? "The office's location is not set yet, so attendance cannot be marked from the phone."
            : day.Status is null ? $"Mark yourself present within {day.RadiusMetres} m of the office."
            : day.Source != Core.Enums.AttendanceSource.Self ? "Marked by the office."
            : $"Marked at {(day.MarkedAt is { } at ? Ist.ToIst(at).ToString("hh:mm tt") : "")}"
              + (day.DistanceMetres is { } m ? $", {m:0} m from the office." : ".");
    }

    private void Show(string text, bool isError)
    {
        Message = text;
        MessageIsError = isError;
    }
}
