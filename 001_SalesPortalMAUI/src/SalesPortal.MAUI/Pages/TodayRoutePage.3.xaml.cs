/*
 * Code-behind for the daily route page: it binds a TodayRouteViewModel and turns its requests and
 * the page's UI events into navigation, prompts and alerts. The constructor installs two callbacks
 * on the view model: one opens the order-method choice, the other opens a customer ledger or, for
 * lead entries, shows an alert built from admin suggestions. The tap, import, refresh and toolbar
 * handlers pass their work to view-model methods. Data loads once at construction and again on
 * every navigation to the page.
 */
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class TodayRoutePage : ContentPage
{
    public TodayRoutePage(TodayRouteViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        vm.RequestShowOrderFormOptions = qs =>
        {
            // A missing shop name becomes an empty string before it is passed on.
            var shop = qs.shopName ?? string.Empty;
            var verified = qs.verified;
            var disableNew = qs.disableNew;
            CreateOrderPage.RequestMethodChoice(customerName: shop, verified: verified, disableNew: disableNew);
        };
        vm.RequestNavigateCustomerLedger = p =>
            _ = Dispatcher.DispatchAsync(async () =>
            {
                // Any failure in this callback is swallowed, so a bad navigation or suggestions
                // call shows nothing to the user.
                try
                {
                    if (string.IsNullOrWhiteSpace(p.id))
                        return;
                    // Entries not from leads go to the ledger page; values are escaped so a name
                    // like "A&B" becomes "A%26B" and can't split the query string.
                    if (!string.Equals(p.source, BusinessRulesService.RouteSourceLeads, StringComparison.Ordinal))
                    {
                        await Shell.Current.GoToAsync(
                            $"{nameof(CustomerLedgerPage)}?Id={Uri.EscapeDataString(p.id)}&Name={Uri.EscapeDataString(p.shopName ?? string.Empty)}&Source=route");
                        return;
                    }

                    var am = App.Services.GetRequiredService<IAdminManagementService>();
                    var sug = await am.GetAdminSuggestionsAsync();
                    // If no recommended lead has this id, lead is null and the alert shows "—",
                    // "Not in log yet" and the title "Route".
                    var lead = sug.RecommendedLeads.FirstOrDefault(l => l.Id == p.id);
                    var where = "Route";
                    // Both "Follow up" and "Next follow-up" are read from NextFollowUpOn, trimmed.
                    var follow = string.IsNullOrWhiteSpace(lead?.NextFollowUpOn)
                        ? "—"
                        : lead!.NextFollowUpOn!.Trim();
                    var last = lead?.LastVisitLogged == true ? "Recorded" : "Not in log yet";
                    var next = string.IsNullOrWhiteSpace(lead?.NextFollowUpOn)
                        ? "—"
                        : lead!.NextFollowUpOn!.Trim();
                    const string sep = "\n──────────\n";
                    var log = $"Source: {where}{sep}Follow up: {follow}{sep}Last visit: {last}{sep}Next follow-up: {next}";
                    await Dispatcher.DispatchAsync(() =>
                        Shell.Current.DisplayAlertAsync(lead?.Name ?? "Route", log, "OK"));
                }
                catch
                {
                    /* ignore */
                }
            });
        // Loading starts without being awaited; OnNavigatedTo loads again whenever the page is
        // shown.
        _ = vm.LoadAsync();
    }

    /// <summary>
    /// Resolves the view model from the app's service provider and reuses the main constructor's
    /// wiring.
    /// </summary>
    public TodayRoutePage()
        : this(App.Services.GetRequiredService<TodayRouteViewModel>())
    {
    }

    private async void OnTodayRouteRefreshInvoked(object? sender, EventArgs e) =>
        await ((TodayRouteViewModel)BindingContext).ExecuteRefreshPreserveScrollAsync();

    private async void OnShopCardTapped(object? sender, TappedEventArgs e)
    {
        if (BindingContext is not TodayRouteViewModel vm)
            return;
        // Acts only on a Border whose BindingContext is a RouteShopItem; other senders are
        // ignored.
        if (sender is not Border { BindingContext: RouteShopItem shop })
            return;
        await vm.OpenCustomerLedgerAsync(shop);
    }

    private async void OnImportMobileTapped(object? sender, EventArgs e)
    {
        if (BindingContext is not TodayRouteViewModel vm)
            return;
        var raw = await DisplayPromptAsync(
            "Import mobile numbers",
            "One per line, or separate with comma, semicolon, or pipe. Optional: shop name then \":\" then number (fills phone from Import only when Excel is idle).",
            "Import",
            "Cancel",
            placeholder: "Sample Shop: 700000001, 0300000002",
            maxLength: 50_000,
            keyboard: Keyboard.Text);
        // Cancel returns null and stops here; an empty entry is still passed to the import.
        if (raw is null)
            return;
        await vm.ImportMobileNumbersFromTextAsync(raw);
    }

    private async void OnMobileAccessToolbarClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TodayRouteViewModel vm)
            return;
        try
        {
            // Picked flags are checked in order (card, WhatsApp, share), so only the first true
            // one runs.
            var results = await MobileAccessPopup.PickMobileAccessOptionsAsync(BindingContext).ConfigureAwait(true);
            if (results.pickedOpenCard)
                await vm.ExecuteOpenMobileShopCardAsync();
            else if (results.pickedOpenWhatsApp)
                await vm.ExecuteOpenPrimaryWhatsAppAsync();
            else if (results.pickedShare)
                await vm.ExecuteShareShopSummaryAsync();
        }
        catch (Exception ex)
        {
            // Long exception messages are cut to their first 900 characters before display.
            await Dispatcher.DispatchAsync(() =>
                DisplayAlertAsync("Mobile", ex.Message.Length > 900 ? ex.Message[..900] : ex.Message, "OK"));
        }
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // The cast throws if BindingContext is no longer a TodayRouteViewModel.
        await ((TodayRouteViewModel)BindingContext).LoadAsync();
    }
}
