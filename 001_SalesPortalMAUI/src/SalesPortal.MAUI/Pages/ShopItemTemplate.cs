/*
 * Builds, on each LoadDataTemplate call, a fresh card bound to a RouteShopItem: a Frame holding a
 * stack of labels and one row of action buttons. The root page must be assigned first, because
 * every command binding takes root as its source, No sale's visibility reads root's context, and
 * Converter searches root's resources before the app's. Action makes each button the same way: the
 * command path is prefixed with "BindingContext.", and the item itself is bound as the parameter.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// The shop card of the field shop lists (Today's beat and Shops), as the generated layouts of those pages
/// create it: a <see cref="RouteShopItem"/> with its outstanding and location, opened by a tap, with Map,
/// Details, No sale and Past orders. Commands come from the page's view model; a button whose command that
/// view model lacks does nothing.
/// </summary>
internal sealed class ShopItemTemplate
{
    /// <summary>
    /// The page whose BindingContext supplies every command and CanTakeOrder, and whose Resources
    /// are searched first for converters. Converter reads root.Resources, so calling
    /// LoadDataTemplate before assigning root throws.
    /// </summary>
    internal Page root = null!;
    internal object[]? parentValues;

    internal object LoadDataTemplate()
    {
        var name = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        name.SetBinding(Label.TextProperty, nameof(RouteShopItem.ShopName));
        name.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

        var subtitle = new Label { FontSize = 13 };
        subtitle.SetBinding(Label.TextProperty, nameof(RouteShopItem.Subtitle));
        subtitle.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

        var distance = new Label { FontSize = 12 };
        distance.SetBinding(Label.TextProperty, nameof(RouteShopItem.DistanceLabel));
        // The distance line is hidden through the StringToBool converter, using the same
        // DistanceLabel value that supplies its text.
        distance.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(RouteShopItem.DistanceLabel), converter: Converter("StringToBool")));
        distance.SetDynamicResource(Label.TextColorProperty, "Brand");

        var outstanding = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        outstanding.SetBinding(Label.TextProperty, nameof(RouteShopItem.OutstandingLabel));
        outstanding.SetBinding(VisualElement.IsVisibleProperty, nameof(RouteShopItem.HasOutstanding));
        // The label's colour is not a resource. IsOverCreditLimit is turned into a colour by the
        // BoolToCreditColor converter, so the amount's colour depends on the item.
        outstanding.SetBinding(Label.TextColorProperty, new Binding(nameof(RouteShopItem.IsOverCreditLimit), converter: Converter("BoolToCreditColor")));

        var noLocation = new Label { Text = "No location saved — tap Details to add one", FontSize = 11, Margin = new Thickness(0, 2, 0, 0) };
        noLocation.SetBinding(VisualElement.IsVisibleProperty, nameof(RouteShopItem.HasNoLocation));
        noLocation.SetDynamicResource(Label.TextColorProperty, "Warning");

        var map = Action("📍 Map", "ShowOnMapCommand", "SuccessTint", "Success", null);
        map.SetBinding(VisualElement.IsVisibleProperty, nameof(RouteShopItem.HasLocation));
        var noSale = Action("No sale", "LogNoSaleCommand", "WarningTint", "WarningDeep", null);
        // Visibility reads CanTakeOrder from the page's view model, not from the item, so No sale
        // shows or hides on every card at once.
        noSale.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanTakeOrder", source: root));
        var actions = new HorizontalStackLayout
        {
            Spacing = 8,
            Margin = new Thickness(0, 4, 0, 0),
            Children =
            {
                map,
                Action("Details", "ViewShopCommand", null, "Brand", "BrandTintStrong"),
                noSale,
                Action("Past orders", "ViewOrdersCommand", null, "Brand", "BrandTintStrong"),
            },
        };

        var card = new Frame
        {
            CornerRadius = 12,
            Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 0, 10),
            HasShadow = false,
            Content = new VerticalStackLayout { Spacing = 4, Children = { name, subtitle, distance, outstanding, noLocation, actions } },
        };
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");
        var open = new TapGestureRecognizer();
        // The card's tap runs OpenShopCommand from root's context and passes the item through the
        // "." binding.
        open.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenShopCommand", source: root));
        open.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        card.GestureRecognizers.Add(open);
        return card;
    }

    /// <summary>
    /// A null background gives an outlined button: a transparent fill and a border width of 1, with
    /// the border coloured from the border key when one is given. Otherwise the named resource
    /// fills the button and no border width is set. Map and No sale are filled; Details and Past
    /// orders are outlined.
    /// </summary>
    private Button Action(string text, string command, string? background, string textColour, string? border)
    {
        var button = new Button { Text = text, FontSize = 12, CornerRadius = 8, HeightRequest = 36, Padding = new Thickness(12, 0) };
        button.SetBinding(Button.CommandProperty, new Binding("BindingContext." + command, source: root));
        button.SetBinding(Button.CommandParameterProperty, new Binding("."));
        if (background is null)
        {
            button.BackgroundColor = Colors.Transparent;
            button.BorderWidth = 1;
        }
        else
            button.SetDynamicResource(VisualElement.BackgroundColorProperty, background);
        button.SetDynamicResource(Button.TextColorProperty, textColour);
        if (border is not null)
            button.SetDynamicResource(Button.BorderColorProperty, border);
        return button;
    }

    /// <summary>
    /// Root's resources are checked first. The app-level fallback uses the dictionary indexer,
    /// which throws KeyNotFoundException when the key is absent there too; a null
    /// Application.Current yields null instead. A value that is not an IValueConverter also ends as
    /// null.
    /// </summary>
    private IValueConverter? Converter(string key) =>
        (root.Resources.TryGetValue(key, out var local) ? local : Application.Current?.Resources[key]) as IValueConverter;
}
