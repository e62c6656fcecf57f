/*
 * Sets the order book page over its view model, reloads through that view model on each appearing,
 * and builds in code the card each order row shows. The card binds its labels to an OrderBookRow
 * and takes theme colours from dynamic resource keys. Its shop button and its tap reach the page
 * view model's commands through the order list's binding context, passing the row.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// The order book (OrderBookPage.xaml.cs lays it out with its filters) over its view model, and the order row it
/// calls for: the card of OrderBookPage.xaml's item template.
/// </summary>
public partial class OrderBookPage
{
    public OrderBookPage(OrderBookViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>The book is read each time it shows, so an order taken or changed meanwhile is on it.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The view model is read back from BindingContext rather than from a field, so the cast
        // fails if something else is set as the binding context.
        await ((OrderBookViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    private object LoadOrderRowTemplate()
    {
        // Makes a label bound to one row property and coloured from a resource key, so a theme
        // swap recolours it. It is shown only while the optional visibility property is true.
        static Label Line(string path, double size, string colour, string? visible = null)
        {
            var label = new Label { FontSize = size };
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(Label.TextColorProperty, colour);
            if (visible is not null) label.SetBinding(IsVisibleProperty, visible);
            return label;
        }

        var shop = Line(nameof(OrderBookRow.ShopName), 15, "TextPrimary");
        shop.FontAttributes = FontAttributes.Bold;
        var status = new Label { FontSize = 11, FontAttributes = FontAttributes.Bold };
        status.SetBinding(Label.TextProperty, nameof(OrderBookRow.StatusLabel));
        status.SetBinding(Label.TextColorProperty, nameof(OrderBookRow.StatusColor));
        // The star column gives the shop name all the spare width, and the auto column keeps the
        // status at its own width on the right.
        var heading = new Grid { ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)) };
        heading.Add(shop, 0);
        heading.Add(status, 1);

        var delivery = new Label { FontSize = 12 };
        delivery.SetBinding(Label.TextProperty, nameof(OrderBookRow.DeliveryLabel));
        delivery.SetBinding(Label.TextColorProperty, nameof(OrderBookRow.DeliveryColor));
        delivery.SetBinding(IsVisibleProperty, nameof(OrderBookRow.HasDeliveryLabel));

        var shopBook = new Button { Text = "Shop book", FontSize = 12, Padding = new Thickness(10, 0), BackgroundColor = Colors.Transparent };
        // The row's own context is an OrderBookRow, so the command is found on the order list's
        // binding context and the row itself goes as the parameter.
        shopBook.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenShopCommand", source: OrderList));
        shopBook.SetBinding(Button.CommandParameterProperty, ".");
        var total = Line(nameof(OrderBookRow.TotalAmount), 17, "Success");
        // Replaces the plain text binding that Line set with one formatted N2, so 1234.5 shows as
        // 1,234.50 under an English culture.
        total.SetBinding(Label.TextProperty, new Binding(nameof(OrderBookRow.TotalAmount), stringFormat: "{0:N2}"));
        // The empty middle star column pushes the total to the right edge, away from the shop
        // button.
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
        };
        footer.Add(shopBook, 0);
        footer.Add(total, 2);

        var card = new Frame
        {
            Margin = new Thickness(12, 8, 12, 0), Padding = new Thickness(14), CornerRadius = 12, HasShadow = false,
            Content = new VerticalStackLayout
            {
                Spacing = 5,
                Children =
                {
                    heading,
                    Line(nameof(OrderBookRow.ShopAddress), 12, "TextMuted", nameof(OrderBookRow.HasShopAddress)),
                    Line(nameof(OrderBookRow.BookSubtitle), 12, "TextSubtle"),
                    delivery,
                    Line(nameof(OrderBookRow.BillLabel), 12, "TextMuted", nameof(OrderBookRow.HasBill)),
                    footer,
                },
            },
        };
        card.SetDynamicResource(BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");
        var open = new TapGestureRecognizer();
        open.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenOrderCommand", source: OrderList));
        open.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        card.GestureRecognizers.Add(open);
        return card;
    }
}
