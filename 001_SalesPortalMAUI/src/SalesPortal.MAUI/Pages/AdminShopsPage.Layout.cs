/*
 * Builds the admin shops screen in code, with a header for counts, search, filters and a closed
 * toggle, a pull-to-refresh shop list and an add button, all bound to the injected view model.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminShopsPage : ContentPage
{
    public AdminShopsPage(AdminShopsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    /// <summary>Reloads on every return, so a shop just added or edited shows as it now is.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The cast assumes BindingContext is still the AdminShopsViewModel set in the constructor.
        await ((AdminShopsViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        var countLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        countLabel.SetBinding(Label.TextProperty, new Binding("Shops.Count", stringFormat: "Shops ({0})"));

        var pendingLabel = new Label();
        pendingLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdminShopsViewModel.PendingCount), stringFormat: "{0} pending"));
        pendingLabel.SetBinding(IsVisibleProperty, new Binding(nameof(AdminShopsViewModel.PendingCount), converter: new IntToBoolConverter()));

        var searchEntry = new Entry { Placeholder = "Search", ReturnType = ReturnType.Search };
        searchEntry.SetBinding(Entry.TextProperty, new Binding(nameof(AdminShopsViewModel.Search), BindingMode.TwoWay));
        searchEntry.SetBinding(Entry.ReturnCommandProperty, new Binding(nameof(AdminShopsViewModel.SearchCommand)));

        var searchButton = new Button { Text = "Search" };
        searchButton.SetBinding(Button.CommandProperty, new Binding(nameof(AdminShopsViewModel.SearchCommand)));

        var clearButton = new Button { Text = "Clear" };
        clearButton.SetBinding(Button.CommandProperty, new Binding(nameof(AdminShopsViewModel.ClearSearchCommand)));
        clearButton.SetBinding(IsVisibleProperty, new Binding(nameof(AdminShopsViewModel.HasSearch)));

        var searchRow = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 6
        };
        searchRow.Add(searchEntry, 0, 0);
        searchRow.Add(searchButton, 1, 0);
        searchRow.Add(clearButton, 2, 0);

        var filterPicker = new Picker { Title = "Status" };
        filterPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(AdminShopsViewModel.StatusFilters)));
        filterPicker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(AdminShopsViewModel.SelectedFilterIndex), BindingMode.TwoWay));

        var sortPicker = new Picker { Title = "Sort" };
        sortPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(AdminShopsViewModel.SortOptions)));
        sortPicker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(AdminShopsViewModel.SelectedSortIndex), BindingMode.TwoWay));

        var closedSwitch = new Switch();
        closedSwitch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(AdminShopsViewModel.ShowClosed), BindingMode.TwoWay));

        var closedRow = new HorizontalStackLayout
        {
            Spacing = 6,
            Children =
            {
                new Label { Text = "Show closed", VerticalOptions = LayoutOptions.Center },
                closedSwitch
            }
        };

        var messageLabel = new Label();
        messageLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdminShopsViewModel.Message)));
        messageLabel.SetBinding(IsVisibleProperty, new Binding(nameof(AdminShopsViewModel.Message), converter: new IsStringNotNullOrEmptyConverter()));

        var header = new VerticalStackLayout
        {
            Spacing = 8,
            Padding = new Thickness(12),
            Children =
            {
                countLabel,
                pendingLabel,
                searchRow,
                filterPicker,
                sortPicker,
                closedRow,
                messageLabel
            }
        };

        var shopsList = new CollectionView();
        shopsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(AdminShopsViewModel.Shops)));
        shopsList.ItemTemplate = new DataTemplate(CreateShopCard);

        var refreshView = new RefreshView { Content = shopsList };
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding(nameof(AdminShopsViewModel.LoadCommand)));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding(nameof(AdminShopsViewModel.IsRefreshing), BindingMode.TwoWay));

        var addButton = new Button { Text = "Add shop", Margin = new Thickness(12) };
        addButton.SetBinding(Button.CommandProperty, new Binding(nameof(AdminShopsViewModel.AddShopCommand)));

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        root.Add(header, 0, 0);
        root.Add(refreshView, 0, 1);
        root.Add(addButton, 0, 2);

        Content = root;
    }
}
