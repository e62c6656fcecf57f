/*
 * Builds the collections page in code: the constructor attaches the view model, registers its load
 * command with Lifecycle.OnAppearing and assigns RowList a row template. The template is a
 * factory, so each row RowList creates gets its own card, whose labels bind to that row's
 * CollectionRow properties. Its buttons reach past the row to the view model's commands on
 * RowList's BindingContext and pass the row as the command parameter.
 */
using SalesPortal.MAUI.ViewModels;
using System.Linq;

namespace SalesPortal.MAUI.Pages;

#pragma warning disable CS8767 // Nullability of reference types in type of parameter doesn't match implicitly implemented member (because of nullable attributes).

/// <summary>Collection management page. Each result row in RowList shows
/// the shop, its amount and status lines, with Shop and Settle buttons
/// bound to the page view model's commands.</summary>
public partial class CollectionsPage : ContentPage
{
    public CollectionsPage(CollectionsViewModel vm)
    {
        // InitializeComponent must run first: RowList is created here, and the later template
        // assignment and the template's bindings both reference it.
        InitializeComponent();
        // The view model becomes the page's BindingContext; the row templates' command bindings
        // read BindingContext from RowList rather than from the row.
        BindingContext = vm;
        Lifecycle.OnAppearing(vm.LoadCommand, true);
        // Assigning ItemTemplate stores only the factory; the lambda below runs once for each row
        // the list creates.
        RowList.ItemTemplate = CreateRowTemplate();
    }

    /// <summary>Row card: shop name and amount, subtitle, short / outstanding
    /// / void lines (each shown only when present), then the Shop button
    /// (ViewShopCommand) and the Settle button (SettleCommand, visible only
    /// when CanSettle). Commands are taken from RowList's BindingContext
    /// with the row as parameter.</summary>
    DataTemplate CreateRowTemplate() => new(() =>
    {
        var shopName = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold };
        shopName.SetBinding(Label.TextProperty, nameof(CollectionRow.ShopName));
        shopName.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        // Column 0 is star-sized, so the shop name takes whatever width the auto-sized amount
        // column leaves.
        Grid.SetColumn(shopName, 0);

        var amount = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        amount.SetBinding(Label.TextProperty, nameof(CollectionRow.AmountLabel));
        // Unlike the other labels, the amount's colour comes from row data (AmountColor) rather
        // than from a theme resource key.
        amount.SetBinding(Label.TextColorProperty, nameof(CollectionRow.AmountColor));
        Grid.SetColumn(amount, 1);

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
        };
        header.Children.Add(shopName);
        header.Children.Add(amount);

        var subtitle = new Label { FontSize = 12 };
        subtitle.SetBinding(Label.TextProperty, nameof(CollectionRow.Subtitle));
        subtitle.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

        var shortLine = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        shortLine.SetBinding(Label.TextProperty, nameof(CollectionRow.ShortLine));
        shortLine.SetDynamicResource(Label.TextColorProperty, "Warning");
        // Visibility is bound to HasShortLine, so a row with no short line hides this label and
        // the stack does not lay it out.
        shortLine.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.HasShortLine));

        var outstandingLine = new Label { FontSize = 12 };
        outstandingLine.SetBinding(Label.TextProperty, nameof(CollectionRow.OutstandingLine));
        outstandingLine.SetDynamicResource(Label.TextColorProperty, "Danger");
        outstandingLine.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.HasOutstandingLine));

        var voidLine = new Label { FontSize = 11, FontAttributes = FontAttributes.Italic };
        voidLine.SetBinding(Label.TextProperty, nameof(CollectionRow.VoidLine));
        voidLine.SetDynamicResource(Label.TextColorProperty, "Warning");
        voidLine.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.HasVoidLine));

        var shopButton = new Button
        {
            Text = "Shop",
            FontSize = 12,
            Padding = new Thickness(14, 0),
            HeightRequest = 34,
            CornerRadius = 8,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1,
        };
        // The binding source is RowList, so "BindingContext.ViewShopCommand" resolves against the
        // list's context rather than the CollectionRow that is the row's own context.
        shopButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ViewShopCommand", source: RowList));
        // The "." path passes the row's own binding context, its CollectionRow, to the command.
        shopButton.SetBinding(Button.CommandParameterProperty, ".");
        shopButton.SetDynamicResource(Button.TextColorProperty, "Brand");
        shopButton.SetDynamicResource(Button.BorderColorProperty, "BrandTintStrong");

        var settleButton = new Button
        {
            Text = "Settle",
            FontSize = 12,
            Padding = new Thickness(14, 0),
            HeightRequest = 34,
            CornerRadius = 8,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1,
        };
        // When CanSettle is false only the Shop button is shown in the actions row.
        settleButton.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.CanSettle));
        settleButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SettleCommand", source: RowList));
        settleButton.SetBinding(Button.CommandParameterProperty, ".");
        settleButton.SetDynamicResource(Button.TextColorProperty, "Danger");
        settleButton.SetDynamicResource(Button.BorderColorProperty, "DangerBorder");

        var actions = new HorizontalStackLayout
        {
            Spacing = 8,
            Margin = new Thickness(0, 4, 0, 0),
        };
        actions.Children.Add(shopButton);
        actions.Children.Add(settleButton);

        var body = new VerticalStackLayout { Spacing = 4 };
        body.Children.Add(header);
        body.Children.Add(subtitle);
        body.Children.Add(shortLine);
        body.Children.Add(outstandingLine);
        body.Children.Add(voidLine);
        // Children stack top to bottom in the order added: header, subtitle, the three optional
        // lines, then the actions.
        body.Children.Add(actions);

        var card = new Frame
        {
            CornerRadius = 12,
            Padding = new Thickness(14),
            Margin = new Thickness(0, 0, 0, 8),
            HasShadow = false,
            Content = body,
        };
        // Theme colours are set by resource key, so the card follows changes to the "Surface" and
        // "Border" resources.
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");

        // Each call returns a newly built card, so rows never share controls.
        return card;
    });
}
