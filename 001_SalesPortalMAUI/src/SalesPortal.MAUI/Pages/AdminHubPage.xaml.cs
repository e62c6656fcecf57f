using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace SalesPortal.MAUI.Pages;

/// <summary>The admin's "Manage" tab — a list of back-office areas rather than a dashboard of their own.</summary>
public partial class AdminHubPage : ContentPage
{
    public AdminHubPage(ViewModels.AdminHubViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>The doors shown depend on who is signed in and what their tenant has on.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((ViewModels.AdminHubViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        Title = "Manage";
        SetDynamicResource(BackgroundColorProperty, "PageBg");

        var root = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        var header = new VerticalStackLayout { Padding = new Thickness(16, 12) };
        Grid.SetRow(header, 0);
        header.SetDynamicResource(BackgroundColorProperty, "HeaderBg");

        var kicker = new Label { Text = "Depot setup", FontSize = 12 };
        kicker.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        header.Children.Add(kicker);

        var heading = new Label
        {
            Text = "Products, people, beats and vans",
            FontSize = 20,
            FontAttributes = FontAttributes.Bold
        };
        heading.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        header.Children.Add(heading);

        var signedInAs = new Label { FontSize = 12, Margin = new Thickness(0, 6, 0, 0) };
        signedInAs.SetBinding(Label.TextProperty, new Binding("SignedInAs"));
        signedInAs.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        var stringToBool = (IValueConverter)Application.Current!.Resources["StringToBool"];
        signedInAs.SetBinding(IsVisibleProperty, new Binding("SignedInAs", converter: stringToBool));
        header.Children.Add(signedInAs);

        root.Children.Add(header);

        var scroller = new ScrollView();
        Grid.SetRow(scroller, 1);

        var areas = new VerticalStackLayout { Padding = new Thickness(12), Spacing = 10 };

        areas.Children.Add(CreateAreaCard("Staff", "TextPrimary",
            "Add a salesperson, manager or delivery person. Change roles, disable an account, reset a password.",
            "Border", "OpenStaffCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Attendance", "Brand",
            "Mark everyone present, absent, half day or on leave — labour and accountants too. Set the office location staff mark themselves present from, and see the month.",
            "BrandTintStrong", "OpenAttendanceCommand", "CanTakeAttendance"));
        areas.Children.Add(CreateAreaCard("Stock", "Brand",
            "What is in stock of every product. Record purchases, production, damage and counts; deliveries and returns update it by themselves.",
            "BrandTintStrong", "OpenStockCommand", "CanKeepStock"));
        areas.Children.Add(CreateAreaCard("Role permissions", "TextPrimary",
            "What salespeople, delivery people and managers can do — which app they get, and whether they may register shops, take orders, collect payments or raise returns.",
            "Border", "OpenRolePermissionsCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Field settings", "TextPrimary",
            "How close to a shop an order can be taken, and how a check-in is matched to the shop it happened at.",
            "Border", "OpenFieldSettingsCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Staff tracking", "TextPrimary",
            "Whether movement is recorded at all, which people it is recorded for, and how often — every minute, or as far apart as an hour.",
            "Border", "OpenTrackingCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Plan deliveries", "Brand",
            "Orders waiting for a van. Select several, give them one delivery date and a delivery person, and send them together.",
            "BrandTintStrong", "OpenDeliveryPlannerCommand", null));
        areas.Children.Add(CreateAreaCard("Staff activity", "Brand",
            "Pick a salesperson or delivery person to see everything they did over the last week — orders, new shops, drops, money collected and returns — and the map of where they went on any day.",
            "BrandTintStrong", "OpenActivityCommand", null));
        areas.Children.Add(CreateAreaCard("Returns", "TextPrimary",
            "Everything that came back — order, shop, quantity, rate and reason, per line, approved or not.",
            "Border", "OpenReturnsCommand", null));
        areas.Children.Add(CreateAreaCard("Return reasons", "TextPrimary",
            "Why goods come back — the list a delivery person picks from for every item a shopkeeper does not keep.",
            "Border", "OpenReturnReasonsCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Products", "TextPrimary",
            "The catalogue an order is built from — photo, name, unit, MRP and selling price, GST, and the packs each product ships in.",
            "Border", "OpenProductsCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Push list", "TextPrimary",
            "Products a salesperson is reminded to raise at a shop that has not ordered them — for every shop, one category, or one beat.",
            "Border", "OpenMandatorySkusCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Offers", "TextPrimary",
            "What is on promotion — title, picture, price and the date it stops. Photograph the shelf talker and it is live.",
            "Border", "OpenOffersCommand", "CanManageStaff"));
        areas.Children.Add(CreateAreaCard("Beats", "TextPrimary",
            "Name a round, pick its weekdays and who walks it, then set the shops in call order.",
            "Border", "OpenRoutesCommand", null));
        areas.Children.Add(CreateAreaCard("Vehicles", "TextPrimary",
            "The vans deliveries are loaded onto, and the driver each one belongs to.",
            "Border", "OpenVehiclesCommand", null));

        var footnote = new Label
        {
            Text = "Everything here is on the web portal too, which is the better place for a long session.",
            FontSize = 12,
            Margin = new Thickness(4, 8, 4, 0)
        };
        footnote.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        areas.Children.Add(footnote);

        scroller.Content = areas;
        root.Children.Add(scroller);

        Content = root;
    }

    private static Frame CreateAreaCard(string title, string titleColourKey, string description,
        string borderColourKey, string commandPath, string? visibleWhen)
    {
        var card = new Frame
        {
            Padding = new Thickness(16),
            CornerRadius = 12f,
            HasShadow = false
        };
        card.SetDynamicResource(BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, borderColourKey);
        if (visibleWhen != null)
            card.SetBinding(IsVisibleProperty, new Binding(visibleWhen));

        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
        card.GestureRecognizers.Add(tap);

        var stack = new VerticalStackLayout { Spacing = 4 };

        var titleLabel = new Label { Text = title, FontSize = 16, FontAttributes = FontAttributes.Bold };
        titleLabel.SetDynamicResource(Label.TextColorProperty, titleColourKey);
        stack.Children.Add(titleLabel);

        var descriptionLabel = new Label { Text = description, FontSize = 13 };
        descriptionLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        stack.Children.Add(descriptionLabel);

        card.Content = stack;
        return card;
    }
}
