/*
 * Builds the card template for one return in the returns list page. Every label and the nested
 * line list bind to properties of the item set as the card's binding context. The card colours
 * come from theme resources looked up by key. The status colour is the one exception and comes
 * from the item itself. The button reaches past the item to the list's own binding context for its
 * command and hands the whole item over as the parameter.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SalesPortal.MAUI.Pages;

public partial class ReturnsListPage : global::Microsoft.Maui.Controls.ContentPage
{
    private DataTemplate CreateReturnTemplate()
    {
        // The factory lambda runs once per realised item, so each card gets its own control tree.
        // Bindings created with no source resolve against whichever item becomes that card's
        // BindingContext.
        return new DataTemplate(() =>
        {
            var card = new Frame
            {
                Margin = new Thickness(12, 8, 12, 0),
                Padding = new Thickness(14),
                CornerRadius = 12,
                HasShadow = false
            };
            // Dynamic resources are looked up by key and re-applied when the resource entry
            // changes. A theme swap therefore recolours existing cards without rebuilding them.
            card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            card.SetDynamicResource(Frame.BorderColorProperty, "Border");

            var body = new VerticalStackLayout { Spacing = 5 };

            // The star column takes whatever width the auto column leaves. The status text keeps
            // its natural size at the right edge, and a long shop name gets the remainder.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto))
            };

            var shopLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(shopLabel, 0);
            shopLabel.SetBinding(Label.TextProperty, new Binding("ShopName"));
            shopLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
            header.Children.Add(shopLabel);

            var statusLabel = new Label
            {
                FontSize = 11,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusLabel"));
            // Text colour is bound to the item's StatusColor rather than a theme key, so each
            // status can carry its own colour.
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor"));
            header.Children.Add(statusLabel);

            body.Children.Add(header);

            var subtitleLabel = new Label { FontSize = 12 };
            subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));
            subtitleLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
            body.Children.Add(subtitleLabel);

            var reasonLabel = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold
            };
            reasonLabel.SetBinding(Label.TextProperty, new Binding("ReasonLabel"));
            reasonLabel.SetDynamicResource(Label.TextColorProperty, "Warning");
            body.Children.Add(reasonLabel);

            var lines = new VerticalStackLayout
            {
                Spacing = 3,
                Margin = new Thickness(0, 4, 0, 0)
            };
            // BindableLayout creates one child per element of Items, using
            // CreateReturnLineTemplate for each. The number of rows follows the collection's
            // length.
            lines.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Items"));
            BindableLayout.SetItemTemplate(lines, CreateReturnLineTemplate());
            body.Children.Add(lines);

            var notesLabel = new Label
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Italic
            };
            notesLabel.SetBinding(Label.TextProperty, new Binding("Notes"));
            notesLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
            // Visibility follows HasNotes rather than whether Notes is empty. An invisible child
            // takes no room in the stack, so returns without notes lose the gap.
            notesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNotes"));
            body.Children.Add(notesLabel);

            var footer = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                Margin = new Thickness(0, 4, 0, 0)
            };

            var itemCountLabel = new Label
            {
                FontSize = 11,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(itemCountLabel, 0);
            itemCountLabel.SetBinding(Label.TextProperty, new Binding("ItemCountLabel"));
            itemCountLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
            footer.Children.Add(itemCountLabel);

            var totalLabel = new Label
            {
                FontSize = 17,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(totalLabel, 1);
            // N2 forces two decimals with group separators in the current culture. For example,
            // 1234.5 shows as "1,234.50" where the comma is the group separator.
            totalLabel.SetBinding(Label.TextProperty, new Binding("TotalAmount", stringFormat: "{0:N2}"));
            totalLabel.SetDynamicResource(Label.TextColorProperty, "Danger");
            footer.Children.Add(totalLabel);

            body.Children.Add(footer);

            var outcomeLabel = new Label { FontSize = 12 };
            outcomeLabel.SetBinding(Label.TextProperty, new Binding("OutcomeLabel"));
            outcomeLabel.SetDynamicResource(Label.TextColorProperty, "TextMuted");
            // The outcome line is shown only while HasOutcome is true, independent of
            // OutcomeLabel's text.
            outcomeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasOutcome"));
            body.Children.Add(outcomeLabel);

            var shopButton = new Button
            {
                Text = "Shop orders",
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 4, 0, 0),
                BackgroundColor = Colors.Transparent,
                BorderWidth = 1,
                CornerRadius = 8,
                HeightRequest = 36,
                Padding = new Thickness(12, 0)
            };
            // Inside the template the button's context is the return item, so the command is taken
            // from ReturnList's BindingContext through the explicit source instead.
            shopButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenShopCommand", source: ReturnList));
            // The "." path passes the current item itself as the command parameter.
            shopButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            shopButton.SetDynamicResource(Button.TextColorProperty, "Brand");
            shopButton.SetDynamicResource(Button.BorderColorProperty, "BrandTintStrong");
            body.Children.Add(shopButton);

            card.Content = body;
            return card;
        });
    }
}
