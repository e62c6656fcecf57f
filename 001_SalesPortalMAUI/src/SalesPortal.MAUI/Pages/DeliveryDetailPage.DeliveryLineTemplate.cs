/*
 * Builds in code the view for one delivery line: a header with the title, ordered quantity and
 * line total; a row of delivered and returned quantity entries with a reason picker; an
 * over-delivery warning; and a return section with a kept note and a back-into-stock switch. Every
 * binding is a compiled lambda over DeliveryLineRow, so the row must be the BindingContext of the
 * returned view. The row's CanReturn, IsReturning and IsOverDelivered flags decide which sections
 * show. Colors are set as dynamic resources, so they follow resource changes at runtime.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveryDetailPage : ContentPage
{
    private sealed partial class DeliveryLineTemplate
    {
        /// <summary>
        /// Each call creates a new set of controls, so no control is shared between rows that use
        /// this template.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var titleLabel = new Label { FontSize = 13 };
            Grid.SetColumn(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, static (DeliveryLineRow row) => row.Title);
            titleLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            var orderedLabel = new Label { FontSize = 13 };
            Grid.SetColumn(orderedLabel, 1);
            orderedLabel.SetBinding(Label.TextProperty, static (DeliveryLineRow row) => row.OrderedLabel);
            orderedLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            var totalLabel = new Label { FontSize = 13 };
            Grid.SetColumn(totalLabel, 2);
            // The N2 format always shows two decimals. For example, 1234.5 renders as "1,234.50"
            // under an en-US culture, and the separators follow the current culture.
            totalLabel.SetBinding(Label.TextProperty, static (DeliveryLineRow row) => row.LineTotal, stringFormat: "{0:N2}");
            totalLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            // The star column takes the remaining width for the title, while the ordered and total
            // columns keep only the width their text needs.
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };
            headerGrid.Children.Add(titleLabel);
            headerGrid.Children.Add(orderedLabel);
            headerGrid.Children.Add(totalLabel);

            var deliveredCaption = new Label { Text = "Delivered", FontSize = 11 };
            deliveredCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            var deliveredEntry = new Entry { Keyboard = Keyboard.Numeric };
            // Entry.Text binds two-way by default, so typed text flows back into DeliveredText as
            // a string. The entry does not hold a number.
            deliveredEntry.SetBinding(Entry.TextProperty, static (DeliveryLineRow row) => row.DeliveredText);
            deliveredEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");
            // Each entry gets its own behavior instance with a limit of three decimal places.
            deliveredEntry.Behaviors.Add(new NumericEntryBehavior { MaxDecimalPlaces = 3 });

            var deliveredStack = new VerticalStackLayout { Spacing = 2 };
            Grid.SetColumn(deliveredStack, 0);
            deliveredStack.Children.Add(deliveredCaption);
            deliveredStack.Children.Add(deliveredEntry);

            var returnedCaption = new Label { Text = "Coming back", FontSize = 11 };
            returnedCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            // The placeholder only shows while ReturnedText is empty. The bound value is not set
            // to "0".
            var returnedEntry = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "0" };
            returnedEntry.SetBinding(Entry.TextProperty, static (DeliveryLineRow row) => row.ReturnedText);
            returnedEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");
            returnedEntry.Behaviors.Add(new NumericEntryBehavior { MaxDecimalPlaces = 3 });

            var returnedStack = new VerticalStackLayout { Spacing = 2 };
            Grid.SetColumn(returnedStack, 1);
            returnedStack.Children.Add(returnedCaption);
            returnedStack.Children.Add(returnedEntry);

            var reasonCaption = new Label { Text = "Why?", FontSize = 11 };
            reasonCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            var reasonPicker = new Picker { Title = "Pick a reason", FontSize = 14 };
            // ItemsSource is bound before SelectedIndex so that the index is applied against a
            // list that already has items. Picker keeps SelectedIndex within the item count.
            reasonPicker.SetBinding(Picker.ItemsSourceProperty, static (DeliveryLineRow row) => row.ReasonNames);
            // SelectedIndex binds two-way by default, so choosing a reason writes the index back
            // to SelectedReasonIndex.
            reasonPicker.SetBinding(Picker.SelectedIndexProperty, static (DeliveryLineRow row) => row.SelectedReasonIndex);
            reasonPicker.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");

            var reasonStack = new VerticalStackLayout { Spacing = 2 };
            Grid.SetColumn(reasonStack, 2);
            // The reason stack sits inside quantityGrid. It is visible only when both CanReturn
            // and IsReturning are true.
            reasonStack.SetBinding(VisualElement.IsVisibleProperty, static (DeliveryLineRow row) => row.IsReturning);
            reasonStack.Children.Add(reasonCaption);
            reasonStack.Children.Add(reasonPicker);

            var quantityGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(90)),
                    new ColumnDefinition(new GridLength(90)),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 10
            };
            // When CanReturn is false, this hides the delivered entry as well as the returned
            // entry, so no quantities can be edited for that line.
            quantityGrid.SetBinding(VisualElement.IsVisibleProperty, static (DeliveryLineRow row) => row.CanReturn);
            quantityGrid.Children.Add(deliveredStack);
            quantityGrid.Children.Add(returnedStack);
            quantityGrid.Children.Add(reasonStack);

            var overDeliveredLabel = new Label { FontSize = 12 };
            overDeliveredLabel.SetBinding(Label.TextProperty, static (DeliveryLineRow row) => row.OverDeliveredLabel);
            overDeliveredLabel.SetDynamicResource(Label.TextColorProperty, "Danger");
            // The text and its visibility come from separate row members, OverDeliveredLabel and
            // IsOverDelivered.
            overDeliveredLabel.SetBinding(VisualElement.IsVisibleProperty, static (DeliveryLineRow row) => row.IsOverDelivered);

            var keptLabel = new Label { FontSize = 12, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(keptLabel, 0);
            keptLabel.SetBinding(Label.TextProperty, static (DeliveryLineRow row) => row.KeptLabel);
            keptLabel.SetDynamicResource(Label.TextColorProperty, "Warning");

            var resaleableCaption = new Label { Text = "Back into stock", FontSize = 11, VerticalOptions = LayoutOptions.Center };
            resaleableCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            var resaleableSwitch = new Switch();
            // IsToggled binds two-way by default, so flipping the switch updates IsResaleable on
            // the row.
            resaleableSwitch.SetBinding(Switch.IsToggledProperty, static (DeliveryLineRow row) => row.IsResaleable);
            resaleableSwitch.SetDynamicResource(Switch.OnColorProperty, "Success");

            var resaleableStack = new HorizontalStackLayout { Spacing = 6 };
            Grid.SetColumn(resaleableStack, 1);
            resaleableStack.Children.Add(resaleableCaption);
            resaleableStack.Children.Add(resaleableSwitch);

            var returnGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };
            // This grid uses the same IsReturning flag as the reason stack. It is a direct child
            // of root rather than of quantityGrid, so CanReturn does not hide it.
            returnGrid.SetBinding(VisualElement.IsVisibleProperty, static (DeliveryLineRow row) => row.IsReturning);
            returnGrid.Children.Add(keptLabel);
            returnGrid.Children.Add(resaleableStack);

            // Children are stacked in the order they are added: header, quantities, over-delivery
            // warning, return details. Hidden sections take no space.
            var root = new VerticalStackLayout
            {
                Padding = new Thickness(0, 6),
                Spacing = 6
            };
            root.Children.Add(headerGrid);
            root.Children.Add(quantityGrid);
            root.Children.Add(overDeliveredLabel);
            root.Children.Add(returnGrid);
            return root;
        }
    }
}
