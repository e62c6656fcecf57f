/*
 * Builds the row template for the product list on the order-edit page and receives OrderNo and
 * ReturnTo as Shell navigation query parameters. Each row shows a product's title and code, and
 * tapping it hands that product to the page's view model.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

[QueryProperty(nameof(OrderNo), "OrderNo")]
[QueryProperty(nameof(ReturnTo), "ReturnTo")]
public partial class OrderEditPage : ContentPage
{
    public string? OrderNo { get; set; }

    public string? ReturnTo { get; set; }

    /// <summary>
    /// The factory lambda runs once per realized row, so each row gets its own grid, gesture and
    /// labels.
    /// </summary>
    private static DataTemplate CreateProductItemTemplate() => new DataTemplate(() =>
    {
        var grid = new Grid { Padding = new Thickness(8, 10) };

        var tap = new TapGestureRecognizer();
        // A row's binding context is the product item, so the command is taken from the nearest
        // ancestor whose binding context is an OrderEditViewModel.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectProductCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderEditViewModel))));
        // Binding "." passes the whole product item as the command parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        grid.GestureRecognizers.Add(tap);

        var stack = new VerticalStackLayout();

        var titleLabel = new Label { FontSize = 14 };
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        // A dynamic resource lets the colour follow later changes to the TextPrimary resource.
        titleLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        stack.Children.Add(titleLabel);

        var codeLabel = new Label { FontSize = 11 };
        codeLabel.SetBinding(Label.TextProperty, new Binding("CodeLabel"));
        codeLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        stack.Children.Add(codeLabel);

        grid.Children.Add(stack);
        return grid;
    });
}
