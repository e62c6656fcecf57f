/*
 * Builds the item template that shows each cached product as its title above its code label, with
 * both labels bound by property name to the displayed item.
 */
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.Pages;

public partial class OrderEditPage : ContentPage
{
    // Item layout for a cached product entry
    private static DataTemplate CreateProductItemTemplate() => new(() =>
    {
        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, nameof(CachedProduct.Title));

        var codeLabel = new Label();
        codeLabel.SetBinding(Label.TextProperty, nameof(CachedProduct.CodeLabel));

        var layout = new VerticalStackLayout
        {
            Children = { titleLabel, codeLabel },
        };
        // The "." path binds to the source object itself rather than to one of its properties.
        layout.SetBinding(BindableObject.BindingContextProperty, ".");
        return layout;
    });
}
