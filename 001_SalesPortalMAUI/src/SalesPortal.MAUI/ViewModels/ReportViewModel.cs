/*
 * Drives a report screen: it loads shop and salesperson picker options once, builds one query
 * string from the filters, fetches a ReportTable and flattens its sections into simple rows for a
 * phone list. LoadAsync calls ApplyDefaultsAsync first, so dates and pickers are set before the
 * first query and later loads reuse them. The detail/summary toggles and the PDF and Excel
 * downloads use the same QueryString, so the screen and the document share their filters. IsBusy
 * makes a load or download return at once while another one is running.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

[QueryProperty(nameof(KindParam), "kind")]
public partial class ReportViewModel : ObservableObject
{
    private readonly IApiService _api;
    /// <summary>
    /// The table from the latest load. It is left null when that fetch returned nothing.
    /// </summary>
    private ReportTable? _table;
    /// <summary>
    /// This flag is set before the options request, so the defaults and picker lists are built only
    /// once per view model, even if that request throws.
    /// </summary>
    private bool _defaultsApplied;

    /// <summary>
    /// Filled from the "kind" navigation query. Kind parses it, and unknown text falls back to
    /// Sales.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasViewToggle))]
    private string _kindParam;
    [ObservableProperty] private string _title;
    [ObservableProperty] private string? _subtitle;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private bool _truncated;

    [ObservableProperty] private string? _search;
    [ObservableProperty] private DateTime _from;
    [ObservableProperty] private DateTime _to;
    [ObservableProperty] private bool _useDateRange;

    // Shop and salesperson filters are drop-downs rather than free text — each built from the records the signed-in
    // boss can actually see, with "all" as the first line so a filter is easy to clear.
    [ObservableProperty] private int _selectedShopIndex;
    [ObservableProperty] private int _selectedSalespersonIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DetailButtonBackground), nameof(DetailButtonTextColor), nameof(SummaryButtonBackground), nameof(SummaryButtonTextColor))]
    private bool _isSummary;
    [ObservableProperty] private bool _canChooseSalesperson;
    /// <summary>
    /// These lists line up with ShopNames and SalespersonNames offset by one, because position 0 in
    /// each name list is the "all" line. For example, SelectedShopIndex 2 maps to _shops[1].
    /// </summary>
    private List<ReportOption> _shops = [];
    private List<ReportOption> _salespeople = [];

    public bool HasViewToggle => Kind == ReportKind.Sales;

    /// <summary>
    /// The button for the current view gets the brand fill and white text, and the other button is
    /// transparent with title-coloured text. The four properties are re-raised whenever IsSummary
    /// changes.
    /// </summary>
    public Color DetailButtonBackground => IsSummary ? Colors.Transparent : ThemeColors.Get("Brand", "#0F172A");
    public Color DetailButtonTextColor => IsSummary ? ThemeColors.Get("OnDarkTitle", "#0F172A") : Colors.White;
    public Color SummaryButtonBackground => IsSummary ? ThemeColors.Get("Brand", "#0F172A") : Colors.Transparent;
    public Color SummaryButtonTextColor => IsSummary ? Colors.White : ThemeColors.Get("OnDarkTitle", "#0F172A");

    public ReportViewModel(IApiService api)
    {
        _api = api;
        _kindParam = ReportKind.Sales.ToString();
        _title = "Report";
        // These dates only hold until the first load, because ApplyDefaultsAsync overwrites them
        // according to the report kind.
        _from = Ist.Today;
        _to = Ist.Today;
        _useDateRange = true;
        Summary = new ObservableCollection<ReportSummary>();
        Rows = new ObservableCollection<ReportRowVm>();
        ShopNames = new ObservableCollection<string>();
        SalespersonNames = new ObservableCollection<string>();
    }

    public ObservableCollection<ReportSummary> Summary { get; }
    public ObservableCollection<ReportRowVm> Rows { get; }
    public ObservableCollection<string> ShopNames { get; }
    public ObservableCollection<string> SalespersonNames { get; }
    // The heading for the report itself — e.g. "Sales report".
    public string Heading => Title == "Report" ? "Report" : $"{Title} report";

    private ReportKind Kind => Enum.TryParse(KindParam, out ReportKind k) ? k : ReportKind.Sales;

    [RelayCommand]
    private async Task LoadAsync()
    {
        // The guard returns before the try block, so an overlapping call leaves IsBusy and
        // IsRefreshing alone. The running load clears both in its finally block.
        if (IsBusy) return;
        IsBusy = true; Message = null;
        try
        {
            await ApplyDefaultsAsync();
            // The screen asks for at most 500 rows, while a download asks for 20000.
            var t = await _api.GetAsync<ReportTable>($"field/reports/{Kind}{QueryString(500)}");
            _table = t;
            if (_table is null) { Message = "Could not load the report. Check your connection and pull to retry."; Rows.Clear(); Summary.Clear(); return; }
            Title = _table.Title;
            // Heading has no backing field, so its change is raised by hand after Title is set.
            OnPropertyChanged(nameof(Heading));
            Subtitle = _table.Subtitle;
            Truncated = _table.Truncated;
            Summary.Clear();
            foreach (var s in _table.Summary) Summary.Add(s);
            Rows.Clear();
            foreach (var r in Reduce(_table)) Rows.Add(r);
            if (Rows.Count == 0) Message = "Nothing matched these filters.";
        }
        catch (Exception ex) { Message = "Could not load the report: " + ex.Message; }
        finally { IsBusy = false; IsRefreshing = false; }
    }

    // A report's columns only mean something next to their headers — "₹12,400" alone tells you nothing — so, on a
    // phone where there's no second column to hold a table together, each row is reduced to the one figure that
    // answers the question ("what did this shop take?", "what did this assignment earn?"), the name, and any useful
    // line under it. The numbers that aren't the named columns themselves have no headers to travel with them, so
    // those are named too.
    private static IEnumerable<ReportRowVm> Reduce(ReportTable table)
    {
        // Section header rows are added only when the table has more than one section. A single
        // section's heading would repeat the page title.
        var multiple = table.Sections.Count > 1;
        foreach (var section in table.Sections)
        {
            if (section.Rows.Count == 0) continue;
            if (multiple && !string.IsNullOrWhiteSpace(section.Heading))
                yield return new ReportRowVm { Title = section.Heading, IsSectionHeader = true };

            var numeric = Enumerable.Range(0, section.Columns.Count).Where(i => section.Columns[i].Numeric).ToList();
            var titleCol = section.TitleColumn; var subtitleCol = section.SubtitleColumn;
            // The last numeric column becomes the amount. When no column is numeric it is -1, and
            // Cell then returns null.
            var amountCol = numeric.Count > 0 ? numeric[^1] : -1;
            // The details are up to three remaining columns, in column order. For example, with
            // Shop as the title (0), Date as the subtitle (1), and Qty (2) and Total (3) both
            // numeric, Total becomes the amount and Qty shows as "Qty: 5".
            var detailCols = Enumerable.Range(0, section.Columns.Count).Where(i => i != titleCol && i != subtitleCol && i != amountCol).Take(3).ToList();

            foreach (var row in section.Rows)
            {
                // The bounds check lets a row with fewer cells than columns, or an index of -1,
                // give null instead of throwing.
                string? Cell(int i) => i >= 0 && i < row.Cells.Count ? row.Cells[i] : null;
                yield return new ReportRowVm
                {
                    Title = Cell(titleCol) ?? "—",
                    Subtitle = Cell(subtitleCol),
                    Amount = Cell(amountCol),
                    Details = detailCols.Select(i => (Header: section.Columns[i].Header, Value: Cell(i)))
                        .Where(d => !string.IsNullOrWhiteSpace(d.Value))
                        .Select(d => d.Header + ": " + d.Value).ToList(),
                };
            }
        }
    }

    [RelayCommand]
    private async Task ShowDetailAsync()
    {
        // The method does nothing when that view is already showing. Otherwise it flips the flag
        // and reloads, because QueryString reads IsSummary to add view=Summary.
        if (!IsSummary || IsBusy) return;
        IsSummary = false;
        await LoadAsync();
    }

    [RelayCommand]
    private async Task ShowSummaryAsync()
    {
        if (IsSummary || IsBusy) return;
        IsSummary = true;
        await LoadAsync();
    }

    [RelayCommand] private Task DownloadPdfAsync() => DownloadAsync(ReportFormat.Pdf);
    [RelayCommand] private Task DownloadExcelAsync() => DownloadAsync(ReportFormat.Excel);

    // Same filters as the screen, asked for as a document. Downloaded into the app's own cache and shared from
    // there.
    private async Task DownloadAsync(ReportFormat format)
    {
        if (IsBusy) return;
        IsBusy = true; Message = null;
        try
        {
            // QueryString always starts with "?take=", so the format can be appended safely with
            // "&".
            var bytes = await _api.GetBytesAsync($"field/reports/{Kind}/download{QueryString(20000)}&format={format}");
            if (bytes.Length == 0) { Message = "The server returned an empty file."; return; }
            var extension = format == ReportFormat.Pdf ? "pdf" : "xlsx";
            // The name is the slugged title plus a timestamp, so repeated downloads don't
            // overwrite each other in the cache.
            var name = $"{Slug(Title)}-{Ist.Now:yyyyMMdd-HHmm}.{extension}";
            var path = Path.Combine(FileSystem.CacheDirectory, name);
            await File.WriteAllBytesAsync(path, bytes);
            await Share.RequestAsync(new ShareFileRequest { Title = Title, File = new ShareFile(path) });
        }
        catch (Exception ex) { Message = "Could not produce the file: " + ex.Message; }
        finally { IsBusy = false; }
    }

    // Defaults depend on which report this is: the sales report starts at today, the others look back thirty days.
    private async Task ApplyDefaultsAsync()
    {
        if (_defaultsApplied) return;
        _defaultsApplied = true;
        // These dates are reset only on the first load, so dates the user changed survive later
        // reloads.
        From = Kind == ReportKind.Sales ? Ist.Today : Ist.Today.AddDays(-30);
        To = Ist.Today;
        try
        {
            var options = await _api.GetAsync<ReportFilterOptions>("field/reports/options");
            // A null response or a null list both become empty lists, which leaves only the "all"
            // lines in the pickers.
            _shops = options?.Shops?.ToList() ?? [];
            _salespeople = options?.Salespeople?.ToList() ?? [];
            CanChooseSalesperson = options?.CanChooseSalesperson ?? false;
        }
        catch
        {
            _shops = [];
            _salespeople = [];
            CanChooseSalesperson = false;
        }

        ShopNames.Clear(); ShopNames.Add("All shops");
        foreach (var shop in _shops) ShopNames.Add(shop.Name);
        SalespersonNames.Clear(); SalespersonNames.Add("All salespersons");
        foreach (var p in _salespeople) SalespersonNames.Add(p.Name);

        // Reset, then select the "all" line, so the pickers are never left blank.
        SelectedShopIndex = -1; SelectedShopIndex = 0;
        SelectedSalespersonIndex = -1; SelectedSalespersonIndex = 0;
    }

    private string QueryString(int take)
    {
        var parts = new List<string> { $"take={take}" };
        if (IsSummary) parts.Add($"view={ReportView.Summary}");
        if (UseDateRange) { parts.Add($"from={From:yyyy-MM-dd}"); parts.Add($"to={To:yyyy-MM-dd}"); }
        // An index of 0 (the "all" line) adds no filter, and an index past the list is ignored
        // rather than throwing.
        if (SelectedShopIndex > 0 && SelectedShopIndex - 1 < _shops.Count) parts.Add($"shopId={_shops[SelectedShopIndex - 1].Id}");
        // The salesperson filter is sent only when the options allowed choosing one, even if an
        // index is still selected.
        if (CanChooseSalesperson && SelectedSalespersonIndex > 0 && SelectedSalespersonIndex - 1 < _salespeople.Count) parts.Add($"salespersonId={_salespeople[SelectedSalespersonIndex - 1].Id}");
        // The search text is trimmed and escaped, so spaces or "&" can't break the query.
        if (!string.IsNullOrWhiteSpace(Search)) parts.Add("search=" + Uri.EscapeDataString(Search.Trim()));
        return "?" + string.Join("&", parts);
    }

    private static string Slug(string title)
    {
        // Every non-alphanumeric character becomes a dash, runs of dashes collapse to one, and the
        // ends are trimmed. For example, "Sales (Summary)" becomes "sales--summary-", then
        // "sales-summary-", then "sales-summary".
        var s = new string(title.Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : '-').ToArray());
        while (s.Contains("--")) s = s.Replace("--", "-");
        return s.Trim('-');
    }
}
