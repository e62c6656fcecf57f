using CommunityToolkit.Maui.Views;
using SalesPortal.Core.Hierarchy;
using SalesPortal.Core.Locations;
using SalesPortal.Core.Ordering;
using SalesPortal.Core.Routes;
using SalesPortal.Core.Visits;
using SalesPortal.MAUI.Responsive;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Admin-only management surface for live shops.
/// The table on big screens is for scanning and for bulk edits (edit the
/// phone, GST, and credit limit of many shops in a few minutes); the card
/// list on phones carries the same facts for one-at-a-time review. Editing
/// happens in a bottom sheet, kept in step with the web client and with
/// shop registration (both go through <see cref="IShopService.UpdateShopAsync"/>).
/// </summary>
public partial class AdminShopsPage : ContentPage
{
    public AdminShopsPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<AdminStaffViewModel>();
        // Set after InitializeComponent, so this replaces any entry under the same key that the
        // XAML defined.
        Resources["ShopRowTemplate"] = BuildShopRowTemplate();
    }

    private AdminStaffViewModel Vm => (AdminStaffViewModel)BindingContext;

    // Row layout for each shop: identity, status, tax, verification, note,
    // location, balance, closure facts, routes and the row's actions.
    private DataTemplate BuildShopRowTemplate() => new(() =>
    {
        // With no visibleWhen, the label stays visible whatever the row's state.
        Label Bound(string path, string? visibleWhen = null)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            if (visibleWhen is not null) label.SetBinding(IsVisibleProperty, visibleWhen);
            return label;
        }

        Button Action(string text, EventHandler handler)
        {
            var button = new Button { Text = text };
            // The handlers read the button's BindingContext rather than this parameter, and
            // ResolveRow turns anything that isn't a ShopInsightRow into a no-op.
            button.SetBinding(Button.CommandParameterProperty, ".");
            button.Clicked += handler;
            return button;
        }

        Label Tappable(string text, string visibleWhen)
        {
            var label = new Label { Text = text };
            label.SetBinding(IsVisibleProperty, visibleWhen);
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            tap.Tapped += OnRowTapped;
            label.GestureRecognizers.Add(tap);
            return label;
        }

        var rowTap = new TapGestureRecognizer();
        rowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        rowTap.Tapped += OnRowTapped;

        // TwoWay: typing here writes back to the bound row's property directly rather than going
        // through the edit sheet.
        var name = new Entry { Placeholder = "Shop name" };
        name.SetBinding(Entry.TextProperty, nameof(AdminShopRow.ShopName), BindingMode.TwoWay);

        var status = Bound(nameof(AdminShopRow.EffectiveStatusLabel));
        status.SetBinding(Label.TextColorProperty, nameof(AdminShopRow.EffectiveStatusColor));

        var subtitle = Bound(nameof(AdminShopRow.Subtitle));
        subtitle.SetBinding(ToolTipProperties.TextProperty, nameof(AdminShopRow.Subtitle));

        var provenance = Bound(nameof(AdminShopRow.Provenance));
        var gst = Bound(nameof(AdminShopRow.GstLabel), nameof(AdminShopRow.HasGstNumber));

        var verified = new CheckBox();
        verified.SetBinding(CheckBox.IsCheckedProperty, nameof(AdminShopRow.IsVerified), BindingMode.TwoWay);

        var note = Bound(nameof(AdminShopRow.NoteToShow), nameof(AdminShopRow.HasNote));
        var mapped = Tappable("📍 Mapped", nameof(AdminShopRow.HasLocation));
        var unmapped = Tappable("Not mapped", nameof(AdminShopRow.HasNoLocation));

        // Also TwoWay. The numeric keyboard only shapes input and doesn't reject non-numeric text.
        var outstanding = new Entry { Keyboard = Keyboard.Numeric };
        outstanding.SetBinding(Entry.TextProperty, nameof(AdminShopRow.Outstanding), BindingMode.TwoWay);

        var closure = Bound(nameof(AdminShopRow.ClosureLine), nameof(AdminShopRow.HasClosureLine));
        var closedOwing = Bound(nameof(AdminShopRow.ClosedOwingLine), nameof(AdminShopRow.HasClosedOwingLine));
        var routes = Bound(nameof(AdminShopRow.RoutesLabel));

        var openBadge = new Label { Text = "Open" };
        openBadge.SetBinding(IsVisibleProperty, nameof(AdminShopRow.IsOpen));
        var offBeatBadge = new Label { Text = "Off beat" };
        offBeatBadge.SetBinding(IsVisibleProperty, nameof(AdminShopRow.IsOffBeat));

        // Phone, GST and Credit all open the same edit sheet as Edit does.
        var tableActions = new HorizontalStackLayout
        {
            Spacing = 6,
            Children =
            {
                Action("Edit", OnEditClicked),
                Action("Phone", OnEditClicked),
                Action("GST", OnEditClicked),
                Action("Credit", OnEditClicked),
                Action("Routes", OnRoutesClicked),
            },
        };
        tableActions.SetBinding(IsVisibleProperty, nameof(AdminShopRow.CanDecide));

        var cardActions = new HorizontalStackLayout
        {
            Spacing = 6,
            Children =
            {
                Action("Edit", OnEditClicked),
                Action("Routes", OnRoutesClicked),
            },
        };
        cardActions.SetBinding(IsVisibleProperty, nameof(AdminShopRow.CanDecide));

        var close = Action("Close shop", OnCloseShopClicked);
        close.SetBinding(IsVisibleProperty, nameof(AdminShopRow.CanClose));

        var closedBadge = new Label { Text = "Closed" };
        closedBadge.SetBinding(IsVisibleProperty, nameof(AdminShopRow.IsClosed));

        var root = new VerticalStackLayout
        {
            Spacing = 4,
            Padding = 8,
            Children =
            {
                name, status, subtitle, provenance, gst, verified, note,
                mapped, unmapped, outstanding, closure, closedOwing, routes,
                openBadge, offBeatBadge, tableActions, cardActions, close, closedBadge,
            },
        };
        // A tap anywhere on the card opens the editor, the same as the Mapped/Not mapped labels.
        root.GestureRecognizers.Add(rowTap);
        return root;
    });

    /// <summary>
    /// Runs on every appearance, so returning to the page always reloads the list.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // When signed out nothing loads and the loading panel is never shown.
        if (!Vm.IsSignedIn) return;
        try
        {
            LoadingPanel.IsVisible = true;

            // Mirror the web client's AdminShopsTab: everything hangs off the
            // user row. A fetch that comes back without user ids is most often
            // an RLS denial rather than an empty org, so say that plainly.
            var accountsTask = Vm.Data.GetUserAccountsAsync();
            var shopsTask = Vm.Data.GetLiveShopsAsync();
            var areasTask = Vm.Data.GetAreasAsync();
            var visitsTask = Vm.Data.GetVisitsAsync();
            var routesTask = Vm.Data.GetRoutesAsync();
            // If any fetch throws, WhenAll rethrows into the catch below. The awaits that follow
            // only unwrap results that have already completed.
            await Task.WhenAll(accountsTask, shopsTask, areasTask, visitsTask, routesTask);

            var accounts = await accountsTask;
            var shops = await shopsTask;
            var areas = await areasTask;
            var visits = await visitsTask;
            var routes = await routesTask;

            // Only an empty accounts list stops the load. Empty shops, areas, visits or routes
            // still assemble. Returning here skips SetShops, so the previous list stays on screen.
            if (accounts.Count == 0)
            {
                await ProblemSheet.ShowAsync(this,
                    "No staff accounts came back",
                    "RLS likely denied the users read. Check that you're signed in as an admin or master admin and that your auth header was forwarded.");
                return;
            }

            Vm.SetShops(ShopInsights.Assemble(shops, accounts, areas, visits: visits, salesmanRoutes: routes));
        }
        catch (Exception ex)
        {
            await ProblemSheet.ShowAsync(this, "Couldn't load the shops", ex.Message);
            // The finally block still hides the loading panel on this path.
            return;
        }
        finally
        {
            LoadingPanel.IsVisible = false;
        }
    }

    private async void OnRefresh(object? sender, EventArgs e) => await LoadAsync();

    private async void OnRowTapped(object? sender, TappedEventArgs e)
    {
        if (ResolveRow(e.Parameter) is { } row) await EditAsync(row);
    }

    private async void OnEditClicked(object? sender, EventArgs e)
    {
        if (ResolveRow((sender as Button)?.BindingContext) is { } row) await EditAsync(row);
    }

    // Choose-and-seed the salesman's routes (modelled on the web editor). A
    // parent shop's routes live on every outlet, so the sheet can only open on
    // one of them.
    private async void OnRoutesClicked(object? sender, EventArgs e)
    {
        if (ResolveRow((sender as Button)?.BindingContext) is not { } row) return;
        // Non-outlets only get the explanation and never open the routes sheet.
        if (!row.IsOutlet)
        {
            await ProblemSheet.ShowAsync(this, "Routes are set on each outlet",
                $"{row.DisplayName} runs every outlet it owns under the same routes. "
                + "Open an outlet nested under it and set the routes once there.");
            return;
        }
        // An outlet without a KitchenId is ignored without any message.
        if (!row.KitchenId.HasValue) return;

        await ShopRoutesPanel.LoadAsync(row);
    }

    private async void OnRoutesSave(object? sender, EventArgs e)
    {
        if (ShopRoutesPanel.Target is not { } row || !row.KitchenId.HasValue) return;

        // Captured before CloseSheet, so the write uses the selection as it stood when Save was
        // pressed.
        var selected = ShopRoutesPanel.CheckedAreaIds;
        ShopRoutesPanel.RoutesError = null;

        // Offload the set-based write. Progress is already live on the cards
        // (today's kitchen route, outstanding total) via the new-visit and
        // new-order events, so this close just stops being a silent wait.
        this.CloseSheet(ShopRoutesPanel);

        try
        {
            await HapticService.TriggerAsync();
            // The sheet is already closed, so a failure here surfaces only through the toast. The
            // list reloads only on success.
            await Vm.Data.SyncShopRoutesAsync(row.KitchenId.Value, selected);
            await ToastService.ShowAsync($"Routes saved for {row.DisplayName}");
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ToastService.ShowProblem($"Couldn't save routes for {row.DisplayName}", ex.Message);
        }
    }

    // Close a shop for good (PRD): its orders, visits and location are removed
    // and the row vanishes from live lists. Irreversible, so it asks first and
    // names every data set going with it.
    private async void OnCloseShopClicked(object? sender, EventArgs e)
    {
        // Already-closed rows are ignored, so a second tap can't start another close.
        if (ResolveRow((sender as Button)?.BindingContext) is not { } row || row.IsClosed) return;

        var confirmed = await this.ShowPopupAsync<bool>(new ConfirmationPanel(
            $"Close {row.DisplayName}?",
            $"Outstanding {row.OutstandingText} is cleared, all its orders, visits and the location pin are removed, and the shop disappears from the admin view and the salesman's app. Its order and visit records are kept for reporting. This can't be undone.",
            "Close shop",
            kind: HandoffActionKind.Danger));
        // Only an explicit true proceeds. Any other popup result leaves the shop untouched.
        if (confirmed is not true) return;

        try
        {
            await HapticService.TriggerAsync();
            await Vm.Data.CloseShopAsync(row);
            await ToastService.ShowAsync($"{row.DisplayName} closed");
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ToastService.ShowProblem($"Couldn't close {row.DisplayName}", ex.Message);
        }
    }

    /// <summary>
    /// Any parameter that isn't a ShopInsightRow, including null, yields null, and every caller
    /// then does nothing.
    /// </summary>
    private static ShopInsightRow? ResolveRow(object? parameter) => parameter switch
    {
        ShopInsightRow row => row,
        _ => null,
    };

    private async Task EditAsync(ShopInsightRow row)
    {
        // Outlets share the parent's location, so pinning one on the map would
        // silently overwrite its siblings. Map the parent instead; phone, GST
        // and credit limit can still be edited on any row.
        bool canEditLocation = !row.IsOutlet;

        ShopEditPanel.SetTitle($"Edit {row.DisplayName}");
        ShopEditPanel.SetRow(row);
        // The location is loaded only for non-outlets. Outlets still get the title and row, so
        // their other fields stay editable.
        if (canEditLocation) await ShopEditPanel.LoadLocationAsync(row);

        if (!canEditLocation)
        {
            await ProblemSheet.ShowAsync(this, "This is an outlet of a parent shop",
                $"{row.DisplayName} is {row.ParentName}'s outlet, so it shares the parent's location and can't be pinned here. "
                + "Map the 📍 parent shop(s) instead; outlets and their cloud kitchens all line up with it.");
        }
    }

    // Save the shop's details (and, when mapped, its location) in one write,
    // re-read the list and confirm. A failed save keeps the panel open so
    // nothing typed is lost. The panel is cancellable, so it's bound to a
    // local before closing and the identity/location guards are rechecked
    // after the close.
    private async void OnShopEditSave(object? sender, EventArgs e)
    {
        // Holding the sheet in a local keeps Target, the pin and CanEditLocation readable after
        // the close below.
        var panel = ShopEditPanel;
        if (panel.Target is not { } row) return;

        var edit = panel.BuildEdit();
        // Trimmed, so a whitespace-only name counts as empty. The name is checked only when Rename
        // is on.
        string name = panel.ShopNameText.Trim();
        bool renamed = panel.Rename;
        if (renamed && name.Length == 0) { panel.Error = "Enter the shop name."; return; }
        if (renamed && row.IsCloudKitchen && !panel.ConfirmRename) { panel.Error = "Tick the confirmation to rename a cloud kitchen."; return; }
        // These checks return before CloseSheet, so the sheet stays open with the error showing
        // and nothing is written.
        if (!edit.PhoneValid) { panel.Error = "The phone number must be exactly 10 digits or able to be blank."; return; }

        // Offload the write (and the map re-pin that follows): close now and
        // say how it went, via the write's own success/failure path. The
        // sheet still validated first, so only real write results reach the
        // toast.
        this.CloseSheet(panel);

        try
        {
            await HapticService.TriggerAsync();
            await Vm.Data.UpdateShopAsync(row, edit);
            await LoadAsync();

            // The geotag is written only when a point was pinned, location editing was allowed,
            // and LocationPolicy yields a fix. Otherwise only the details are saved.
            if (panel.PinnedPoint is { } point && panel.CanEditLocation
                && LocationPolicy.ResolveReliableFix(point.Latitude, point.Longitude) is { } geotag)
            {
                // The shop is re-read by id after the update. If it's no longer in the live list,
                // the geotag step is skipped without a message.
                var freshShops = await Vm.Data.GetLiveShopsAsync();
                if (freshShops.FirstOrDefault(s => s.Id == row.ShopId) is { } shop)
                    await Vm.Data.SetShopGeotagAsync(shop, geotag);
                // A second reload makes the new pin show on the list.
                await LoadAsync();
            }

            // A throw from the geotag step lands in the catch after UpdateShopAsync has already
            // completed, so the failure toast can follow a saved details write.
            await ToastService.ShowAsync(renamed
                ? $"Saved. It's now {name}"
                : $"Saved changes to {row.DisplayName}");
        }
        catch (Exception ex)
        {
            ToastService.ShowProblem($"Couldn't save {row.DisplayName}", ex.Message);
        }
    }
}
