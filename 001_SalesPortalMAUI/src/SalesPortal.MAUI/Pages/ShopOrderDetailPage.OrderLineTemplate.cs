/*
 * Builds the item template that shows each order line as a rounded card: a header row with the
 * line's title and its formatted total, followed by smaller detail labels. Each label reads its
 * text from a property of the bound line, and several labels are shown only while a matching
 * boolean property on the same line is true. All colours are theme resource keys, not fixed
 * values.
 */
using System.ComponentModel;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopOrderDetailPage : ContentPage
{
    /// <summary>
    /// The factory lambda runs each time the template creates a view, so every card gets its own
    /// controls. The bindings use plain property-name paths, resolved against each item's binding
    /// context.
    /// </summary>
    private static DataTemplate CreateOrderLineTemplate() => new DataTemplate(() =>
    {
        var card = new Frame
        {
            Margin = new Thickness(12, 8, 12, 0),
            Padding = new Thickness(12),
            CornerRadius = 10,
            HasShadow = false
        };
        // SetDynamicResource looks the key up at runtime and follows later changes to that
        // resource, so a theme switch recolours cards that already exist.
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");

        var stack = new VerticalStackLayout { Spacing = 3 };

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var title = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
        Grid.SetColumn(title, 0);
        title.SetBinding(Label.TextProperty, new Binding(nameof(ShopOrderLine.Title)));
        title.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        header.Children.Add(title);

        var total = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
        Grid.SetColumn(total, 1);
        // N2 gives two decimals with group separators, so 1234.5 shows as 1,234.50 under a
        // comma-grouping culture.
        total.SetBinding(Label.TextProperty, new Binding(nameof(ShopOrderLine.LineTotal), stringFormat: "{0:N2}"));
        total.SetDynamicResource(Label.TextColorProperty, "Success");
        header.Children.Add(total);

        stack.Children.Add(header);

        var working = new Label { FontSize = 12 };
        working.SetBinding(Label.TextProperty, new Binding(nameof(ShopOrderLine.Working)));
        working.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        stack.Children.Add(working);

        var sku = new Label { FontSize = 11 };
        sku.SetBinding(Label.TextProperty, new Binding(nameof(ShopOrderLine.SkuLabel)));
        sku.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        // When HasSku is false, the invisible label takes no space in the stack.
        sku.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShopOrderLine.HasSku)));
        stack.Children.Add(sku);

        var delivered = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        delivered.SetBinding(Label.TextProperty, new Binding(nameof(ShopOrderLine.DeliveredLabel)));
        delivered.SetDynamicResource(Label.TextColorProperty, "Success");
        delivered.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShopOrderLine.HasDoorOutcome)));
        stack.Children.Add(delivered);

        var returned = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        returned.SetBinding(Label.TextProperty, new Binding(nameof(ShopOrderLine.ReturnedLabel)));
        returned.SetDynamicResource(Label.TextColorProperty, "Warning");
        returned.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShopOrderLine.HasReturn)));
        stack.Children.Add(returned);

        // The text is fixed. Only its visibility is bound.
        var pushed = new Label { Text = "Pushed by company", FontSize = 11 };
        pushed.SetDynamicResource(Label.TextColorProperty, "WarningDeep");
        pushed.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShopOrderLine.MandatorySkuFlagged)));
        stack.Children.Add(pushed);

        card.Content = stack;
        return card;
    });
}
