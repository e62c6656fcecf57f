/*
 * Builds the collections screen in code and binds day navigation, totals, lists and
 * pull-to-refresh to the view model.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class CollectionsPage : ContentPage
{
    public CollectionsPage(CollectionsViewModel vm)
    {
        InitializeComponent();
        // Bindings created above resolve only once this view model is assigned.
        BindingContext = vm;
        Lifecycle.OnAppearing(vm.LoadCommand, true);
    }

    private void InitializeComponent()
    {
        Title = "Collections";

        var previousDayButton = new Button { Text = "<" };
        previousDayButton.SetBinding(Button.CommandProperty, static (CollectionsViewModel vm) => vm.PreviousDayCommand);

        var dayLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold
        };
        dayLabel.SetBinding(Label.TextProperty, static (CollectionsViewModel vm) => vm.DayLabel);

        var nextDayButton = new Button { Text = ">" };
        nextDayButton.SetBinding(Button.CommandProperty, static (CollectionsViewModel vm) => vm.NextDayCommand);

        var dayBar = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        dayBar.Add(previousDayButton, 0, 0);
        dayBar.Add(dayLabel, 1, 0);
        dayBar.Add(nextDayButton, 2, 0);

        var totalLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        totalLabel.SetBinding(Label.TextProperty, static (CollectionsViewModel vm) => vm.TotalLabel);

        var cashLabel = new Label();
        cashLabel.SetBinding(Label.TextProperty, static (CollectionsViewModel vm) => vm.CashLabel);

        var digitalLabel = new Label();
        digitalLabel.SetBinding(Label.TextProperty, static (CollectionsViewModel vm) => vm.DigitalLabel);

        var voidedLabel = new Label();
        voidedLabel.SetBinding(Label.TextProperty, static (CollectionsViewModel vm) => vm.VoidedLine);
        voidedLabel.SetBinding(IsVisibleProperty, static (CollectionsViewModel vm) => vm.HasVoidedLine);

        var messageLabel = new Label();
        messageLabel.SetBinding(Label.TextProperty, static (CollectionsViewModel vm) => vm.Message);
        messageLabel.SetBinding(IsVisibleProperty, static (CollectionsViewModel vm) => vm.Message,
            converter: new IsStringNotNullOrEmptyConverter());

        var collectorsHeader = new Label { Text = "By collector", FontAttributes = FontAttributes.Bold };
        var collectorsList = new VerticalStackLayout { Spacing = 4 };
        collectorsList.SetBinding(BindableLayout.ItemsSourceProperty, static (CollectionsViewModel vm) => vm.ByCollector);
        var collectorsSection = new VerticalStackLayout { Spacing = 4, Children = { collectorsHeader, collectorsList } };
        collectorsSection.SetBinding(IsVisibleProperty, static (CollectionsViewModel vm) => vm.HasCollectors);

        var rowsHeader = new Label { Text = "Payments", FontAttributes = FontAttributes.Bold };
        var rowsList = new VerticalStackLayout { Spacing = 4 };
        rowsList.SetBinding(BindableLayout.ItemsSourceProperty, static (CollectionsViewModel vm) => vm.Rows);
        var rowsSection = new VerticalStackLayout { Spacing = 4, Children = { rowsHeader, rowsList } };
        rowsSection.SetBinding(IsVisibleProperty, static (CollectionsViewModel vm) => vm.HasRows);

        var content = new VerticalStackLayout
        {
            Padding = 16,
            Spacing = 12,
            Children =
            {
                dayBar,
                totalLabel,
                cashLabel,
                digitalLabel,
                voidedLabel,
                messageLabel,
                collectorsSection,
                rowsSection
            }
        };

        var refreshView = new RefreshView { Content = new ScrollView { Content = content } };
        refreshView.SetBinding(RefreshView.CommandProperty, static (CollectionsViewModel vm) => vm.LoadCommand);
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, static (CollectionsViewModel vm) => vm.IsRefreshing,
            mode: BindingMode.TwoWay);

        Content = refreshView;
    }
}
