/*
 * Builds the admin screen that lists a route's shops in order. The page takes its view model
 * through its constructor, and a nested builder produces each row's view in code. Each row binds
 * to one shop item for its position, name and address. Its move up, move down and remove buttons
 * look past that item to the page's view model for their commands, and pass the item itself as the
 * parameter. Colours come from theme resource keys, except the remove button's transparent
 * background.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages
{
    public partial class AdminRouteShopsPage : ContentPage
    {
        public AdminRouteShopsPage(AdminRouteShopsViewModel vm)
        {
            InitializeComponent();
            // Elements declared in the page's markup inherit this context. The rows' ancestor-type
            // command bindings also search for this view model.
            BindingContext = vm;
        }

        private sealed class ShopRowTemplate
        {
            /// <summary>
            /// Returns a Frame holding a five-column grid, typed as object. Every binding below
            /// without an explicit source resolves against the shop item that the row is bound to.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var frame = new Frame
                {
                    Margin = new Thickness(12, 6, 12, 0),
                    Padding = new Thickness(10),
                    CornerRadius = 10,
                    HasShadow = false
                };
                // A dynamic resource is looked up by key in the resource dictionaries and
                // re-applied if that resource changes, so rows follow a theme switch without being
                // rebuilt.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
                frame.SetDynamicResource(Frame.BorderColorProperty, "Border");

                // Only the second column is Star, so the details take whatever width the number
                // and three 40-wide buttons leave.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto)),
                    ColumnSpacing = 6
                };

                // The fixed width of 24 gives every row's number column the same size, so names
                // line up whether the position has one digit or two.
                var positionLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 24
                };
                positionLabel.SetBinding(Label.TextProperty, nameof(BeatShop.Position));
                positionLabel.SetDynamicResource(Label.TextColorProperty, "Brand");
                Grid.SetColumn(positionLabel, 0);
                grid.Children.Add(positionLabel);

                var details = new VerticalStackLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(details, 1);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(BeatShop.ShopName));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
                details.Children.Add(nameLabel);

                // Tail truncation keeps a long address on one line inside the Star column instead
                // of widening the row.
                var addressLabel = new Label
                {
                    FontSize = 12,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                addressLabel.SetBinding(Label.TextProperty, nameof(BeatShop.Address));
                addressLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
                // When HasAddress is false the label is hidden and takes no space, so the name
                // sits alone without an empty line under it.
                addressLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(BeatShop.HasAddress));
                details.Children.Add(addressLabel);

                grid.Children.Add(details);

                var moveUpButton = new Button
                {
                    Text = "↑",
                    FontSize = 16,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Padding = new Thickness(0),
                    CornerRadius = 8
                };
                Grid.SetColumn(moveUpButton, 2);
                moveUpButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandTint");
                moveUpButton.SetDynamicResource(Button.TextColorProperty, "Brand");
                // FindAncestorBindingContext walks up the visual tree to the first element whose
                // binding context is an AdminRouteShopsViewModel. This finds the command there,
                // not on the shop item.
                moveUpButton.SetBinding(Button.CommandProperty, new Binding("MoveUpCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminRouteShopsViewModel))));
                // The "." path binds to the row's own context, so the command receives the shop
                // being moved.
                moveUpButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(moveUpButton);

                var moveDownButton = new Button
                {
                    Text = "↓",
                    FontSize = 16,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Padding = new Thickness(0),
                    CornerRadius = 8
                };
                Grid.SetColumn(moveDownButton, 3);
                moveDownButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandTint");
                moveDownButton.SetDynamicResource(Button.TextColorProperty, "Brand");
                // Same ancestor lookup as the up button, pointing at the move-down command.
                moveDownButton.SetBinding(Button.CommandProperty, new Binding("MoveDownCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminRouteShopsViewModel))));
                moveDownButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(moveDownButton);

                var removeButton = new Button
                {
                    Text = "✕",
                    FontSize = 15,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Padding = new Thickness(0),
                    CornerRadius = 8,
                    BackgroundColor = Colors.Transparent
                };
                Grid.SetColumn(removeButton, 4);
                removeButton.SetDynamicResource(Button.TextColorProperty, "Danger");
                // The remove command gets the shop through the same ancestor lookup and "."
                // parameter as the move buttons.
                removeButton.SetBinding(Button.CommandProperty, new Binding("RemoveShopCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminRouteShopsViewModel))));
                removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(removeButton);

                // The grid becomes the frame's single child, so the rounded themed border wraps
                // the whole row.
                frame.Content = grid;
                return frame;
            }
        }
    }
}
