/*
 * Builds each listed page from the app's service container on the UI thread and checks that its
 * binding context is the expected view model. It then checks that each named element or list is
 * really on the page, showing the view model's own collection with an item template, and that
 * every listed command is bound by some button, gesture or templated item. Views walks the visual
 * tree and adds gesture recognizers and one item made from each list's template, so bindings
 * inside templates are found too.
 */
using System.Collections;
using System.Reflection;
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Pages;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Tests;

/// <summary>XAML loading: the first commit's pages, built from the app's services, hold what their code-behind uses.</summary>
[Collection(AppCollection.Name)]
public class PageTests(AppFixture app)
{
    /// <summary>
    /// Page, its view model, its lists ("XName=Member": the named element shows the view model's collection with an
    /// item template; "=Member": some list does; "XName": the element is on the page) and commands some button, tap
    /// or pull on the page or in a list's item template is bound to.
    /// </summary>
    public static TheoryData<Type, Type, string, string> Pages => new()
    {
        { typeof(AdminAttendancePage), typeof(AdminAttendanceViewModel), "=Rows", "PreviousDayCommand MarkRestPresentCommand" },
        { typeof(AdminHubPage), typeof(AdminHubViewModel), "", "OpenStaffCommand OpenVehiclesCommand" },
        { typeof(AdminProductEditPage), typeof(AdminProductEditViewModel), "=Packs =UnitSuggestions", "SaveCommand UseUnitCommand" },
        { typeof(AdminRouteShopsPage), typeof(AdminRouteShopsViewModel), "=OnBeat =Available", "AddShopCommand RemoveShopCommand" },
        { typeof(AdminShopEditPage), typeof(AdminShopEditViewModel), "", "SaveCommand CancelCommand" },
        { typeof(AdminShopsPage), typeof(AdminShopsViewModel), "=Shops", "ApproveCommand AddShopCommand" },
        { typeof(AdminStaffActivityPage), typeof(AdminStaffActivityViewModel), "=Timeline", "SetDaysCommand OpenMapCommand" },
        { typeof(AdminStaffEditPage), typeof(AdminStaffEditViewModel), "=RoleLabels", "SaveCommand CancelCommand" },
        { typeof(AdminTrackingPage), typeof(AdminTrackingViewModel), "=Staff", "SaveCommand SelectAllCommand" },
        { typeof(AdminUserPermissionsPage), typeof(AdminUserPermissionsViewModel), "=Groups", "SaveCommand OpenRoleCommand" },
        { typeof(CollectionsPage), typeof(CollectionsViewModel), "RowList=Rows =ByCollector", "SettleCommand NextDayCommand" },
        { typeof(DeliveredDropPage), typeof(DeliveredDropViewModel), "LineList=Lines", "SaveCorrectionCommand StartCorrectionCommand" },
        { typeof(DeliveriesPage), typeof(DeliveriesViewModel), "DropList=Drops", "OpenDropCommand ShowRoundCommand" },
        { typeof(DeliveryDetailPage), typeof(DeliveryDetailViewModel), "LineList=Lines", "MarkDeliveredCommand ConfirmFailureCommand" },
        { typeof(FieldMapPage), typeof(FieldMapViewModel), "MapView StopList=Stops", "SelectStopCommand NavigateCommand" },
        { typeof(FieldShopsPage), typeof(FieldShopsViewModel), "AllShopList=Shops", "OpenShopCommand LogNoSaleCommand" },
        { typeof(LoginPage), typeof(LoginViewModel), "", "LoginCommand GoToForgotPasswordCommand" },
        { typeof(ManagerBoardPage), typeof(ManagerBoardViewModel), "BoardList=Rows", "OpenRowCommand NextDayCommand" },
        { typeof(NewShopPage), typeof(NewShopViewModel), "", "SaveCommand" },
        { typeof(OrderBookPage), typeof(OrderBookViewModel), "OrderList=Orders", "OpenOrderCommand OpenShopCommand" },
        { typeof(OrderEditPage), typeof(OrderEditViewModel), "=Lines", "RemoveLineCommand SelectProductCommand" },
        { typeof(OrderEntryPage), typeof(OrderEntryViewModel), "LineList=Lines", "RemoveLineCommand SaveOrderCommand" },
        { typeof(ReportViewPage), typeof(ReportViewModel), "=Summary =Rows", "LoadCommand DownloadPdfCommand" },
        { typeof(ReportsHubPage), typeof(ReportsHubViewModel), "=Reports", "OpenCommand" },
        { typeof(ReturnsListPage), typeof(ReturnsListViewModel), "ReturnList=Returns", "OpenShopCommand LoadCommand" },
        { typeof(ShopOrderDetailPage), typeof(ShopOrderDetailViewModel), "=Items =History", "EditOrderCommand RecordPaymentCommand" },
        { typeof(ShopPaymentPage), typeof(ShopPaymentViewModel), "=Receipts", "SaveCommand ReverseCommand" },
        { typeof(ShopSettlePage), typeof(ShopSettleViewModel), "InvoiceList=OpenInvoices WriteOffList=WriteOffs", "SettleInvoiceCommand ReverseCommand" },
        { typeof(TodayRoutePage), typeof(TodayRouteViewModel), "ShopList=Shops", "OpenShopCommand RegisterShopCommand" },
    };

    [Theory]
    [MemberData(nameof(Pages))]
    public Task A_page_from_the_apps_services_holds_its_named_elements_bound_to_its_view_model(
        Type pageType, Type modelType, string lists, string commands) => UiThread.InvokeAsync(() =>
    {
        // A page resolved this way gets its view model from the same container.
        var page = (Page)app.App.Services.GetRequiredService(pageType);
        var model = page.BindingContext;
        Assert.IsType(modelType, model);
        var shown = Views(page).ToList();
        // Reads a public property of the view model by name.
        object? Member(string name) => modelType.GetProperty(name)!.GetValue(model);

        foreach (var entry in lists.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // An entry splits at '=' into name and member; with no '=' it is a name only.
            // Examples: "MapView" gives ("MapView", ""), "=Rows" gives ("", "Rows").
            var (name, member) = entry.Split('=') is [var n, var m] ? (n, m) : (entry, "");
            // A name-only entry has no collection, so items stays null and only presence is
            // checked.
            var items = member.Length > 0 ? Assert.IsAssignableFrom<IEnumerable>(Member(member)) : null;
            // A named element is read from its field on the page class, public or not; an unnamed
            // list is the first walked view whose items source is that very collection object.
            var view = name.Length > 0
                ? pageType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page)
                : shown.FirstOrDefault(v => ReferenceEquals(ItemsOf(v), items));
            // The element must also be among the views walked from the page, not merely a field
            // holding some view.
            Assert.True(view is BindableObject on && shown.Contains(on), $"{entry} is not on the page");
            if (items is null) continue;
            Assert.Same(items, ItemsOf((BindableObject)view));
            // Pickers are exempt from the template check, as they show items without a data
            // template.
            Assert.True(view is Picker || TemplateOf((BindableObject)view) is not null, $"{entry} has no item template");
        }
        // A command counts as bound when some walked view's Command property holds the same object
        // the view model exposes.
        foreach (var command in commands.Split(' '))
            Assert.True(shown.Any(v => Equals(v.GetType().GetProperty("Command")?.GetValue(v), Member(command))), $"nothing is bound to {command}");
    });

    /// <summary>
    /// Lists and pickers give their ItemsSource; any other view gives its bindable-layout source,
    /// null when it has none.
    /// </summary>
    private static IEnumerable? ItemsOf(BindableObject view) => view switch
    {
        ItemsView list => list.ItemsSource,
        Picker picker => picker.ItemsSource,
        _ => BindableLayout.GetItemsSource(view),
    };

    private static DataTemplate? TemplateOf(BindableObject view) =>
        view is ItemsView list ? list.ItemTemplate : BindableLayout.GetItemTemplate(view);

    /// <summary>Everything on the page with its gestures, and an item made from each list's template inside that list.</summary>
    private static IEnumerable<BindableObject> Views(Element root)
    {
        // Depth first: each child, then its gestures, then its subtree, then one item built from
        // its template when it is a list.
        foreach (var child in root.VisualChildren())
        {
            yield return child;
            if (child is View view)
                foreach (var gesture in view.GestureRecognizers.OfType<BindableObject>()) yield return gesture;
            foreach (var below in Views(child)) yield return below;
            // Pickers are left out here, and so is any view whose template does not produce a
            // View.
            if (child is not Picker && ItemsOf(child) is not null && TemplateOf(child)?.CreateContent() is View item)
            {
                // Parenting the item to its list places it under that list in the element tree
                // before its gestures and subtree are walked.
                item.Parent = child;
                yield return item;
                foreach (var gesture in item.GestureRecognizers.OfType<BindableObject>()) yield return gesture;
                foreach (var below in Views(item)) yield return below;
            }
        }
    }
}
