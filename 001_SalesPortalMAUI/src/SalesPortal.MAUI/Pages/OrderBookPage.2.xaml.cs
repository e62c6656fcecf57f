/*
 * Builds the order book screen in code, with filters and search above a pull-to-refresh order
 * list, all bound to one view model.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderBookPage : ContentPage
{
    public OrderBookPage()
    {
        InitializeComponent();
        // App.Services must be set before this page is created; the bindings made above resolve
        // once this context is assigned.
        BindingContext = App.Services!.GetRequiredService<OrderBookViewModel>();
    }

    private void InitializeComponent()
    {
        var heading = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold };
        heading.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.Heading);

        var count = new Label();
        count.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.Count);

        var totalValue = new Label();
        totalValue.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.TotalValue, stringFormat: "{0:N2}");

        var pendingValue = new Label();
        pendingValue.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.PendingValue, stringFormat: "{0:N2}");

        var summary = new HorizontalStackLayout { Spacing = 16 };
        summary.Children.Add(count);
        summary.Children.Add(totalValue);
        summary.Children.Add(pendingValue);

        var filterPicker = new Picker();
        filterPicker.SetBinding(Picker.ItemsSourceProperty, static (OrderBookViewModel vm) => vm.Filters);
        filterPicker.SetBinding(Picker.SelectedIndexProperty, static (OrderBookViewModel vm) => vm.SelectedFilterIndex, BindingMode.TwoWay);

        var previousDay = new Button { Text = "‹" };
        previousDay.SetBinding(Button.CommandProperty, static (OrderBookViewModel vm) => vm.PreviousDayCommand);

        var dayLabel = new Label { VerticalOptions = LayoutOptions.Center };
        dayLabel.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.DayLabel);

        var nextDay = new Button { Text = "›" };
        nextDay.SetBinding(Button.CommandProperty, static (OrderBookViewModel vm) => vm.NextDayCommand);

        var dayStepper = new HorizontalStackLayout { Spacing = 8 };
        dayStepper.SetBinding(IsVisibleProperty, static (OrderBookViewModel vm) => vm.ShowDayStepper);
        dayStepper.Children.Add(previousDay);
        dayStepper.Children.Add(dayLabel);
        dayStepper.Children.Add(nextDay);

        var personPicker = new Picker();
        personPicker.SetBinding(IsVisibleProperty, static (OrderBookViewModel vm) => vm.CanFilterByPerson);
        personPicker.SetBinding(Picker.ItemsSourceProperty, static (OrderBookViewModel vm) => vm.People);
        personPicker.SetBinding(Picker.SelectedIndexProperty, static (OrderBookViewModel vm) => vm.SelectedPersonIndex, BindingMode.TwoWay);

        var routePicker = new Picker();
        routePicker.SetBinding(Picker.ItemsSourceProperty, static (OrderBookViewModel vm) => vm.Routes);
        routePicker.SetBinding(Picker.SelectedIndexProperty, static (OrderBookViewModel vm) => vm.SelectedRouteIndex, BindingMode.TwoWay);

        var searchEntry = new Entry { Placeholder = "Search", HorizontalOptions = LayoutOptions.Fill };
        searchEntry.SetBinding(Entry.TextProperty, static (OrderBookViewModel vm) => vm.SearchText, BindingMode.TwoWay);
        searchEntry.SetBinding(Entry.ReturnCommandProperty, static (OrderBookViewModel vm) => vm.SearchCommand);

        var searchButton = new Button { Text = "Search" };
        searchButton.SetBinding(Button.CommandProperty, static (OrderBookViewModel vm) => vm.SearchCommand);

        var searchRow = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            }
        };
        searchRow.Add(searchEntry, 0, 0);
        searchRow.Add(searchButton, 1, 0);

        var activeFilterNote = new Label { FontSize = 12 };
        activeFilterNote.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.ActiveFilterNote);
        activeFilterNote.SetBinding(IsVisibleProperty, static (OrderBookViewModel vm) => vm.HasActiveFilterNote);

        var truncatedNote = new Label { FontSize = 12 };
        truncatedNote.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.TruncatedNote);
        truncatedNote.SetBinding(IsVisibleProperty, static (OrderBookViewModel vm) => vm.HasTruncatedNote);

        var message = new Label();
        message.SetBinding(Label.TextProperty, static (OrderBookViewModel vm) => vm.Message);
        message.SetBinding(IsVisibleProperty, static (OrderBookViewModel vm) => vm.Message, converter: new IsStringNotNullOrEmptyConverter());

        var header = new VerticalStackLayout { Spacing = 8, Padding = new Thickness(12) };
        header.Children.Add(heading);
        header.Children.Add(summary);
        header.Children.Add(filterPicker);
        header.Children.Add(dayStepper);
        header.Children.Add(personPicker);
        header.Children.Add(routePicker);
        header.Children.Add(searchRow);
        header.Children.Add(activeFilterNote);
        header.Children.Add(truncatedNote);
        header.Children.Add(message);

        var orders = new CollectionView();
        orders.SetBinding(ItemsView.ItemsSourceProperty, static (OrderBookViewModel vm) => vm.Orders);

        var refreshView = new RefreshView { Content = orders };
        refreshView.SetBinding(RefreshView.CommandProperty, static (OrderBookViewModel vm) => vm.LoadCommand);
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, static (OrderBookViewModel vm) => vm.IsRefreshing, BindingMode.TwoWay);

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star }
            }
        };
        root.Add(header, 0, 0);
        root.Add(refreshView, 0, 1);

        Content = root;
    }
}
