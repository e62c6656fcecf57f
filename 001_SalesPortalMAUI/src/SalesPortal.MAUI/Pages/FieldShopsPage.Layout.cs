/*
 * Builds the shop page in code, with filters, a status banner, a pull-to-refresh shop list and
 * action buttons, all bound to view model properties and theme resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages
{
    public partial class FieldShopsPage : ContentPage
    {
        /// <summary>
        /// The page grid stacks, top to bottom, the filters, the status banner, the star-sized list
        /// that takes the spare height, and the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            IValueConverter? stringToBool = null;
            if (Application.Current?.Resources.TryGetValue("StringToBool", out var converter) == true)
            {
                stringToBool = converter as IValueConverter;
            }

            Title = "Shops";
            SetDynamicResource(BackgroundColorProperty, "PageBg");

            var mainLayout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto)
                }
            };

            // Filter area: search, beat, sort and notes.
            var filterLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8d,
                Padding = new Thickness(12d, 8d)
            };
            Grid.SetRow(filterLayout, 0);
            filterLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");

            var searchFrame = new Frame
            {
                CornerRadius = 8f,
                Padding = new Thickness(10d, 0d),
                HasShadow = false,
                HeightRequest = 40d,
                Margin = new Thickness(0d, 0d, 0d, 4d)
            };
            Grid.SetRow(searchFrame, 0);
            Grid.SetColumnSpan(searchFrame, 2);
            searchFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");
            searchFrame.SetDynamicResource(Frame.BorderColorProperty, "Border");

            var searchEntry = new Entry
            {
                Placeholder = "Search shops — type 3+ letters of the name",
                FontSize = 14d,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                BackgroundColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            searchEntry.SetBinding(Entry.TextProperty, new Binding(nameof(FieldShopsViewModel.SearchText)));
            searchEntry.SetDynamicResource(Entry.TextColorProperty, "TextPrimary");
            searchEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "TextSubtle");
            searchFrame.Content = searchEntry;
            filterLayout.Children.Add(searchFrame);

            var beatLabel = new Label
            {
                Text = "Beat",
                FontSize = 13d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(beatLabel, 1);
            Grid.SetColumn(beatLabel, 0);
            beatLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
            filterLayout.Children.Add(beatLabel);

            var beatPicker = new Picker
            {
                Title = "Beat",
                FontSize = 13d
            };
            Grid.SetRow(beatPicker, 1);
            Grid.SetColumn(beatPicker, 1);
            beatPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(FieldShopsViewModel.BeatOptions)));
            beatPicker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(FieldShopsViewModel.SelectedBeatIndex)));
            beatPicker.SetDynamicResource(Picker.TextColorProperty, "TextPrimary");
            beatPicker.SetDynamicResource(Picker.TitleColorProperty, "TextSubtle");
            filterLayout.Children.Add(beatPicker);

            var sortLabel = new Label
            {
                Text = "Sort",
                FontSize = 13d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(sortLabel, 2);
            Grid.SetColumn(sortLabel, 0);
            sortLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
            filterLayout.Children.Add(sortLabel);

            var sortPicker = new Picker
            {
                Title = "Sort",
                FontSize = 13d
            };
            Grid.SetRow(sortPicker, 2);
            Grid.SetColumn(sortPicker, 1);
            sortPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(FieldShopsViewModel.SortOptions)));
            sortPicker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(FieldShopsViewModel.SelectedSortIndex)));
            sortPicker.SetDynamicResource(Picker.TextColorProperty, "TextPrimary");
            sortPicker.SetDynamicResource(Picker.TitleColorProperty, "TextSubtle");
            filterLayout.Children.Add(sortPicker);

            var beatNoteLabel = new Label
            {
                FontSize = 11d,
                Margin = new Thickness(0d, 4d, 0d, 0d)
            };
            Grid.SetRow(beatNoteLabel, 3);
            Grid.SetColumnSpan(beatNoteLabel, 2);
            beatNoteLabel.SetBinding(Label.TextProperty, new Binding(nameof(FieldShopsViewModel.BeatNote)));
            beatNoteLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
            beatNoteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(FieldShopsViewModel.BeatNote), converter: stringToBool));
            filterLayout.Children.Add(beatNoteLabel);

            var sortNoteLabel = new Label
            {
                FontSize = 11d,
                Margin = new Thickness(0d, 4d, 0d, 0d)
            };
            Grid.SetRow(sortNoteLabel, 4);
            Grid.SetColumnSpan(sortNoteLabel, 2);
            sortNoteLabel.SetBinding(Label.TextProperty, new Binding(nameof(FieldShopsViewModel.SortNote)));
            sortNoteLabel.SetDynamicResource(Label.TextColorProperty, "Warning");
            sortNoteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(FieldShopsViewModel.SortNote), converter: stringToBool));
            filterLayout.Children.Add(sortNoteLabel);

            mainLayout.Children.Add(filterLayout);

            var statusLabel = new Label
            {
                FontSize = 12d,
                Padding = new Thickness(12d, 8d)
            };
            Grid.SetRow(statusLabel, 1);
            statusLabel.SetBinding(Label.TextProperty, new Binding(nameof(FieldShopsViewModel.StatusMessage)));
            statusLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "WarningTint");
            statusLabel.SetDynamicResource(Label.TextColorProperty, "WarningDeep");
            statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(FieldShopsViewModel.StatusMessage), converter: stringToBool));
            mainLayout.Children.Add(statusLabel);

            // Shop list with pull to refresh.
            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 2);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding(nameof(FieldShopsViewModel.IsRefreshing)));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding(nameof(FieldShopsViewModel.LoadCommand)));

            AllShopList = new CollectionView
            {
                Margin = new Thickness(12d, 12d, 12d, 0d)
            };
            AllShopList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(FieldShopsViewModel.Shops)));

            var emptyLabel = new Label
            {
                Text = "No shops yet.",
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d, 40d, 0d, 0d)
            };
            emptyLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
            AllShopList.EmptyView = emptyLabel;

            AllShopList.ItemTemplate = new DataTemplate(new ShopItemTemplate { root = this }.LoadDataTemplate);
            refreshView.Content = AllShopList;
            mainLayout.Children.Add(refreshView);

            // Bottom actions.
            var actionLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 8d,
                Margin = new Thickness(12d)
            };
            Grid.SetRow(actionLayout, 3);

            var beatMapButton = new Button
            {
                BorderWidth = 1d,
                CornerRadius = 10,
                FontSize = 14d
            };
            Grid.SetColumn(beatMapButton, 0);
            beatMapButton.SetBinding(Button.TextProperty, new Binding(nameof(FieldShopsViewModel.BeatMapLabel)));
            beatMapButton.SetBinding(Button.CommandProperty, new Binding(nameof(FieldShopsViewModel.OpenBeatMapCommand)));
            beatMapButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "SurfaceAlt");
            beatMapButton.SetDynamicResource(Button.TextColorProperty, "TextPrimary");
            beatMapButton.SetDynamicResource(Button.BorderColorProperty, "Border");
            actionLayout.Children.Add(beatMapButton);

            var registerButton = new Button
            {
                Text = "Register new shop",
                CornerRadius = 10,
                FontSize = 14d
            };
            Grid.SetColumn(registerButton, 1);
            registerButton.SetBinding(Button.CommandProperty, new Binding(nameof(FieldShopsViewModel.RegisterShopCommand)));
            registerButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(FieldShopsViewModel.CanRegisterShop)));
            registerButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandBg");
            registerButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
            actionLayout.Children.Add(registerButton);

            mainLayout.Children.Add(actionLayout);

            Content = mainLayout;
        }
    }
}
