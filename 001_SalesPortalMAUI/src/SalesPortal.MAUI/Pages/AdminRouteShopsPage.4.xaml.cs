using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Models;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
namespace SalesPortal.MAUI.Pages;

[QueryProperty(nameof(Beat), "Beat")]
public partial class AdminRouteShopsPage : ContentPage
{
    private BeatLineSummary? _beat;
    public BeatLineSummary? Beat
    {
        get => _beat;
        set
        {
            _beat = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsAssigned));
            OnPropertyChanged(nameof(AssignedBySummary));
            _loadShops();
        }
    }

    public bool IsAssigned => _beat?.SalesmanId is { } x && x != 0;
    public string? AssignedBySummary => _beat?.AssignedBySalesmanName;

    public ObservableCollection<BeatShop> Shops { get; } = new();
    public IAsyncRelayCommand RefreshCommand { get; }

    /// <summary>Toggles per-row selection on or off so a multi-row delete can be issued.</summary>
    public IRelayCommand SelectModeCommand { get; }

    /// <summary>Re-runs the AI sort over the visible list, if the model is enabled.</summary>
    public IAsyncRelayCommand AutoSortCommand { get; }

    /// <summary>Ticks every shop in the list in one shot — used by the leads panel "Check All" button.</summary>
    public IRelayCommand CheckAllCommand { get; }

    private readonly BeatService _beatService;
    private readonly SmartDataSaver _smartDataSaver;

    public AdminRouteShopsPage(BeatService beatService)
    {
        InitializeComponent();
        BindingContext = this;
        _beatService = beatService;
        RefreshCommand = new AsyncRelayCommand(() => _loadShopsAsync());
        SelectModeCommand = new RelayCommand(() =>
        {
            IsSelectMode = !IsSelectMode;
            if (!IsSelectMode)
            {
                foreach (var shop in Shops) shop.IsSelected = false;
            }
            OnPropertyChanged(nameof(SelectedCount));
            OnPropertyChanged(nameof(DeleteSelectedCommand));
        });
        AutoSortCommand = new AsyncRelayCommand(_autoSortShopsAsync);
        CheckAllCommand = new RelayCommand(() =>
        {
            foreach (var shop in Shops) shop.IsSelected = true;
            OnPropertyChanged(nameof(SelectedCount));
        });
        _smartDataSaver = new SmartDataSaver();
    }

    private async Task _loadShopsAsync()
    {
        if (Beat == null) return;
        try
        {
            await _loadShopsCoreAsync(forceRefresh: false);
        }
        catch (Exception ex)
        {
            await _showErrorAsync($"Could not load the shop list.\n\nDetail: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Pull-to-refresh handler. Shows a spinner until the API round-trip
    /// completes. On failure we surface the reason in the same place the
    /// initial load shows it, so the user can copy the detail when
    /// reporting a problem.
    /// </summary>
    private async Task _forceRefreshAsync(object? sender, EventArgs? e)
    {
        try
        {
            if (sender is RefreshView rv) rv.IsRefreshing = true;
            await _loadShopsCoreAsync(forceRefresh: true);
        }
        catch (Exception ex)
        {
            await _showErrorAsync($"Refresh failed.\n\nDetail: {ex.GetType().Name}: {ex.Message}");
        }
        finally
        {
            if (sender is RefreshView rv) rv.IsRefreshing = false;
        }
    }

    /// <summary>
    /// Loads the shop list. If the beat is assigned, any prompt
    /// listening for new shops gets started in the background first
    /// (fire-and-forget) so the admin doesn't have to wait for the
    /// 60-second prompt probe before the existing list shows up.
    /// </summary>
    private async Task _loadShopsCoreAsync(bool forceRefresh)
    {
        if (Beat == null)
        {
            _leadsRoute = false;
            await MainThread.InvokeOnMainThreadAsync(ApplyEmptyStateText);
            return;
        }

        // Fire the new-shop listen off on its own. It already saves the
        // result to its own cache for the next page visit, so the user
        // doesn't need to await it before we render the loaded list.
        if (IsAssigned)
        {
            _ = _fetchNewShopsInBackground(Beat.Id);
        }

        var response = await _beatService.GetBeatShopsAsync(
            Beat.Id,
            forceRefresh: forceRefresh,
            includeLeads: false,
            includeInactive: true);
        _leadsRoute = response.LeadsRoute;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            ApplyEmptyStateText();
            Shops.Clear();
            foreach (var shop in response.Shops ?? new List<BeatShop>())
            {
                Shops.Add(shop);
            }
        });
    }

    private async Task _autoSortShopsAsync()
    {
        if (Beat == null) return;
        var status = await _beatService.GetBeatLlmStatusAsync();
        if (status == null || !status.Enabled)
        {
            await DialogService.ShowAlertAsync(
                "AI sort is off",
                "The AI sort feature is currently turned off on the server. " +
                "Ask an admin to switch it on in the portal's AI settings page, then try again.",
                "OK");
            return;
        }

        try
        {
            var sorted = await _beatService.AutoSortBeatShopsAsync(Beat.Id);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Shops.Clear();
                foreach (var shop in sorted)
                {
                    Shops.Add(shop);
                }
            });
        }
        catch (Exception ex)
        {
            await _showErrorAsync(ex.Message);
        }
    }

    private async Task _showErrorAsync(string message)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            if (_errorBox == null || _errorLabel == null) return;
            _errorLabel.Text = message;
            _errorBox.IsVisible = true;
        });
    }

    private void _clearError()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_errorBox != null) _errorBox.IsVisible = false;
        });
    }

    protected override bool OnBackButtonPressed()
    {
        Shell.Current.GoToAsync("..");
        return true;
    }

    /// <summary>
    /// Sets the empty-state copy that matches whether this is a leads
    /// route (not yet sorted by a salesman) or a normal assigned beat
    /// (just no shops linked yet).
    /// </summary>
    private void ApplyEmptyStateText()
    {
        if (EmptyStateLabel != null)
        {
            if (_leadsRoute)
            {
                EmptyStateLabel.Text = "New shops will appear here when a salesman logs one in.";
            }
            else if (IsAssigned)
            {
                EmptyStateLabel.Text = "No shops linked to this route yet.";
            }
            else
            {
                EmptyStateLabel.Text = "This route isn't assigned to anyone yet.";
            }
        }
        if (EmptyStateHint != null)
        {
            EmptyStateHint.IsVisible = _leadsRoute;
        }
    }

    private const int _pageSize = 25;
    private int _currentPage;
    private List<BeatShop> _allShops = new();
    private SearchBar? _searchBar;
    private CollectionView? _shopsView;
    private Microsoft.Maui.Controls.Button? _prevButton;
    private Microsoft.Maui.Controls.Button? _nextButton;
    private Microsoft.Maui.Controls.Border? _errorBox;
    private Microsoft.Maui.Controls.Label? _errorLabel;
    private bool _leadsRoute;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        // Push latest state to server first so the admin can see
        // live data (e.g. a new shop a salesman just logged from
        // another device on the same beat). The smart saver skips
        // the round-trip when there's nothing flagged on this
        // device, and silently swallows transient errors so the
        // page always loads cached data below.
        try
        {
            await _smartDataSaver.TrySavePendingChangesAsync();
        }
        catch
        {
            // Page must always load; sync will retry later.
        }
        
        await _loadShopsAsync();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        
        // Get references to UI elements after handler is created
        _searchBar = SearchBar;
        _shopsView = ShopsView;
        _prevButton = PrevButton;
        _nextButton = NextButton;
        _errorBox = ErrorBox;
        _errorLabel = ErrorLabel;

        if (_shopsView != null)
            _shopsView.ItemTemplate ??= CreateShopRowTemplate();
    }

    /// <summary>
    /// Row layout for one shop: its name, its address (shown only when
    /// the shop has one) and a button that opens the shop's details.
    /// </summary>
    private DataTemplate CreateShopRowTemplate() => new DataTemplate(() =>
    {
        var nameLabel = new Microsoft.Maui.Controls.Label();
        nameLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(BeatShop.ShopName));

        var addressLabel = new Microsoft.Maui.Controls.Label();
        addressLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(BeatShop.Address));
        addressLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(BeatShop.HasAddress));

        var detailsButton = new Microsoft.Maui.Controls.Button();
        detailsButton.SetBinding(Microsoft.Maui.Controls.Button.CommandParameterProperty, ".");
        detailsButton.Clicked += OnShopDetailsTapped;

        return new VerticalStackLayout
        {
            Children = { nameLabel, addressLabel, detailsButton }
        };
    });

    private void ApplySearch()
    {
        if (_searchBar == null || _shopsView == null)
            return;
            
        var query = _searchBar.Text?.Trim() ?? string.Empty;
        var filtered = string.IsNullOrEmpty(query)
            ? _allShops
            : _allShops.Where(s =>
                (s.ShopName ?? string.Empty).Contains(query, StringComparison.OrdinalIgnoreCase) ||
                (s.Address ?? string.Empty)!.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();

        Shops.Clear();
        foreach (var shop in filtered)
            Shops.Add(shop);
        _currentPage = 0;
        ApplyPage();
        UpdateEmptyState();
    }

    private void ApplyPage()
    {
        if (_shopsView == null || _prevButton == null || _nextButton == null)
            return;
            
        var totalPages = Math.Max(1, (int)Math.Ceiling(Shops.Count / (double)_pageSize));
        if (_currentPage >= totalPages) _currentPage = totalPages - 1;
        if (_currentPage < 0) _currentPage = 0;

        var pageItems = Shops.Skip(_currentPage * _pageSize).Take(_pageSize).ToList();
        _shopsView.ItemsSource = pageItems;
        _prevButton.IsEnabled = _currentPage > 0;
        _nextButton.IsEnabled = _currentPage < totalPages - 1;
    }

    private void OnDeleteTapped(object sender, EventArgs e)
    {
        if (sender is Microsoft.Maui.Controls.Button btn)
        {
            if (btn.CommandParameter is BeatShop shop)
            {
                DeleteShopCommand(shop);
            }
        }
    }

    private void OnShopDetailsTapped(object? sender, EventArgs e)
    {
        if (sender is not Microsoft.Maui.Controls.Button btn) return;
        if (btn.CommandParameter is not BeatShop shop) return;
        if (Beat == null) return;

        // Pull a status snapshot for the leads panel — only used when
        // the parent route is a leads shortlist (otherwise the caller
        // shouldn't have routed here in the first place).
        var summaryLeadTotal = _leadsRoute ? Beat.LeadTotal : 0;
        var summaryLeadVisited = _leadsRoute ? Beat.LeadVisited : 0;
        // Server counts customer_leads only here; record_visit adds a
        // customers row only when lead_id is missing, so add both for
        // the header line (via LeadLifecycleHint on the destination page).
        var summaryLeadConverted = _leadsRoute
            ? Beat.LeadConverted + Beat.CustomersRecordedToday
            : 0;

        Shell.Current.GoToAsync(
            nameof(ShopDetailPage),
            new System.Collections.Generic.Dictionary<string, object?>
            {
                ["Shop"] = shop,
                ["IsLeadsRoute"] = _leadsRoute,
                ["LeadTotal"] = summaryLeadTotal,
                ["LeadVisited"] = summaryLeadVisited,
                ["LeadConverted"] = summaryLeadConverted,
                ["PreselectLeadToken"] = string.Empty,
            });
    }

    /// <summary>
    /// Runs the leads status-overlay fetch in the background and
    /// merges the visited / skipped chips into the open list once
    /// the call lands. Inactive leads (already converted, or skipped)
    /// stay in the list but get a tinted appearance via the row's
    /// IsInactive binding so the admin can still tap one in for
    /// details.
    /// </summary>
    private async Task _loadLeadStatusesAsync(string routeId, DateTime date)
    {
        try
        {
            var summary = await _beatService.GetLeadsRouteSummaryAsync(routeId, date);
            if (summary.Status != "ok" || summary.Leads.Count == 0) return;

            var byToken = new Dictionary<string, BeatShop>(StringComparer.Ordinal);
            foreach (var shop in Shops)
            {
                if (!string.IsNullOrEmpty(shop.LeadToken)) byToken[shop.LeadToken] = shop;
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                foreach (var ls in summary.Leads)
                {
                    if (!byToken.TryGetValue(ls.LeadToken, out var shop)) continue;
                    shop.LeadVisitStatus          = ls.Status;
                    shop.LeadVisitedAtDisplayUtc  = ls.VisitedAtDisplayUtc;
                    shop.LeadVisitedByName        = ls.VisitedByName;
                    shop.LeadSkipReason           = ls.SkipReason;
                    shop.LeadVisitData            = ls.VisitData;
                }
            });
        }
        catch
        {
            // The status overlay is best-effort — leave the existing
            // shop list untouched on failure.
        }
    }
}
