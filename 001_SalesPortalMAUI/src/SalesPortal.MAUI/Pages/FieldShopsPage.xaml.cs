/*
 * Builds the shop list screen in code: a header of search, beat and sort controls with optional
 * notes, a pull-to-refresh shop list, and a footer with map and register buttons, stacked in a
 * three-row grid. Each input, label, list and button uses a typed binding to FieldShopsViewModel,
 * so the page's BindingContext must be that view model for anything to show or respond. The method
 * assigns Content itself, so calling it replaces whatever the page held before.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

[XamlFilePath("Pages\\FieldShopsPage.xaml")]
public partial class FieldShopsPage : ContentPage
{
    private void BuildShopsLayout()
    {
        // One converter instance is shared by the beat note, sort note and status labels. It turns
        // each label's text into visibility, so a null or empty message hides the label instead of
        // leaving a blank row in the header.
        var hasText = new IsStringNotNullOrEmptyConverter();

        var searchBar = new SearchBar { Placeholder = "Search shops" };
        // Two-way, so typing pushes text into SearchText and changes made by the view model show
        // in the bar.
        searchBar.SetBinding(SearchBar.TextProperty, static (FieldShopsViewModel vm) => vm.SearchText, mode: BindingMode.TwoWay);

        var beatPicker = new Picker { Title = "Beat" };
        beatPicker.SetBinding(Picker.ItemsSourceProperty, static (FieldShopsViewModel vm) => vm.BeatOptions);
        // This binds the selected position, not the item, so SelectedBeatIndex is an index into
        // BeatOptions. In MAUI, -1 means nothing is selected.
        beatPicker.SetBinding(Picker.SelectedIndexProperty, static (FieldShopsViewModel vm) => vm.SelectedBeatIndex, mode: BindingMode.TwoWay);

        var sortPicker = new Picker { Title = "Sort" };
        sortPicker.SetBinding(Picker.ItemsSourceProperty, static (FieldShopsViewModel vm) => vm.SortOptions);
        sortPicker.SetBinding(Picker.SelectedIndexProperty, static (FieldShopsViewModel vm) => vm.SelectedSortIndex, mode: BindingMode.TwoWay);

        var beatNoteLabel = new Label();
        beatNoteLabel.SetBinding(Label.TextProperty, static (FieldShopsViewModel vm) => vm.BeatNote);
        beatNoteLabel.SetBinding(VisualElement.IsVisibleProperty, static (FieldShopsViewModel vm) => vm.BeatNote, converter: hasText);

        var sortNoteLabel = new Label();
        sortNoteLabel.SetBinding(Label.TextProperty, static (FieldShopsViewModel vm) => vm.SortNote);
        sortNoteLabel.SetBinding(VisualElement.IsVisibleProperty, static (FieldShopsViewModel vm) => vm.SortNote, converter: hasText);

        var statusLabel = new Label();
        statusLabel.SetBinding(Label.TextProperty, static (FieldShopsViewModel vm) => vm.StatusMessage);
        statusLabel.SetBinding(VisualElement.IsVisibleProperty, static (FieldShopsViewModel vm) => vm.StatusMessage, converter: hasText);

        var shopsView = new CollectionView();
        shopsView.SetBinding(ItemsView.ItemsSourceProperty, static (FieldShopsViewModel vm) => vm.Shops);

        var refreshView = new RefreshView { Content = shopsView };
        // Two-way, so the pull gesture sets IsRefreshing to true and the view model can set it
        // back to false when loading ends. The spinner stays visible until it does.
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, static (FieldShopsViewModel vm) => vm.IsRefreshing, mode: BindingMode.TwoWay);
        refreshView.SetBinding(RefreshView.CommandProperty, static (FieldShopsViewModel vm) => vm.LoadCommand);

        var beatMapButton = new Button();
        beatMapButton.SetBinding(Button.TextProperty, static (FieldShopsViewModel vm) => vm.BeatMapLabel);
        beatMapButton.SetBinding(Button.CommandProperty, static (FieldShopsViewModel vm) => vm.OpenBeatMapCommand);

        var registerShopButton = new Button { Text = "Register shop" };
        registerShopButton.SetBinding(Button.CommandProperty, static (FieldShopsViewModel vm) => vm.RegisterShopCommand);
        // CanRegisterShop is already a bool, so it drives visibility directly with no converter.
        registerShopButton.SetBinding(VisualElement.IsVisibleProperty, static (FieldShopsViewModel vm) => vm.CanRegisterShop);

        var header = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { searchBar, beatPicker, sortPicker, beatNoteLabel, sortNoteLabel, statusLabel }
        };

        var footer = new HorizontalStackLayout
        {
            Spacing = 8,
            Children = { beatMapButton, registerShopButton }
        };

        // The Auto rows size to the header and footer, and the star row gives the list all the
        // remaining height, so the list scrolls inside that space.
        var grid = new Grid
        {
            Padding = 12,
            RowSpacing = 8,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        grid.Add(header, 0, 0);
        grid.Add(refreshView, 0, 1);
        grid.Add(footer, 0, 2);

        Content = grid;
    }
}
