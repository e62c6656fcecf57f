/*
 * Builds the order edit page around an OrderEditViewModel, which is handed in through the
 * constructor and becomes the page's binding context. Each time the page appears, the view model's
 * LoadCommand runs to read the order. The partial class also builds, in code, the card that shows
 * one order line. The card binds to the line item for its title, total, quantity, rate, discount
 * and working note. Its remove button reaches up to the page's view model to remove that line.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Order edit page with line editing.
/// </summary>
public partial class OrderEditPage : ContentPage
{
    public OrderEditPage(OrderEditViewModel vm)
    {
        // The generated InitializeComponent builds the page's controls before the view model is
        // assigned, so their bindings resolve against it once BindingContext is set.
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>The order is read as the page opens.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The cast assumes BindingContext is still the OrderEditViewModel given to the
        // constructor; any other object there throws before the load starts.
        await ((OrderEditViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Template for one order line: title and total, quantity/rate/discount entries,
    /// the working note and a button that removes the line.
    /// </summary>
    private static DataTemplate CreateLineTemplate() => new DataTemplate(CreateLineView);

    /// <summary>
    /// Runs once per realised item, so each line gets its own card whose BindingContext is that
    /// line item, not the page's view model.
    /// </summary>
    private static object CreateLineView()
    {
        var titleLabel = new Label
        {
            FontSize = 14d,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetColumn(titleLabel, 0);
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        // A dynamic resource keeps the colour tied to the "TextPrimary" key, so replacing that
        // resource, for example on a theme change, recolours the label.
        titleLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

        var totalLabel = new Label
        {
            FontSize = 14d,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetColumn(totalLabel, 1);
        // N2 formats with two decimals and group separators in the current culture, so 1234.5
        // shows as "1,234.50" under en-US.
        totalLabel.SetBinding(Label.TextProperty, new Binding("LineTotal", stringFormat: "{0:N2}"));
        totalLabel.SetDynamicResource(Label.TextColorProperty, "Success");

        // The Star column takes whatever width the Auto total leaves, so a long title gets
        // squeezed instead of pushing the total out of view.
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        headerGrid.Children.Add(titleLabel);
        headerGrid.Children.Add(totalLabel);

        // Quantity
        var quantityCaption = new Label { FontSize = 11d };
        // Only the quantity caption comes from a binding; the Rate and Disc % captions below are
        // fixed text.
        quantityCaption.SetBinding(Label.TextProperty, new Binding("QuantityCaption"));
        quantityCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

        var quantityEntry = new Entry
        {
            Keyboard = Keyboard.Numeric,
            FontSize = 14d
        };
        // Entry.Text binds two-way by default, so typed text is written back into QuantityText as
        // a string; turning it into a number is up to the line item.
        quantityEntry.SetBinding(Entry.TextProperty, new Binding("QuantityText"));
        quantityEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");

        var quantityStack = new VerticalStackLayout { Spacing = 2d };
        Grid.SetColumn(quantityStack, 0);
        quantityStack.Children.Add(quantityCaption);
        quantityStack.Children.Add(quantityEntry);

        // Rate
        var rateCaption = new Label
        {
            Text = "Rate",
            FontSize = 11d
        };
        rateCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

        var rateEntry = new Entry
        {
            Keyboard = Keyboard.Numeric,
            FontSize = 14d
        };
        rateEntry.SetBinding(Entry.TextProperty, new Binding("PriceText"));
        rateEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");

        var rateStack = new VerticalStackLayout { Spacing = 2d };
        Grid.SetColumn(rateStack, 1);
        rateStack.Children.Add(rateCaption);
        rateStack.Children.Add(rateEntry);

        // Discount
        var discountCaption = new Label
        {
            Text = "Disc %",
            FontSize = 11d
        };
        discountCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

        var discountEntry = new Entry
        {
            Keyboard = Keyboard.Numeric,
            FontSize = 14d
        };
        discountEntry.SetBinding(Entry.TextProperty, new Binding("DiscountText"));
        discountEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");

        var discountStack = new VerticalStackLayout { Spacing = 2d };
        Grid.SetColumn(discountStack, 2);
        discountStack.Children.Add(discountCaption);
        discountStack.Children.Add(discountEntry);

        // Three equal Star columns split the width evenly. The Grid.SetColumn calls of 0, 1 and 2
        // on the stacks place them side by side; without them all three would stack in column 0.
        var fieldsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 8d
        };
        fieldsGrid.Children.Add(quantityStack);
        fieldsGrid.Children.Add(rateStack);
        fieldsGrid.Children.Add(discountStack);

        var workingLabel = new Label { FontSize = 12d };
        workingLabel.SetBinding(Label.TextProperty, new Binding("Working"));
        workingLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

        var removeButton = new Button
        {
            Text = "Remove this line",
            FontSize = 12d,
            HeightRequest = 34d,
            CornerRadius = 8,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1d
        };
        removeButton.SetDynamicResource(Button.TextColorProperty, "Danger");
        removeButton.SetDynamicResource(Button.BorderColorProperty, "DangerBorder");
        // The card's context is the line item, so the command is found by walking up to the
        // nearest ancestor whose BindingContext is an OrderEditViewModel.
        removeButton.SetBinding(Button.CommandProperty, new Binding(
            "RemoveLineCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderEditViewModel))));
        // The "." path passes the line item itself, telling RemoveLineCommand which line to drop.
        removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

        var content = new VerticalStackLayout { Spacing = 6d };
        content.Children.Add(headerGrid);
        content.Children.Add(fieldsGrid);
        content.Children.Add(workingLabel);
        content.Children.Add(removeButton);

        // Cards have 12 on the left and right and 8 above but nothing below, so the gap between
        // cards comes only from each card's top margin.
        var card = new Frame
        {
            Margin = new Thickness(12d, 8d, 12d, 0d),
            Padding = new Thickness(12d),
            CornerRadius = 10f,
            HasShadow = false,
            Content = content
        };
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");

        return card;
    }
}
