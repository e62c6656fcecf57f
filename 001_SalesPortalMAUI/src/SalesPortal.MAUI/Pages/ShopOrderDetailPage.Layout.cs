using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// One order of one shop. The page's XAML is not in the repository (ShopOrderDetailPage.cs holds the compiled
/// bindings it once produced); this lays out the pieces that survive: the order's lines
/// (CreateOrderLineTemplate), its amounts and actions (CreateOrderAmountsAndActions), the office's schedule box and
/// what happened at the door (CreateScheduleAndDoor) and its history (CreateAuditRowTemplate), under the shop and order
/// heading.
/// </summary>
public partial class ShopOrderDetailPage
{
    public ShopOrderDetailPage(ShopOrderDetailViewModel vm)
    {
        InitializeComponent();
        // Bindings built in InitializeComponent resolve once this context is set.
        BindingContext = vm;
    }

    /// <summary>The order is read each time the page shows, so an edit made meanwhile is on it.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((ShopOrderDetailViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// The resource indexer throws if "StringToBool" is missing from the application resources, so
    /// that key must exist before the page is built. The refresh spinner follows
    /// LoadCommand.IsRunning.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Order";
        SetDynamicResource(BackgroundColorProperty, "PageBg");
        var stringToBool = (IValueConverter)Application.Current!.Resources["StringToBool"];

        var shop = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        shop.SetBinding(Label.TextProperty, nameof(ShopOrderDetailViewModel.ShopName));
        var reference = new Label { FontSize = 13 };
        reference.SetBinding(Label.TextProperty, $"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.Reference)}");
        var status = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        status.SetBinding(Label.TextProperty, $"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.StatusLabel)}");
        status.SetBinding(Label.TextColorProperty, $"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.StatusColor)}");

        var saved = new Label { FontSize = 13 };
        saved.SetBinding(Label.TextProperty, nameof(ShopOrderDetailViewModel.JustSavedBanner));
        saved.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.JustSaved));
        saved.SetDynamicResource(Label.TextColorProperty, "Success");
        var message = new Label { FontSize = 13 };
        message.SetBinding(Label.TextProperty, nameof(ShopOrderDetailViewModel.Message));
        message.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShopOrderDetailViewModel.Message), converter: stringToBool));
        message.SetDynamicResource(Label.TextColorProperty, "Warning");

        var lines = new VerticalStackLayout();
        lines.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ShopOrderDetailViewModel.Items));
        BindableLayout.SetItemTemplate(lines, CreateOrderLineTemplate());

        var history = new VerticalStackLayout { Spacing = 8 };
        history.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.HasHistory));
        history.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ShopOrderDetailViewModel.History));
        BindableLayout.SetItemTemplate(history, CreateAuditRowTemplate());

        var refresh = new RefreshView
        {
            Content = new ScrollView
            {
                Content = new VerticalStackLayout
                {
                    Padding = new Thickness(12),
                    Spacing = 8,
                    Children = { shop, reference, status, saved, message, lines, CreateOrderAmountsAndActions(), CreateScheduleAndDoor(), history },
                },
            },
        };
        refresh.SetBinding(RefreshView.CommandProperty, nameof(ShopOrderDetailViewModel.LoadCommand));
        refresh.SetBinding(RefreshView.IsRefreshingProperty, $"{nameof(ShopOrderDetailViewModel.LoadCommand)}.IsRunning");
        Content = refresh;
    }

    /// <summary>
    /// The office's box that puts the order on a day's run with a delivery person, or moves its drop; and, once it is
    /// delivered, what the door made of it, with the way to correct the drop.
    /// </summary>
    private View CreateScheduleAndDoor()
    {
        // With no visibleWhen, the label is always shown. The format fills {0}: for example, 250
        // with "Still owed {0:N2}" shows "Still owed 250.00".
        Label Bound(string path, string? visibleWhen = null, string? format = null)
        {
            var label = new Label { FontSize = 13 };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            if (visibleWhen is not null) label.SetBinding(VisualElement.IsVisibleProperty, visibleWhen);
            return label;
        }
        // Each item is shown through Bound("."), so the item's own text form is what appears.
        VerticalStackLayout Listed(string items, string visibleWhen)
        {
            var list = new VerticalStackLayout();
            list.SetBinding(BindableLayout.ItemsSourceProperty, items);
            list.SetBinding(VisualElement.IsVisibleProperty, visibleWhen);
            BindableLayout.SetItemTemplate(list, new DataTemplate(() => Bound(".")));
            return list;
        }

        var date = new DatePicker();
        date.SetBinding(DatePicker.DateProperty, nameof(ShopOrderDetailViewModel.ScheduledDate));
        var driver = new Picker { Title = "Delivery person" };
        driver.SetBinding(Picker.ItemsSourceProperty, nameof(ShopOrderDetailViewModel.DriverNames));
        driver.SetBinding(Picker.SelectedIndexProperty, nameof(ShopOrderDetailViewModel.SelectedDriverIndex));
        var note = new Entry { Placeholder = "Note for the delivery person" };
        note.SetBinding(Entry.TextProperty, nameof(ShopOrderDetailViewModel.ScheduleNote));
        var save = new Button();
        save.SetBinding(Button.TextProperty, nameof(ShopOrderDetailViewModel.ScheduleActionLabel));
        save.SetBinding(Button.CommandProperty, nameof(ShopOrderDetailViewModel.SaveScheduleCommand));
        var moving = new VerticalStackLayout { Children = { date, driver, note, save } };
        // Only the inputs hide when the schedule cannot be edited. The status, failure and note
        // lines above stay visible.
        moving.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.CanEditSchedule));
        var failure = Bound(nameof(ShopOrderDetailViewModel.FailureReason), nameof(ShopOrderDetailViewModel.HasFailureReason), "Not delivered: {0}");
        failure.SetDynamicResource(Label.TextColorProperty, "Danger");
        var schedule = new VerticalStackLayout
        {
            Spacing = 4,
            Children =
            {
                new Label { Text = "Delivery", FontAttributes = FontAttributes.Bold },
                Bound(nameof(ShopOrderDetailViewModel.DeliveryStatusLabel)), failure,
                Bound(nameof(ShopOrderDetailViewModel.ExistingNoteLabel), nameof(ShopOrderDetailViewModel.HasExistingNote)), moving,
            },
        };
        // The whole box, including the inputs, is hidden unless CanSchedule is true.
        schedule.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.CanSchedule));

        var correct = new Button { Text = "Correct the drop" };
        correct.SetBinding(Button.CommandProperty, nameof(ShopOrderDetailViewModel.OpenDoorCommand));
        correct.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.CanCorrectDoor));
        var door = new VerticalStackLayout
        {
            Spacing = 4,
            Children =
            {
                new Label { Text = "At the door", FontAttributes = FontAttributes.Bold },
                Bound(nameof(ShopOrderDetailViewModel.DoorDeliveredLabel)),
                Listed(nameof(ShopOrderDetailViewModel.DoorReturnedLines), nameof(ShopOrderDetailViewModel.HasDoorReturns)),
                Listed(nameof(ShopOrderDetailViewModel.DoorPaymentLines), nameof(ShopOrderDetailViewModel.HasDoorPayments)),
                Bound("Door.CreditBooked", nameof(ShopOrderDetailViewModel.HasDoorCredit), "On credit {0:N2}"),
                Bound("Door.OfficeCollected", nameof(ShopOrderDetailViewModel.HasOfficeReceipts), "Received at the office {0:N2}"),
                Bound("Door.CreditedReturns", nameof(ShopOrderDetailViewModel.HasCreditedReturns), "Returns credited {0:N2}"),
                Bound("Door.StillOwed", format: "Still owed {0:N2}"), correct,
            },
        };
        // The "Door." paths read the view model's Door. StillOwed has no visibility flag, so it
        // shows whenever this box does.
        door.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.HasDoor));
        return new VerticalStackLayout { Spacing = 12, Children = { schedule, door } };
    }
}
