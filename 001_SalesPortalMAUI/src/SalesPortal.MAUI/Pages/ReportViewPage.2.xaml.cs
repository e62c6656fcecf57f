/*
 * Shows a report's rows for a date range and an optional route, fetched through the API client,
 * and exports them as CSV. Shell navigation query parameters fill the properties, and their
 * setters push each value into the title label, the date pickers or the route picker. The
 * constructor starts loading route choices without awaiting them, and the list always begins with
 * an "All routes" entry. Appearing on screen and picking a route both call RefreshAsync, which
 * replaces the rows. Export writes the current rows to the cache directory and then offers a save
 * dialog.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Storage;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

[QueryProperty(nameof(ReportId), "reportId")]
[QueryProperty(nameof(Title), "title")]
[QueryProperty(nameof(StartDate), "startDate")]
[QueryProperty(nameof(EndDate), "endDate")]
[QueryProperty(nameof(RouteId), "routeId")]
public partial class ReportViewPage : ContentPage
{
    private readonly ISalesPortalApiClient _api;
    private readonly SessionService _session;
    private string? _title;
    private DateOnly _startDate;
    private DateOnly _endDate;
    private Guid _routeId;

    public ReportViewPage(ISalesPortalApiClient api, SessionService session)
    {
        InitializeComponent();
        _api = api;
        _session = session;

        // The constructor cannot await, so routes arrive later; LoadRoutesAsync catches its own
        // errors, so the discarded task does not fault unobserved.
        _ = LoadRoutesAsync();
    }

    public Guid ReportId { get; set; }

    public string? Title
    {
        get => _title;
        set
        {
            _title = value;
            TitleLabel.Text = value ?? "Report";
        }
    }

    public DateOnly StartDate
    {
        get => _startDate;
        set { _startDate = value; StartDatePicker.Date = value.ToDateTime(TimeOnly.MinValue); }
    }

    public DateOnly EndDate
    {
        get => _endDate;
        set { _endDate = value; EndDatePicker.Date = value.ToDateTime(TimeOnly.MinValue); }
    }

    public Guid RouteId
    {
        get => _routeId;
        // A route is selected here only once LoadRoutesAsync has set ItemsSource; before that the
        // value stays in _routeId and LoadRoutesAsync applies it. The "All routes" entry's null Id
        // compares as Guid.Empty.
        set { _routeId = value; if (RoutePicker.ItemsSource is List<RouteChoice> routes) { RoutePicker.SelectedItem = routes.FirstOrDefault(r => (r.Id ?? Guid.Empty) == value); } }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await RefreshAsync();
    }

    private async Task LoadRoutesAsync()
    {
        var list = new List<RouteChoice> { new(null, "All routes") };
        try
        {
            var routes = await _api.ListRoutesAsync();
            list.AddRange(routes.Select(r => new RouteChoice(r.Id, r.Name)));
        }
        catch
        {
            // Offline or error — keep just "All routes".
        }

        RoutePicker.ItemsSource = list;
        RoutePicker.ItemDisplayBinding = new Binding(nameof(RouteChoice.Name));
        // Falls back to "All routes" when _routeId matches nothing, for example after a failed
        // fetch left only that entry.
        RoutePicker.SelectedItem = list.FirstOrDefault(r => r.Id == _routeId) ?? list[0];
    }

    private async Task RefreshAsync()
    {
        try
        {
            // Guid.Empty stands for "all routes", so no route filter (null) is sent.
            var result = await _api.GetReportAsync(ReportId, StartDate, EndDate, _routeId == Guid.Empty ? null : _routeId);
            if (result is null)
            {
                Toast.Make("Could not load report.").Show();
                return;
            }

            // The rows are materialized as a List because OnExportClicked casts ItemsSource back
            // to List<ReportRowVm>.
            RowCollection.ItemsSource = result.Rows.Select(r => new ReportRowVm
            {
                Title = r.Title,
                Amount = r.Amount,
                Subtitle = r.Subtitle,
                DetailLine = r.DetailLine,
                IsSectionHeader = r.IsSectionHeader
            }).ToList();
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
        }
    }

    private void OnCloseClicked(object? sender, EventArgs e)
    {
        RowCollection.ItemsSource = null;
        Shell.Current.CurrentItem = Shell.Current.Items[0];
    }

    private async void OnRouteChanged(object? sender, EventArgs e)
    {
        if (RoutePicker.SelectedItem is RouteChoice choice)
        {
            // Going through the property keeps _routeId in step, and RefreshAsync reads _routeId.
            RouteId = choice.Id ?? Guid.Empty;
            await RefreshAsync();
        }
    }

    private async void OnExportClicked(object? sender, EventArgs e)
    {
        try
        {
            var title = TitleLabel.Text ?? "Report";
            // The name is the title, the start date and the end date as yyyy-MM-dd, joined by
            // underscores.
            var filePath = Path.Combine(FileSystem.CacheDirectory, $"{title}_{StartDate:yyyy-MM-dd}_{EndDate:yyyy-MM-dd}.csv");
            // If no rows have loaded, an empty list is exported.
            var table = (RowCollection.ItemsSource as List<ReportRowVm>) ?? new List<ReportRowVm>();
            
            var csv = table.ToCsv(delimiter: ",", includeHeaderLine: true);
            var bytes = System.Text.Encoding.UTF8.GetBytes(csv);
            await File.WriteAllBytesAsync(filePath, bytes);

            // After the file is written, offer a Save As dialog so the user can keep a copy
            // outside the private cache.
            using var stream = new MemoryStream(bytes);
            var result = await FileSaver.Default.SaveAsync(
                FileSystem.CacheDirectory,
                Path.GetFileName(filePath),
                stream,
                default);

            // The cache file is already written either way; this result only picks which toast is
            // shown.
            if (result.IsSuccessful)
            {
                Toast.Make("Report saved to cache and exported.").Show();
            }
            else
            {
                Toast.Make("Report saved to cache.").Show();
            }
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
        }
    }

    public sealed record RouteChoice(Guid? Id, string Name);
}
