/*
 * Shows a list page whose view model arrives through the constructor and becomes its binding
 * context; each time the page appears it starts that model's load without awaiting it. It also
 * builds, in code, a row template: product name and working text stacked in a star-width column,
 * with a stock label in an auto-width column on the right.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ReturnsListPage : ContentPage
{
    public ReturnsListPage(RoOrPage vm) { InitializeComponent(); BindingContext = vm; }
    /// <summary>
    /// Not awaited, so the page renders before loading ends, and the load runs again on every
    /// reappearance.
    /// </summary>
    protected override void OnAppearing() { base.OnAppearing(); if (BindingContext is RoOrPage v) _ = v.LoadAsync(); }

    /// <summary>
    /// The factory runs once per realized row; the bindings resolve ReturnLineRow property names
    /// against each row's item.
    /// </summary>
    internal static DataTemplate CreateReturnLineTemplate() => new DataTemplate(() =>
    {
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var details = new VerticalStackLayout();
        Grid.SetColumn(details, 0);

        var productName = new Label { FontSize = 13 };
        productName.SetBinding(Label.TextProperty, nameof(ReturnLineRow.ProductName));
        // A dynamic resource keeps the color in step if the "TextPrimary" entry is replaced at
        // runtime.
        productName.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        details.Children.Add(productName);

        var working = new Label { FontSize = 12 };
        working.SetBinding(Label.TextProperty, nameof(ReturnLineRow.Working));
        working.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        details.Children.Add(working);

        grid.Children.Add(details);

        var stock = new Label { FontSize = 11, VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(stock, 1);
        stock.SetBinding(Label.TextProperty, nameof(ReturnLineRow.StockLabel));
        // Unlike the other labels, the color is bound per item, so each row's data decides it.
        stock.SetBinding(Label.TextColorProperty, nameof(ReturnLineRow.StockColor));
        grid.Children.Add(stock);

        return grid;
    });
}
