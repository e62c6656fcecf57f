/*
 * Sets up the page for today's route. The constructor takes a TodayRouteViewModel as the binding
 * context, and each time the page appears, its list load and its check-in load run together. A
 * back press becomes a Shell navigation one level up. Each shop row is a card built in code: its
 * labels bind to the shop item, while its tap and No sale actions bind through ShopList's
 * BindingContext to commands on the page's view model. Converters for these bindings are looked up
 * by key, page resources first.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class TodayRoutePage : ContentPage
{
    /// <summary>The x:Name field of the generated layout, which assigns it and registers the name.</summary>
    private CollectionView ShopList;

    public TodayRoutePage(TodayRouteViewModel vm)
    {
        // Runs first so the generated layout, including the ShopList field, exists before the
        // binding context is set.
        InitializeComponent();
        BindingContext = vm;
        Shell.SetNavBarIsVisible(this, false);
    }

    /// <summary>Today's beat and the day card are read each time the tab shows.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The cast assumes BindingContext is still the view model set in the constructor; any
        // other object throws here.
        var vm = (TodayRouteViewModel)BindingContext;
        // Both loads start before either is awaited, so they run at the same time; the method
        // resumes only when both have finished.
        await Task.WhenAll(vm.LoadCommand.ExecuteAsync(null), vm.CheckIn.LoadCommand.ExecuteAsync(null));
    }

    protected override bool OnBackButtonPressed()
    {
        _ = Shell.Current.GoToAsync("..");
        // Returning true marks the press as handled, so the platform's own back action does not
        // also run; the navigation task is discarded, not awaited.
        return true;
    }

    // Item template for the shop list: one card per RouteShopItem.
    private DataTemplate CreateShopItemTemplate() => new DataTemplate(() =>
    {
        var card = new Frame
        {
            CornerRadius = 12,
            Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 0, 10),
            HasShadow = false
        };
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");

        var tap = new TapGestureRecognizer();
        // Inside the template the card's BindingContext is the shop item, so the page's commands
        // are reached through ShopList, whose BindingContext is the view model. ShopList is read
        // each time a card is built.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenShopCommand", source: ShopList));
        // "." passes the whole shop item as the command parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        card.GestureRecognizers.Add(tap);

        var content = new VerticalStackLayout { Spacing = 4 };

        var shopName = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        shopName.SetBinding(Label.TextProperty, new Binding("ShopName"));
        shopName.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        content.Children.Add(shopName);

        var subtitle = new Label { FontSize = 13 };
        subtitle.SetBinding(Label.TextProperty, new Binding("Subtitle"));
        subtitle.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        content.Children.Add(subtitle);

        var outstanding = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        outstanding.SetBinding(Label.TextProperty, new Binding("OutstandingLabel"));
        outstanding.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasOutstanding"));
        outstanding.SetBinding(Label.TextColorProperty, new Binding("IsOverCreditLimit", converter: FindConverter("BoolToCreditColor")));
        content.Children.Add(outstanding);

        var noLocation = new Label
        {
            Text = "No location saved — open the shop and tap Set location",
            FontSize = 12
        };
        noLocation.SetDynamicResource(Label.TextColorProperty, "Danger");
        // Shown only when HasLocation is false, through the inverting converter.
        noLocation.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLocation", converter: FindConverter("InvertBoolConverter")));
        content.Children.Add(noLocation);

        var noSale = new Button
        {
            Text = "No sale",
            FontSize = 12,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 6, 0, 0),
            CornerRadius = 8,
            HeightRequest = 36,
            Padding = new Thickness(14, 0)
        };
        noSale.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanTakeOrder", source: ShopList));
        noSale.SetBinding(Button.CommandProperty, new Binding("BindingContext.LogNoSaleCommand", source: ShopList));
        noSale.SetBinding(Button.CommandParameterProperty, new Binding("."));
        noSale.SetDynamicResource(VisualElement.BackgroundColorProperty, "WarningTint");
        noSale.SetDynamicResource(Button.TextColorProperty, "WarningDeep");
        content.Children.Add(noSale);

        card.Content = content;
        return card;
    });

    private IValueConverter FindConverter(string key)
    {
        // Page resources win over application resources with the same key. A page value that is
        // not a converter yields null and does not fall through to the application resources.
        if (Resources.TryGetValue(key, out var local))
            return local as IValueConverter;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var shared))
            return shared as IValueConverter;
        // A null result leaves the binding without a converter.
        return null;
    }
}
