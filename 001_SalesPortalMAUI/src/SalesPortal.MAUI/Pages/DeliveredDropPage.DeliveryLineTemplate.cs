/*
 * Builds in code the view for one delivery line: a header with the title, ordered amount and line
 * total, then a quantity row with delivered and returned entries and a reason picker, then an
 * over-delivery warning, then a kept amount with a back-into-stock switch. Every value, visibility
 * and enabled state is bound by property name to DeliveryLineRow, so the row set as BindingContext
 * drives the whole view. Colors come from dynamic resource keys, so they follow resource changes
 * at runtime. Each call builds a new tree, so rows never share controls or behaviors.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Behaviors;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages {
    
    
    public partial class DeliveredDropPage : ContentPage {
        private sealed partial class DeliveryLineTemplate {
            
            /// <summary>
            /// The bindings name only a path and no source, so they resolve against whatever
            /// BindingContext the returned root gets or inherits.
            /// </summary>
            internal object LoadDataTemplate() {
                var root = new VerticalStackLayout {
                    Padding = new Thickness(0, 6),
                    Spacing = 6
                };

                // The star column gives the title all leftover width, while the two auto columns
                // keep the ordered amount and total at their natural size on the right.
                var headerGrid = new Grid {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto)),
                    ColumnSpacing = 8
                };

                var titleLabel = new Label { FontSize = 13 };
                Grid.SetColumn(titleLabel, 0);
                titleLabel.SetBinding(Label.TextProperty, nameof(DeliveryLineRow.Title));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
                headerGrid.Children.Add(titleLabel);

                var orderedLabel = new Label { FontSize = 13 };
                Grid.SetColumn(orderedLabel, 1);
                orderedLabel.SetBinding(Label.TextProperty, nameof(DeliveryLineRow.OrderedLabel));
                orderedLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                headerGrid.Children.Add(orderedLabel);

                var totalLabel = new Label { FontSize = 13 };
                Grid.SetColumn(totalLabel, 2);
                // N2 shows two decimals with group separators, for example 1234.5 as "1,234.50"
                // under an English culture; the exact separators follow the current culture.
                totalLabel.SetBinding(Label.TextProperty, nameof(DeliveryLineRow.LineTotal), stringFormat: "{0:N2}");
                totalLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
                headerGrid.Children.Add(totalLabel);

                root.Children.Add(headerGrid);

                // Two fixed 90-unit columns keep the delivered and returned entries lined up from
                // row to row; the reason picker takes the remaining width.
                var quantityGrid = new Grid {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(new GridLength(90)),
                        new ColumnDefinition(new GridLength(90)),
                        new ColumnDefinition(GridLength.Star)),
                    ColumnSpacing = 10
                };
                // When CanReturn is false the whole quantity row is hidden, so neither quantity
                // can be edited whatever IsEditable says.
                quantityGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryLineRow.CanReturn));

                var deliveredStack = new VerticalStackLayout { Spacing = 2 };
                Grid.SetColumn(deliveredStack, 0);

                var deliveredCaption = new Label { Text = "Delivered", FontSize = 11 };
                deliveredCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                deliveredStack.Children.Add(deliveredCaption);

                // Entry.Text binds two-way by default, so typed text is written back to
                // DeliveredText.
                var deliveredEntry = new Entry { Keyboard = Keyboard.Numeric };
                deliveredEntry.SetBinding(Entry.TextProperty, nameof(DeliveryLineRow.DeliveredText));
                deliveredEntry.SetBinding(VisualElement.IsEnabledProperty, nameof(DeliveryLineRow.IsEditable));
                deliveredEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");
                // Each entry gets its own behavior instance, with the decimal limit set to 3
                // through its bindable property.
                var deliveredBehavior = new NumericEntryBehavior();
                deliveredBehavior.SetValue(NumericEntryBehavior.MaxDecimalPlacesProperty, 3);
                deliveredEntry.Behaviors.Add(deliveredBehavior);
                deliveredStack.Children.Add(deliveredEntry);

                quantityGrid.Children.Add(deliveredStack);

                var returnedStack = new VerticalStackLayout { Spacing = 2 };
                Grid.SetColumn(returnedStack, 1);

                var returnedCaption = new Label { Text = "Came back", FontSize = 11 };
                returnedCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                returnedStack.Children.Add(returnedCaption);

                // The "0" placeholder appears only while ReturnedText is empty, so a blank field
                // reads as nothing returned.
                var returnedEntry = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "0" };
                returnedEntry.SetBinding(Entry.TextProperty, nameof(DeliveryLineRow.ReturnedText));
                returnedEntry.SetBinding(VisualElement.IsEnabledProperty, nameof(DeliveryLineRow.IsEditable));
                returnedEntry.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");
                var returnedBehavior = new NumericEntryBehavior();
                returnedBehavior.SetValue(NumericEntryBehavior.MaxDecimalPlacesProperty, 3);
                returnedEntry.Behaviors.Add(returnedBehavior);
                returnedStack.Children.Add(returnedEntry);

                quantityGrid.Children.Add(returnedStack);

                var reasonStack = new VerticalStackLayout { Spacing = 2 };
                Grid.SetColumn(reasonStack, 2);
                // The reason column appears only while IsReturning is true; the kept row below
                // uses the same flag, so the two show and hide together.
                reasonStack.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryLineRow.IsReturning));

                var reasonCaption = new Label { Text = "Why?", FontSize = 11 };
                reasonCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                reasonStack.Children.Add(reasonCaption);

                var reasonPicker = new Picker { Title = "Pick a reason", FontSize = 14 };
                reasonPicker.SetBinding(Picker.ItemsSourceProperty, nameof(DeliveryLineRow.ReasonNames));
                // SelectedIndex binds two-way by default, so choosing an entry from ReasonNames
                // writes its index back; -1 means nothing is chosen and the picker shows its title
                // instead.
                reasonPicker.SetBinding(Picker.SelectedIndexProperty, nameof(DeliveryLineRow.SelectedReasonIndex));
                reasonPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(DeliveryLineRow.IsEditable));
                reasonPicker.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");
                reasonStack.Children.Add(reasonPicker);

                quantityGrid.Children.Add(reasonStack);

                root.Children.Add(quantityGrid);

                // Shown in the Danger color only while IsOverDelivered is true; its text comes
                // from OverDeliveredLabel.
                var overDeliveredLabel = new Label { FontSize = 12 };
                overDeliveredLabel.SetBinding(Label.TextProperty, nameof(DeliveryLineRow.OverDeliveredLabel));
                overDeliveredLabel.SetDynamicResource(Label.TextColorProperty, "Danger");
                overDeliveredLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryLineRow.IsOverDelivered));
                root.Children.Add(overDeliveredLabel);

                var keptGrid = new Grid {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)),
                    ColumnSpacing = 8
                };
                keptGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryLineRow.IsReturning));

                // Vertically centred so the kept text lines up with the switch in the auto-width
                // column beside it.
                var keptLabel = new Label { FontSize = 12, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(keptLabel, 0);
                keptLabel.SetBinding(Label.TextProperty, nameof(DeliveryLineRow.KeptLabel));
                keptLabel.SetDynamicResource(Label.TextColorProperty, "Warning");
                keptGrid.Children.Add(keptLabel);

                var stockStack = new HorizontalStackLayout { Spacing = 6 };
                Grid.SetColumn(stockStack, 1);

                var stockCaption = new Label { Text = "Back into stock", FontSize = 11, VerticalOptions = LayoutOptions.Center };
                stockCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                stockStack.Children.Add(stockCaption);

                // IsToggled binds two-way by default, so flipping the switch writes IsResaleable
                // on the row.
                var resaleSwitch = new Switch();
                resaleSwitch.SetBinding(Switch.IsToggledProperty, nameof(DeliveryLineRow.IsResaleable));
                resaleSwitch.SetBinding(VisualElement.IsEnabledProperty, nameof(DeliveryLineRow.IsEditable));
                resaleSwitch.SetDynamicResource(Switch.OnColorProperty, "Success");
                stockStack.Children.Add(resaleSwitch);

                keptGrid.Children.Add(stockStack);

                root.Children.Add(keptGrid);
                // The caller gets the root stack, with all the nested grids and stacks already
                // attached as its children.
                return root;
            }
        }
    }
}
