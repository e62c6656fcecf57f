/*
 * Builds the row template for a list of collectors: each item becomes a rounded card whose left
 * column stacks the name over a subtitle and whose right column shows the total, all bound by
 * property name to CollectorRow members. Colors come from dynamic resources, so theme changes also
 * restyle rows already on screen.
 */
using System.Net.Http.Json;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class CollectionsPage : ContentPage
{
    /// <summary>
    /// The factory lambda runs for each row the list creates, so every row gets its own card and
    /// labels, and the bindings resolve against that row's binding context.
    /// </summary>
    private static DataTemplate CreateCollectorRowTemplate() => new DataTemplate(() =>
    {
        var card = new Frame
        {
            CornerRadius = 12,
            Padding = new Thickness(14, 12),
            Margin = new Thickness(0, 0, 0, 8),
            HasShadow = false
        };
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");

        // The star column gives the details all remaining width, while the auto column sizes to
        // the total text so the total is not squeezed.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var details = new VerticalStackLayout();
        Grid.SetColumn(details, 0);

        var nameLabel = new Label
        {
            FontSize = 15,
            FontAttributes = FontAttributes.Bold
        };
        nameLabel.SetBinding(Label.TextProperty, nameof(CollectorRow.Name));
        nameLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        details.Children.Add(nameLabel);

        var subtitleLabel = new Label
        {
            FontSize = 12
        };
        subtitleLabel.SetBinding(Label.TextProperty, nameof(CollectorRow.Subtitle));
        subtitleLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        details.Children.Add(subtitleLabel);

        grid.Children.Add(details);

        var totalLabel = new Label
        {
            FontSize = 17,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(totalLabel, 1);
        totalLabel.SetBinding(Label.TextProperty, nameof(CollectorRow.TotalLabel));
        totalLabel.SetDynamicResource(Label.TextColorProperty, "Success");
        grid.Children.Add(totalLabel);

        card.Content = grid;
        return card;
    });
}
