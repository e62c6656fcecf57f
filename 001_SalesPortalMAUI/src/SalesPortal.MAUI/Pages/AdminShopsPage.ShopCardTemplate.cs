/*
 * Builds in code the card that shows one shop in the admin shops list. The card is a Frame around
 * a vertical stack of labels and button rows, each bound to properties of the shop item that
 * becomes the card's binding context. Colours come from dynamic resources, so a later change to
 * those resource keys restyles cards already on screen. Every button and tap goes through
 * BindShopCommand, which takes the command from the nearest AdminShopsViewModel context above the
 * control and passes the shop item itself as the parameter. FindStaticResource finds the
 * StringToBool converter in the page's resources, then in the application's.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

[XamlFilePath("Pages\\AdminShopsPage.xaml")]
public partial class AdminShopsPage : ContentPage
{
    /// <summary>
    /// Builds a new card on each call, so no control is shared between items. Nothing here sets a
    /// binding context, so every plain Binding below resolves against whatever context the card
    /// later receives from its host.
    /// </summary>
    private object CreateShopCard()
    {
        var card = new Frame
        {
            Margin = new Thickness(12, 8, 12, 0),
            Padding = new Thickness(14),
            CornerRadius = 12f,
            HasShadow = false
        };
        // A dynamic resource is looked up by key at runtime, so the card follows any later change
        // to the Surface and Border entries instead of keeping the colour it was built with.
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");

        // Rows are added to this stack top to bottom in the order they appear below. Rows whose
        // visibility binding is false drop out of the stack's layout.
        var stack = new VerticalStackLayout { Spacing = 5 };

        // Header row: name and status, tapping opens the shop.
        var header = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        // The tap is attached to the whole header grid rather than to the name label, so tapping
        // either the name or the status label opens the shop.
        var headerTap = new TapGestureRecognizer();
        BindShopCommand(headerTap, TapGestureRecognizer.CommandProperty, TapGestureRecognizer.CommandParameterProperty, "ViewShopCommand");
        header.GestureRecognizers.Add(headerTap);

        var shopName = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold };
        Grid.SetColumn(shopName, 0);
        shopName.SetBinding(Label.TextProperty, new Binding("ShopName"));
        shopName.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        header.Children.Add(shopName);

        var status = new Label { FontSize = 11, FontAttributes = FontAttributes.Bold };
        Grid.SetColumn(status, 1);
        // Both the status text and its colour are read from the item. This card holds no mapping
        // from status to colour; changing how a status looks means changing the item's properties.
        status.SetBinding(Label.TextProperty, new Binding("EffectiveStatusLabel"));
        status.SetBinding(Label.TextColorProperty, new Binding("EffectiveStatusColor"));
        header.Children.Add(status);
        stack.Children.Add(header);

        var subtitle = new Label { FontSize = 13 };
        subtitle.SetBinding(Label.TextProperty, new Binding("Subtitle"));
        subtitle.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        // The same Subtitle value drives visibility through the converter found by
        // FindStaticResource. The as-cast yields null when the key is missing or when its resource
        // is not an IValueConverter.
        subtitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("Subtitle", converter: FindStaticResource("StringToBool") as IValueConverter));
        stack.Children.Add(subtitle);

        // Provenance has no visibility binding, so this label takes part in layout on every card,
        // even when its text is empty.
        var provenance = new Label { FontSize = 12 };
        provenance.SetBinding(Label.TextProperty, new Binding("Provenance"));
        provenance.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        stack.Children.Add(provenance);

        var gst = new Label { FontSize = 12 };
        gst.SetBinding(Label.TextProperty, new Binding("GstLabel"));
        gst.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        gst.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasGstNumber"));
        stack.Children.Add(gst);

        // The text is fixed. Only whether the line shows depends on the item's IsVerified.
        var verified = new Label { Text = "Owner verified by OTP", FontSize = 11 };
        verified.SetDynamicResource(Label.TextColorProperty, "Success");
        verified.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVerified"));
        stack.Children.Add(verified);

        var note = new Label { FontSize = 12, FontAttributes = FontAttributes.Italic };
        note.SetBinding(Label.TextProperty, new Binding("NoteToShow"));
        note.SetDynamicResource(Label.TextColorProperty, "Danger");
        note.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNote"));
        stack.Children.Add(note);

        // Location row: map button or a hint to add a location.
        var locationRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 8,
            Margin = new Thickness(0, 4, 0, 0)
        };

        // HasLocation and HasNoLocation are separate properties. The map button and the hint next
        // to it each follow their own flag rather than one value and its negation.
        var map = new Button
        {
            Text = "📍 Map",
            FontSize = 12,
            Padding = new Thickness(12, 0),
            HeightRequest = 34,
            CornerRadius = 8
        };
        Grid.SetColumn(map, 0);
        map.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLocation"));
        BindShopCommand(map, Button.CommandProperty, Button.CommandParameterProperty, "ShowOnMapCommand");
        map.SetDynamicResource(VisualElement.BackgroundColorProperty, "SuccessTint");
        map.SetDynamicResource(Button.TextColorProperty, "Success");
        locationRow.Children.Add(map);

        var noLocation = new Label
        {
            FontSize = 11,
            VerticalOptions = LayoutOptions.Center,
            Text = "No location saved — tap to add one"
        };
        Grid.SetColumn(noLocation, 1);
        noLocation.SetDynamicResource(Label.TextColorProperty, "Warning");
        noLocation.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNoLocation"));
        // The hint reuses ViewShopCommand, the same command as the header tap, so tapping it opens
        // the shop rather than starting a separate location flow.
        var noLocationTap = new TapGestureRecognizer();
        BindShopCommand(noLocationTap, TapGestureRecognizer.CommandProperty, TapGestureRecognizer.CommandParameterProperty, "ViewShopCommand");
        noLocation.GestureRecognizers.Add(noLocationTap);
        locationRow.Children.Add(noLocation);
        stack.Children.Add(locationRow);

        var outstanding = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        outstanding.SetDynamicResource(Label.TextColorProperty, "Danger");
        // The bound value is formatted with the N2 specifier. For example, 1234.5 reads
        // "Outstanding ₹1,234.50" in a culture that groups thousands with commas. There is no
        // visibility binding, so a zero balance still shows as ₹0.00.
        outstanding.SetBinding(Label.TextProperty, new Binding("Outstanding", stringFormat: "Outstanding ₹{0:N2}"));
        stack.Children.Add(outstanding);

        var closure = new Label { FontSize = 12, FontAttributes = FontAttributes.Italic };
        closure.SetBinding(Label.TextProperty, new Binding("ClosureLine"));
        closure.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        closure.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasClosureLine"));
        stack.Children.Add(closure);

        var closedOwing = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        closedOwing.SetBinding(Label.TextProperty, new Binding("ClosedOwingLine"));
        closedOwing.SetDynamicResource(Label.TextColorProperty, "Danger");
        closedOwing.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasClosedOwingLine"));
        stack.Children.Add(closedOwing);

        var routes = new Label { FontSize = 11 };
        routes.SetBinding(Label.TextProperty, new Binding("RoutesLabel"));
        routes.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        // The route list shows only while IsOpen is true. The off-beat warning below follows its
        // own IsOffBeat flag, so each line can appear without the other.
        routes.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOpen"));
        stack.Children.Add(routes);

        var offBeat = new Label { Text = "Nobody is scheduled to call here — put it on a beat", FontSize = 11 };
        offBeat.SetDynamicResource(Label.TextColorProperty, "Warning");
        offBeat.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOffBeat"));
        stack.Children.Add(offBeat);

        // Approval row.
        var decideRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 8,
            Margin = new Thickness(0, 6, 0, 0)
        };
        // The whole Approve / Send back row follows CanDecide. Withdraw in the next row binds the
        // same flag, so all three buttons appear and disappear together.
        decideRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanDecide"));

        var approve = new Button { Text = "Approve", FontSize = 13 };
        Grid.SetColumn(approve, 0);
        BindShopCommand(approve, Button.CommandProperty, Button.CommandParameterProperty, "ApproveCommand");
        approve.SetDynamicResource(VisualElement.BackgroundColorProperty, "SuccessBg");
        approve.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        approve.CornerRadius = 9;
        approve.HeightRequest = 40;
        decideRow.Children.Add(approve);

        var sendBack = new Button { Text = "Send back", FontSize = 13 };
        Grid.SetColumn(sendBack, 1);
        // The button reads "Send back" but runs RejectCommand on the view model.
        BindShopCommand(sendBack, Button.CommandProperty, Button.CommandParameterProperty, "RejectCommand");
        sendBack.BackgroundColor = Colors.Transparent;
        sendBack.SetDynamicResource(Button.TextColorProperty, "Danger");
        sendBack.SetDynamicResource(Button.BorderColorProperty, "DangerBorder");
        sendBack.BorderWidth = 1;
        sendBack.CornerRadius = 9;
        sendBack.HeightRequest = 40;
        decideRow.Children.Add(sendBack);
        stack.Children.Add(decideRow);

        // Order, edit and withdraw row.
        var actionRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 8,
            Margin = new Thickness(0, 2, 0, 0)
        };

        // Take order and Edit have no visibility binding, so they show on every card whatever the
        // shop's status.
        var takeOrder = new Button { Text = "Take order", FontSize = 13 };
        Grid.SetColumn(takeOrder, 0);
        BindShopCommand(takeOrder, Button.CommandProperty, Button.CommandParameterProperty, "TakeOrderCommand");
        takeOrder.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandBg");
        takeOrder.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        takeOrder.CornerRadius = 9;
        takeOrder.HeightRequest = 40;
        actionRow.Children.Add(takeOrder);

        var edit = new Button { Text = "Edit", FontSize = 13 };
        Grid.SetColumn(edit, 1);
        BindShopCommand(edit, Button.CommandProperty, Button.CommandParameterProperty, "EditShopCommand");
        edit.BackgroundColor = Colors.Transparent;
        edit.SetDynamicResource(Button.TextColorProperty, "Brand");
        edit.SetDynamicResource(Button.BorderColorProperty, "BrandTintStrong");
        edit.BorderWidth = 1;
        edit.CornerRadius = 9;
        edit.HeightRequest = 40;
        actionRow.Children.Add(edit);

        var withdraw = new Button { Text = "Withdraw", FontSize = 12 };
        Grid.SetColumn(withdraw, 2);
        BindShopCommand(withdraw, Button.CommandProperty, Button.CommandParameterProperty, "CancelRegistrationCommand");
        withdraw.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanDecide"));
        withdraw.BackgroundColor = Colors.Transparent;
        withdraw.SetDynamicResource(Button.TextColorProperty, "TextSubtle");
        withdraw.CornerRadius = 9;
        withdraw.HeightRequest = 40;
        withdraw.Padding = new Thickness(8, 0);
        actionRow.Children.Add(withdraw);
        stack.Children.Add(actionRow);

        // Orders, close and reopen row.
        var lifecycleRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 8
        };

        var orders = new Button { Text = "Orders", FontSize = 13 };
        Grid.SetColumn(orders, 0);
        BindShopCommand(orders, Button.CommandProperty, Button.CommandParameterProperty, "ViewOrdersCommand");
        orders.BackgroundColor = Colors.Transparent;
        orders.SetDynamicResource(Button.TextColorProperty, "TextMuted");
        orders.SetDynamicResource(Button.BorderColorProperty, "BorderStrong");
        orders.BorderWidth = 1;
        orders.CornerRadius = 9;
        orders.HeightRequest = 40;
        lifecycleRow.Children.Add(orders);

        var closeShop = new Button { Text = "Close for good", FontSize = 12 };
        Grid.SetColumn(closeShop, 1);
        BindShopCommand(closeShop, Button.CommandProperty, Button.CommandParameterProperty, "CloseShopCommand");
        closeShop.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanClose"));
        closeShop.BackgroundColor = Colors.Transparent;
        closeShop.SetDynamicResource(Button.TextColorProperty, "Danger");
        closeShop.SetDynamicResource(Button.BorderColorProperty, "DangerBorder");
        closeShop.BorderWidth = 1;
        closeShop.CornerRadius = 9;
        closeShop.HeightRequest = 40;
        closeShop.Padding = new Thickness(10, 0);
        lifecycleRow.Children.Add(closeShop);

        var reopen = new Button { Text = "Reopen", FontSize = 12 };
        // Reopen sits in the same column 1 as Close for good. The two follow CanClose and
        // IsClosed, and each draws in that cell whenever its own flag is true.
        Grid.SetColumn(reopen, 1);
        BindShopCommand(reopen, Button.CommandProperty, Button.CommandParameterProperty, "ReopenShopCommand");
        reopen.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsClosed"));
        reopen.SetDynamicResource(VisualElement.BackgroundColorProperty, "SuccessTint");
        reopen.SetDynamicResource(Button.TextColorProperty, "Success");
        reopen.CornerRadius = 9;
        reopen.HeightRequest = 40;
        reopen.Padding = new Thickness(10, 0);
        lifecycleRow.Children.Add(reopen);
        stack.Children.Add(lifecycleRow);

        card.Content = stack;
        return card;
    }

    /// <summary>
    /// Works for both Button and TapGestureRecognizer because the caller passes in the target's own
    /// command and parameter properties. The command path resolves on the binding context of the
    /// nearest ancestor whose context is an AdminShopsViewModel, which is the page's view model and
    /// not the shop item. The parameter binds to "." (the target's own context), so the command
    /// receives the shop item the card shows.
    /// </summary>
    private static void BindShopCommand(BindableObject target, BindableProperty commandProperty, BindableProperty parameterProperty, string commandPath)
    {
        var source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminShopsViewModel));
        target.SetBinding(commandProperty, new Binding(commandPath, source: source));
        target.SetBinding(parameterProperty, new Binding("."));
    }

    /// <summary>
    /// Returns the resource stored under the key, checking this page's Resources first, then the
    /// application's. Because the page is searched first, a page-level key shadows an app-level key
    /// with the same name. Returns null when neither dictionary has the key.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        // When Application.Current is null the check is false and the method falls through to null
        // rather than dereferencing it.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
