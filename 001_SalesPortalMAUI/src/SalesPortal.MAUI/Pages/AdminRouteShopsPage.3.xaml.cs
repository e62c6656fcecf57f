/*
 * Builds the page that lists the shops on a route, one row per BeatShop. Each row lets the user
 * edit the shop's position and shows the shop's name and address, with up, down and remove
 * buttons.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminRouteShopsPage : ContentPage
{
    public AdminRouteShopsPage()
    {
        InitializeComponent();
    }

    private static DataTemplate CreateBeatShopTemplate()
    {
        // The factory runs once for each row it creates, so every row gets its own controls, and
        // its bindings resolve against that row's BeatShop.
        return new DataTemplate(() =>
        {
            var position = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 60 };
            // TwoWay writes typed text back to Position; the numeric keyboard is only a hint and
            // does not limit what can be entered.
            position.SetBinding(Entry.TextProperty, nameof(BeatShop.Position), BindingMode.TwoWay);

            var shopName = new Label { FontAttributes = FontAttributes.Bold };
            shopName.SetBinding(Label.TextProperty, nameof(BeatShop.ShopName));

            var address = new Label { FontSize = 12 };
            address.SetBinding(Label.TextProperty, nameof(BeatShop.Address));
            // The address label is hidden when HasAddress is false.
            address.SetBinding(VisualElement.IsVisibleProperty, nameof(BeatShop.HasAddress));

            var moveUp = new Button { Text = "▲" };
            // The "." path passes the whole BeatShop row to the button as its parameter.
            moveUp.SetBinding(Button.CommandParameterProperty, ".");

            var moveDown = new Button { Text = "▼" };
            moveDown.SetBinding(Button.CommandParameterProperty, ".");

            var remove = new Button { Text = "✕" };
            remove.SetBinding(Button.CommandParameterProperty, ".");

            var details = new VerticalStackLayout { Children = { shopName, address } };

            // Only column 1 is Star, so the name and address take the spare width while the entry
            // and buttons size to their content.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8,
                Padding = new Thickness(8)
            };
            grid.Add(position, 0, 0);
            grid.Add(details, 1, 0);
            grid.Add(moveUp, 2, 0);
            grid.Add(moveDown, 3, 0);
            grid.Add(remove, 4, 0);

            return grid;
        });
    }
}
