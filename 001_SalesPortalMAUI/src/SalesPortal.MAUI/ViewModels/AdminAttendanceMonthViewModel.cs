using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>The whole team for one month — as of today, so the month in
/// progress is a true to-date view. Month navigation stops at the current
/// month: there is nothing attendance-wise after today.</summary>
public partial class AdminAttendanceMonthViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminAttendanceMonthViewModel(IApiService api)
    {
        _api = api;
        // Month is always the first of a month. CanGoForward compares it against the first of the
        // current month, so this keeps the comparison exact.
        _month = new DateTime(Ist.Today.Year, Ist.Today.Month, 1);
        _periodLabel = "";
        Rows = new ObservableCollection<AttendanceMonthRow>();
    }

    public string MonthLabel => Month.ToString("MMMM yyyy");
    /// <summary>The arrow forward is real but disabled in the current
    /// month: showing next month's empty page reads as broken, not final.</summary>
    public bool CanGoForward =>
        Month < new DateTime(Ist.Today.Year, Ist.Today.Month, 1);

    public ObservableCollection<AttendanceMonthRow> Rows { get; }

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string _message;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(MonthLabel), nameof(CanGoForward))]
    private DateTime _month;
    [ObservableProperty] private string _periodLabel;

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var data = await _api.GetAsync<AttendanceMonthDto>(
                $"attendance/month?year={Month.Year}&month={Month.Month}");
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Rows.Clear();
                // A null response yields no rows, so the empty message below shows.
                foreach (var d in data?.Rows ?? Array.Empty<AttendanceMonthRowDto>())
                    Rows.Add(new AttendanceMonthRow(d));
            });
            PeriodLabel = data == null
                ? ""
                : $"{data.DaysInPeriod} days so far · half day counts as half";
            // Runs after the awaited main-thread update, so Rows already holds the new month.
            Message = Rows.Count == 0 ? "Nobody on the list." : null;
        }
        catch (Exception ex)
        {
            // The previous month's rows are dropped so they never sit under the new month label.
            await MainThread.InvokeOnMainThreadAsync(Rows.Clear);
            PeriodLabel = "";
            Message = "Could not load the month: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private async Task PreviousMonthAsync()
    {
        // Going back has no lower limit.
        Month = Month.AddMonths(-1);
        await LoadAsync();
    }

    [RelayCommand]
    private async Task NextMonthAsync()
    {
        // Checked here as well, because the command carries no CanExecute of its own.
        if (!CanGoForward) return;
        Month = Month.AddMonths(1);
        await LoadAsync();
    }
}
