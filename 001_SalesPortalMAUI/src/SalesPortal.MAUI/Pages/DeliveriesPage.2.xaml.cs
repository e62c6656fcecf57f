/*
 * Builds the deliveries page in code, binding controls to DeliveriesViewModel members.
 */
using CommunityToolkit.Maui.Converters;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveriesPage : ContentPage
{
    /// <summary>
    /// The map button shares the list's row, floating at its bottom-right.
    /// </summary>
    private void InitializeComponent()
    {
        var roundTabButton = new Button { Text = "Round" };
        roundTabButton.SetBinding(Button.CommandProperty, nameof(DeliveriesViewModel.ShowRoundCommand));
        roundTabButton.SetBinding(VisualElement.BackgroundColorProperty, nameof(DeliveriesViewModel.RoundTabBackground));
        roundTabButton.SetBinding(Button.TextColorProperty, nameof(DeliveriesViewModel.RoundTabText));

        var doneTabButton = new Button { Text = "Done" };
        doneTabButton.SetBinding(Button.CommandProperty, nameof(DeliveriesViewModel.ShowDoneCommand));
        doneTabButton.SetBinding(VisualElement.BackgroundColorProperty, nameof(DeliveriesViewModel.DoneTabBackground));
        doneTabButton.SetBinding(Button.TextColorProperty, nameof(DeliveriesViewModel.DoneTabText));

        var tabBar = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };
        tabBar.Add(roundTabButton, 0, 0);
        tabBar.Add(doneTabButton, 1, 0);
        tabBar.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveriesViewModel.ShowTabs));

        var previousDayButton = new Button { Text = "<" };
        previousDayButton.SetBinding(Button.CommandProperty, nameof(DeliveriesViewModel.PreviousDayCommand));

        var dayLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
        dayLabel.SetBinding(Label.TextProperty, nameof(DeliveriesViewModel.DayLabel));

        var countLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
        countLabel.SetBinding(Label.TextProperty, nameof(DeliveriesViewModel.CountLabel));

        var nextDayButton = new Button { Text = ">" };
        nextDayButton.SetBinding(Button.CommandProperty, nameof(DeliveriesViewModel.NextDayCommand));

        var dayHeader = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        dayHeader.Add(previousDayButton, 0, 0);
        dayHeader.Add(new VerticalStackLayout { dayLabel, countLabel }, 1, 0);
        dayHeader.Add(nextDayButton, 2, 0);

        var firstTotalCaption = new Label();
        firstTotalCaption.SetBinding(Label.TextProperty, nameof(DeliveriesViewModel.FirstTotalLabel));

        var totalDueLabel = new Label { FontAttributes = FontAttributes.Bold };
        totalDueLabel.SetBinding(Label.TextProperty, new Binding(nameof(DeliveriesViewModel.TotalDue), stringFormat: "{0:C}"));

        var totalCollectedLabel = new Label { FontAttributes = FontAttributes.Bold };
        totalCollectedLabel.SetBinding(Label.TextProperty, new Binding(nameof(DeliveriesViewModel.TotalCollected), stringFormat: "{0:C}"));

        var totals = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };
        totals.Add(new VerticalStackLayout { firstTotalCaption, totalDueLabel }, 0, 0);
        totals.Add(new VerticalStackLayout { new Label { Text = "Collected" }, totalCollectedLabel }, 1, 0);

        var searchBar = new SearchBar { Placeholder = "Search" };
        searchBar.SetBinding(SearchBar.TextProperty, nameof(DeliveriesViewModel.SearchText));

        var sortPicker = new Picker { Title = "Sort" };
        sortPicker.SetBinding(Picker.ItemsSourceProperty, nameof(DeliveriesViewModel.SortOptions));
        sortPicker.SetBinding(Picker.SelectedIndexProperty, nameof(DeliveriesViewModel.SelectedSortIndex));

        var filterBar = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        filterBar.Add(searchBar, 0, 0);
        filterBar.Add(sortPicker, 1, 0);

        var statusLabel = new Label();
        statusLabel.SetBinding(Label.TextProperty, nameof(DeliveriesViewModel.StatusMessage));
        statusLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(DeliveriesViewModel.StatusMessage), converter: new IsStringNotNullOrEmptyConverter()));

        var emptyLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
        emptyLabel.SetBinding(Label.TextProperty, nameof(DeliveriesViewModel.EmptyLabel));

        var dropsList = new CollectionView { EmptyView = emptyLabel };
        dropsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(DeliveriesViewModel.Drops));

        var refreshView = new RefreshView { Content = dropsList };
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(DeliveriesViewModel.IsRefreshing));
        refreshView.SetBinding(RefreshView.CommandProperty, nameof(DeliveriesViewModel.LoadCommand));

        var openMapButton = new Button
        {
            Text = "Open map",
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(16)
        };
        openMapButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DeliveriesViewModel.ShowRoundView));
        openMapButton.SetBinding(Button.CommandProperty, nameof(DeliveriesViewModel.OpenMapCommand));

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        root.Add(tabBar, 0, 0);
        root.Add(dayHeader, 0, 1);
        root.Add(totals, 0, 2);
        root.Add(filterBar, 0, 3);
        root.Add(statusLabel, 0, 4);
        root.Add(refreshView, 0, 5);
        root.Add(openMapButton, 0, 5);

        Content = root;
    }
}
