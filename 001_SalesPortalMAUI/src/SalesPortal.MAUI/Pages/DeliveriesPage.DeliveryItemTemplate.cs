/*
 * Builds, in code, the visual tree for one delivery row: a rounded card whose labels read from the
 * row's DeliveryListItem and whose tap and buttons call commands found on the list's own context.
 * Bindings with a plain path resolve against the row item. Command bindings instead use the
 * element named "DropList" as their source and reach its BindingContext. Colors come from dynamic
 * resources, so existing cards pick up later resource changes. Each call builds a fresh set of
 * controls.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages {
    public partial class DeliveriesPage : global::Microsoft.Maui.Controls.ContentPage {
        
        private sealed partial class DeliveryItemTemplate {
            
            /// <summary>
            /// Returns the finished card typed as object; nothing built here is cached or shared
            /// between rows.
            /// </summary>
            internal object LoadDataTemplate() {
                // The element is looked up once per row and used below as the source for every
                // command binding, so that paths like BindingContext.OpenDropCommand resolve
                // against the list's context rather than the row item.
                var dropList = root.FindByName("DropList");

                var card = new Frame();
                // SetDynamicResource keeps a link to the "Surface" key, so replacing that resource
                // later recolors existing cards; a plain assignment would fix the color at build
                // time.
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
                card.CornerRadius = 12F;
                card.Padding = new Thickness(14D);
                // Only the bottom margin is set, giving 10 units between stacked cards.
                card.Margin = new Thickness(0D, 0D, 0D, 10D);
                card.SetDynamicResource(Frame.BorderColorProperty, "Border");
                card.HasShadow = false;

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenDropCommand", source: dropList));
                // The path "." passes the row's DeliveryListItem itself, so the command handler
                // knows which drop was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                card.GestureRecognizers.Add(tap);

                var body = new VerticalStackLayout();
                body.Spacing = 6D;

                var header = new Grid();
                // The star column takes the remaining width for the shop name; the auto column
                // sizes to the status text and holds it at the right edge.
                header.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto));

                var shopName = new Label();
                Grid.SetColumn(shopName, 0);
                shopName.SetBinding(Label.TextProperty, nameof(DeliveryListItem.ShopName));
                shopName.FontSize = 16D;
                shopName.FontAttributes = FontAttributes.Bold;
                shopName.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
                header.Children.Add(shopName);

                var status = new Label();
                Grid.SetColumn(status, 1);
                status.SetBinding(Label.TextProperty, nameof(DeliveryListItem.StatusLabel));
                status.FontSize = 12D;
                status.FontAttributes = FontAttributes.Bold;
                // The color is read from the item instead of a theme key, so each status can carry
                // its own color.
                status.SetBinding(Label.TextColorProperty, nameof(DeliveryListItem.StatusColor));
                header.Children.Add(status);
                body.Children.Add(header);

                var date = new Label();
                date.SetBinding(Label.TextProperty, nameof(DeliveryListItem.DateLabel));
                date.FontSize = 12D;
                date.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                body.Children.Add(date);

                var deliveryPerson = new Label();
                deliveryPerson.SetBinding(Label.TextProperty, nameof(DeliveryListItem.DeliveryPersonLabel));
                deliveryPerson.FontSize = 12D;
                deliveryPerson.FontAttributes = FontAttributes.Bold;
                deliveryPerson.SetDynamicResource(Label.TextColorProperty, "TextMuted");
                // The label is hidden whenever HasDeliveryPerson is false.
                deliveryPerson.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryListItem.HasDeliveryPerson));
                body.Children.Add(deliveryPerson);

                var bill = new Label();
                bill.SetBinding(Label.TextProperty, nameof(DeliveryListItem.BillLabel));
                bill.FontSize = 12D;
                bill.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                body.Children.Add(bill);

                var address = new Label();
                address.SetBinding(Label.TextProperty, nameof(DeliveryListItem.ShopAddress));
                address.FontSize = 12D;
                address.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                body.Children.Add(address);

                var phone = new Label();
                phone.SetBinding(Label.TextProperty, nameof(DeliveryListItem.ShopPhone));
                phone.FontSize = 13D;
                phone.SetDynamicResource(Label.TextColorProperty, "Brand");
                // The phone label and the Call button below both bind visibility to HasPhone, so
                // they appear and disappear together.
                phone.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryListItem.HasPhone));
                body.Children.Add(phone);

                var outcome = new Label();
                outcome.SetBinding(Label.TextProperty, nameof(DeliveryListItem.OutcomeLabel));
                outcome.FontSize = 12D;
                outcome.SetDynamicResource(Label.TextColorProperty, "Warning");
                // Shown only for completed items; the Navigate button below uses the inverted
                // value, so a completed row shows the outcome and no Navigate button.
                outcome.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryListItem.IsCompleted));
                body.Children.Add(outcome);

                var footer = new Grid();
                // Three columns: the amount fills the star column, and the two buttons size to
                // their text with 8 units between columns.
                footer.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto));
                footer.ColumnSpacing = 8D;
                footer.Margin = new Thickness(0D, 4D, 0D, 0D);

                var amount = new Label();
                Grid.SetColumn(amount, 0);
                amount.SetBinding(Label.TextProperty, nameof(DeliveryListItem.AmountLabel));
                amount.FontSize = 15D;
                amount.FontAttributes = FontAttributes.Bold;
                amount.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
                amount.VerticalOptions = LayoutOptions.Center;
                footer.Children.Add(amount);

                var callButton = new Button();
                Grid.SetColumn(callButton, 1);
                callButton.Text = "Call";
                callButton.FontSize = 12D;
                callButton.Padding = new Thickness(12D, 4D);
                callButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveryListItem.HasPhone));
                callButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandTint");
                callButton.SetDynamicResource(Button.TextColorProperty, "Brand");
                callButton.CornerRadius = 8;
                // Uses the same list-sourced command pattern as the card tap, with the row item as
                // parameter.
                callButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CallShopCommand", source: dropList));
                callButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                footer.Children.Add(callButton);

                var navigateButton = new Button();
                Grid.SetColumn(navigateButton, 2);
                navigateButton.Text = "Navigate";
                navigateButton.FontSize = 12D;
                navigateButton.Padding = new Thickness(12D, 4D);
                // The converter is looked up in the page's resources first, then in the
                // application's. If neither has it, invertBool stays null and the binding gets no
                // converter. A resource that is not an IValueConverter makes the cast below throw.
                if (!root.Resources.TryGetValue("InvertBoolConverter", out var invertBool))
                    Application.Current?.Resources.TryGetValue("InvertBoolConverter", out invertBool);
                // With the inverting converter, IsCompleted true gives IsVisible false, and
                // IsCompleted false shows the button.
                navigateButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(DeliveryListItem.IsCompleted), converter: (IValueConverter)invertBool));
                navigateButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandTint");
                navigateButton.SetDynamicResource(Button.TextColorProperty, "Brand");
                navigateButton.CornerRadius = 8;
                navigateButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.NavigateCommand", source: dropList));
                navigateButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                footer.Children.Add(navigateButton);

                body.Children.Add(footer);
                // The stack becomes the card's single child, and the card is the root handed back
                // for the row.
                card.Content = body;
                return card;
            }
        }
    }
}
