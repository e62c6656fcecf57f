/*
 * Builds, in code, the card shown for one order line item. Every control binds to an OrderLineItem
 * property by name and takes its colors from dynamic resources. LoadDataTemplate creates the leaf
 * controls first and places each in a grid column. It then nests them: the input grid goes inside
 * a details stack, which sits beside a remove button in a header grid. The header and a
 * mandatory-line notice stack inside the outer frame, which is returned. Most bindings set no
 * source, so they resolve against the BindingContext the card receives; only the remove button
 * reaches the list's context.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderEntryPage : ContentPage
{
    private sealed partial class LineItemTemplate
    {
        /// <summary>
        /// Each call builds a new set of controls, so every invocation returns its own independent
        /// card tree.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var titleLabel = new Label
            {
                FontSize = 14.0,
                FontAttributes = FontAttributes.Bold
            };
            // Using nameof keeps the binding path tied to the property, so renaming Title on
            // OrderLineItem changes this path at compile time.
            titleLabel.SetBinding(Label.TextProperty, nameof(OrderLineItem.Title));
            // A dynamic resource is re-read when the "TextPrimary" dictionary entry is replaced,
            // so the color follows theme changes without rebuilding the card.
            titleLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            var quantityEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                FontSize = 13.0,
                WidthRequest = 68.0,
                HeightRequest = 40.0
            };
            // The column is an attached value that takes effect once the entry is added to
            // inputGrid below.
            Grid.SetColumn(quantityEntry, 0);
            // Entry.Text binds two-way by default, so edits flow back into QuantityText.
            quantityEntry.SetBinding(Entry.TextProperty, nameof(OrderLineItem.QuantityText));
            quantityEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "SurfaceRaised");
            quantityEntry.SetDynamicResource(Entry.TextColorProperty, "TextPrimary");
            var quantityBehavior = new NumericEntryBehavior();
            // Quantity allows up to 3 decimal places, while price at the matching step below
            // allows 2; each entry gets its own behavior instance.
            quantityBehavior.SetValue(NumericEntryBehavior.MaxDecimalPlacesProperty, 3);
            quantityEntry.Behaviors.Add(quantityBehavior);

            var timesLabel = new Label
            {
                Text = "×",
                FontSize = 13.0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(timesLabel, 1);
            timesLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            var priceEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                FontSize = 13.0,
                WidthRequest = 86.0,
                HeightRequest = 40.0
            };
            Grid.SetColumn(priceEntry, 2);
            priceEntry.SetBinding(Entry.TextProperty, nameof(OrderLineItem.PriceText));
            priceEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "SurfaceRaised");
            priceEntry.SetDynamicResource(Entry.TextColorProperty, "TextPrimary");
            var priceBehavior = new NumericEntryBehavior();
            priceBehavior.SetValue(NumericEntryBehavior.MaxDecimalPlacesProperty, 2);
            priceEntry.Behaviors.Add(priceBehavior);

            var unitLabel = new Label
            {
                FontSize = 12.0,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(unitLabel, 3);
            unitLabel.SetBinding(Label.TextProperty, nameof(OrderLineItem.Unit));
            unitLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            // The three Auto columns size to their content: the 68-wide quantity entry, the times
            // sign and the 86-wide price entry. The Star column gives the remaining width to the
            // unit label.
            var inputGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 6.0,
                Margin = new Thickness(0.0, 4.0, 0.0, 0.0)
            };
            inputGrid.Children.Add(quantityEntry);
            inputGrid.Children.Add(timesLabel);
            inputGrid.Children.Add(priceEntry);
            inputGrid.Children.Add(unitLabel);

            var gstLabel = new Label
            {
                FontSize = 11.0
            };
            gstLabel.SetBinding(Label.TextProperty, nameof(OrderLineItem.GstLabel));
            gstLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
            // Visibility follows HasGst, so the GST line takes no space when it is false.
            gstLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderLineItem.HasGst));

            var detailsStack = new VerticalStackLayout();
            // Column 0 of headerGrid is the Star column, so the details take all the width the
            // remove button leaves.
            Grid.SetColumn(detailsStack, 0);
            detailsStack.Children.Add(titleLabel);
            detailsStack.Children.Add(inputGrid);
            detailsStack.Children.Add(gstLabel);

            var removeButton = new Button
            {
                Text = "✕",
                FontSize = 14.0,
                Padding = new Thickness(8.0, 2.0),
                BackgroundColor = Colors.Transparent
            };
            Grid.SetColumn(removeButton, 1);
            removeButton.SetDynamicResource(Button.TextColorProperty, "Danger");
            // The card's own context is the line item, so the page-level command is reached
            // through the BindingContext of the element named LineList.
            removeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.RemoveLineCommand", source: root.FindByName("LineList")));
            // The path "." passes the bound line item itself, which tells the command which line
            // to remove.
            removeButton.SetBinding(Button.CommandParameterProperty, ".");

            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            headerGrid.Children.Add(detailsStack);
            headerGrid.Children.Add(removeButton);

            var mandatoryLabel = new Label
            {
                Text = "Pushed by company — minimum quantity pre-filled",
                FontSize = 11.0
            };
            mandatoryLabel.SetDynamicResource(Label.TextColorProperty, "WarningDeep");

            var mandatoryFrame = new Frame
            {
                CornerRadius = 6f,
                Padding = new Thickness(8.0, 3.0),
                HasShadow = false,
                Content = mandatoryLabel
            };
            // The notice frame appears only while IsMandatory is true.
            mandatoryFrame.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderLineItem.IsMandatory));
            mandatoryFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "WarningTint");
            mandatoryFrame.SetDynamicResource(Frame.BorderColorProperty, "WarningBorder");

            var contentStack = new VerticalStackLayout
            {
                Spacing = 4.0
            };
            contentStack.Children.Add(headerGrid);
            contentStack.Children.Add(mandatoryFrame);

            // The 8-unit bottom margin separates consecutive cards in the list.
            var lineFrame = new Frame
            {
                CornerRadius = 10f,
                Padding = new Thickness(12.0),
                Margin = new Thickness(0.0, 0.0, 0.0, 8.0),
                HasShadow = false,
                Content = contentStack
            };
            lineFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            lineFrame.SetDynamicResource(Frame.BorderColorProperty, "Border");

            return lineFrame;
        }
    }
}
