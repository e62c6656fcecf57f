using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Mark Attendance for one day. It starts on today. Anybody who is not
/// marked yet can be marked present in one tap, and each person can be set
/// to Present, Half day, Absent or Leave on their own.
/// </summary>
public partial class AdminAttendanceViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminAttendanceViewModel(IApiService api)
    {
        _api = api;
        Summary = "";
        // Sets the field, not the property, so building the view model does not start a load. The
        // page has to call LoadCommand itself.
        _workDate = Ist.Today;
        Rows = new ObservableCollection<AttendanceRow>();
    }

    public DateTime MaxDate => Ist.Today;

    /// <summary>
    /// The picked day in plain words.
    /// </summary>
    public string DateLabel =>
        WorkDate.Date == Ist.Today ? $"Today, {WorkDate:d MMM}" : WorkDate.ToString("ddd d MMM yyyy");

    /// <summary>
    /// Not tomorrow or later. Marking attendance is not something a person
    /// does for a day that has not happened.
    /// </summary>
    public bool CanGoForward => WorkDate.Date < Ist.Today;

    public ObservableCollection<AttendanceRow> Rows { get; }

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _summary;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DateLabel), nameof(CanGoForward))]
    private DateTime _workDate;

    partial void OnWorkDateChanged(DateTime value) => LoadCommand.Execute(null);

    /// <summary>
    /// Every day change calls LoadCommand.Execute. Concurrent runs are allowed so a quick second
    /// tap still starts the newer day's load and is not ignored while the first one is running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    public async Task LoadAsync()
    {
        // Taken before the await so a reply for an older day can be recognised and dropped.
        var date = WorkDate.Date;
        IsBusy = true;
        try
        {
            var day = await _api.GetAsync<AttendanceDayDto>($"attendance/day?date={date:yyyy-MM-dd}");

            // The picker moved on while the page was loading; the load for
            // the newer day shows that one.
            if (WorkDate.Date != date)
            {
                return;
            }

            // Rows is bound to the page, so it is changed on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() => Show(day?.Rows ?? Array.Empty<AttendanceDayRowDto>()));

            Message = Rows.Count == 0 ? "Nobody on the list yet. Add people under Staff list." : null;
        }
        catch (Exception ex)
        {
            // Clears the list only when the failed load is still for the picked day. Otherwise a
            // newer day's rows would be wiped.
            if (WorkDate.Date == date) await MainThread.InvokeOnMainThreadAsync(() => Show([]));
            Message = "Could not load attendance: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    private void Show(IReadOnlyList<AttendanceDayRowDto> rows)
    {
        Rows.Clear();
        foreach (var row in rows)
        {
            Rows.Add(new AttendanceRow(row));
        }
        Summarise();
    }

    /// <summary>
    /// Who is marked and who is not, in one line at the top of the page.
    /// </summary>
    private void Summarise()
    {
        var notMarked = Rows.Count(r => r.Row.Status is null);
        // For example "5 present · 1 half day · 0 absent · 2 leave · 3 not marked". The last part
        // appears only when someone is unmarked.
        Summary = $"{Count(AttendanceStatus.Present)} present · {Count(AttendanceStatus.HalfDay)} half day · "
                  + $"{Count(AttendanceStatus.Absent)} absent · {Count(AttendanceStatus.Leave)} leave"
                  + (notMarked > 0 ? $" · {notMarked} not marked" : "");
    }

    [RelayCommand]
    private void PreviousDay() => WorkDate = WorkDate.AddDays(-1);

    [RelayCommand]
    private void NextDay()
    {
        // The buttons can still fire after the day reaches today, so the limit is checked here
        // too.
        if (CanGoForward)
        {
            WorkDate = WorkDate.AddDays(1);
        }
    }

    // ---- Marking one person --------------------------------------------------

    [RelayCommand] private Task PresentAsync(AttendanceRow row) => MarkAsync(row, AttendanceStatus.Present);
    [RelayCommand] private Task AbsentAsync(AttendanceRow row) => MarkAsync(row, AttendanceStatus.Absent);
    [RelayCommand] private Task HalfDayAsync(AttendanceRow row) => MarkAsync(row, AttendanceStatus.HalfDay);
    [RelayCommand] private Task LeaveAsync(AttendanceRow row) => MarkAsync(row, AttendanceStatus.Leave);

    private async Task MarkAsync(AttendanceRow? row, AttendanceStatus status)
    {
        // Tapping the status a person already has sends nothing.
        if (row is null || row.Row.Status == status)
        {
            return;
        }
        // Sends the existing note so that changing the status does not clear it.
        await SaveAsync([new MarkAttendanceItem(row.StaffMemberId, status, row.Row.Note)]);
    }

    // ---- Marking the rest ----------------------------------------------------

    /// <summary>
    /// The one-tap flow: everybody still unmarked becomes Present. It never
    /// changes anybody who is already marked.
    /// </summary>
    [RelayCommand]
    private async Task MarkRestPresentAsync()
    {
        // Only people with no status yet are sent, each with no note.
        var remaining = Rows
            .Where(r => r.Row.Status is null)
            .Select(r => new MarkAttendanceItem(r.StaffMemberId, AttendanceStatus.Present, null))
            .ToList();

        if (remaining.Count == 0)
        {
            Message = "Everybody is already marked.";
            return;
        }

        await SaveAsync(remaining);
    }

    private async Task SaveAsync(List<MarkAttendanceItem> items)
    {
        // A tap made while a load or another save is running is dropped, not queued.
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;
        try
        {
            // The server hands back the whole day, so the screen simply shows
            // it. No /attendance/day re-read.
            var day = await _api.PostAsync<AttendanceDayDto>("attendance/day",
                new MarkAttendanceRequest(WorkDate.Date, items));

            if (day is not null)
            {
                // A repeated StaffMemberId in the reply throws here and ends up in Message. Rows
                // missing from the reply keep their old data.
                var byId = day.Rows.ToDictionary(r => r.StaffMemberId);
                foreach (var row in Rows)
                {
                    if (byId.TryGetValue(row.StaffMemberId, out var fresh))
                    {
                        row.Row = fresh;
                    }
                }
                Summarise();
            }
            Message = null;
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

    // ---- The rest of the page ------------------------------------------------

    [RelayCommand]
    private Task OpenMonthAsync() => GoAsync("adminattendancemonth");

    [RelayCommand]
    private Task OpenStaffAsync() => GoAsync("adminattendancestaff");

    [RelayCommand]
    private Task OpenSettingsAsync() => GoAsync("adminattendancesettings");

    private static async Task GoAsync(string route)
    {
        // With no Shell there is nowhere to go, so the tap does nothing.
        if (Shell.Current is not null)
        {
            await Shell.Current.GoToAsync(route);
        }
    }

    private int Count(AttendanceStatus status) => Rows.Count(r => r.Row.Status == status);
}

public class AttendanceMonthRow
{
    public AttendanceMonthRow(AttendanceMonthRowDto row)
    {
        this.row = row;
    }

    private readonly AttendanceMonthRowDto row;

    public string Name => row.Name;
    public string TypeLabel => StaffTypes.LabelFor(row.StaffType);

    /// <summary>
    /// 21.5 shows as "21.5 days" and 22 as "22 days".
    /// </summary>
    public string DaysLabel => $"{row.DaysWorked:0.#} days";

    /// <summary>
    /// Present is always shown. The other counts appear only when above zero, e.g. "20 present · 1
    /// half".
    /// </summary>
    public string Breakdown => string.Join(" · ",
        new[]
        {
            $"{row.Present} present",
            row.HalfDay > 0 ? $"{row.HalfDay} half" : null,
            row.Absent > 0 ? $"{row.Absent} absent" : null,
            row.Leave > 0 ? $"{row.Leave} leave" : null,
            row.NotMarked > 0 ? $"{row.NotMarked} not marked" : null,
        }.Where(s => s is not null));
}
