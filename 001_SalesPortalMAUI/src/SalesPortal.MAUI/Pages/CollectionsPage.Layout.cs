/*
 * Builds the collections page in code: a day header with totals and messages above refreshable
 * lists, all bound by name to CollectionsViewModel and styled by dynamic resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class CollectionsPage : ContentPage
{
    /// <summary>The x:Name field of the generated layout, which assigns it; the row template binds its commands through it.</summary>
    private CollectionView RowList;

    /// <summary>
    /// The attribute tells the compiler that RowList is set when this returns, because this method
    /// is its only assignment; it needs the app-level "StringToBool" resource.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(RowList))]
    private void InitializeComponent()
    {
        Title = "Collections";
        this.SetDynamicResource(BackgroundColorProperty, "PageBg");

        var rootGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        // Day header
        var header = new VerticalStackLayout
        {
            Padding = new Thickness(16, 12),
            Spacing = 8
        };
        Grid.SetRow(header, 0);
        header.SetDynamicResource(BackgroundColorProperty, "HeaderBg");

        var dayGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };

        var previousDayButton = new Button
        {
            Text = "‹",
            FontSize = 20,
            WidthRequest = 44,
            HeightRequest = 40,
            Padding = new Thickness(0),
            BackgroundColor = Colors.Transparent
        };
        Grid.SetColumn(previousDayButton, 0);
        previousDayButton.SetBinding(Button.CommandProperty, nameof(CollectionsViewModel.PreviousDayCommand));
        previousDayButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        dayGrid.Children.Add(previousDayButton);

        var dayLabel = new Label
        {
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(dayLabel, 1);
        dayLabel.SetBinding(Label.TextProperty, nameof(CollectionsViewModel.DayLabel));
        dayLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        dayGrid.Children.Add(dayLabel);

        var nextDayButton = new Button
        {
            Text = "›",
            FontSize = 20,
            WidthRequest = 44,
            HeightRequest = 40,
            Padding = new Thickness(0),
            BackgroundColor = Colors.Transparent
        };
        Grid.SetColumn(nextDayButton, 2);
        nextDayButton.SetBinding(Button.CommandProperty, nameof(CollectionsViewModel.NextDayCommand));
        nextDayButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        dayGrid.Children.Add(nextDayButton);

        header.Children.Add(dayGrid);

        // Totals
        var totalsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 8
        };

        var collectedStack = new VerticalStackLayout();
        Grid.SetColumn(collectedStack, 0);
        var collectedCaption = new Label { Text = "COLLECTED", FontSize = 10 };
        collectedCaption.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        collectedStack.Children.Add(collectedCaption);
        var totalLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        totalLabel.SetBinding(Label.TextProperty, nameof(CollectionsViewModel.TotalLabel));
        totalLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        collectedStack.Children.Add(totalLabel);
        totalsGrid.Children.Add(collectedStack);

        var cashStack = new VerticalStackLayout();
        Grid.SetColumn(cashStack, 1);
        var cashCaption = new Label { Text = "CASH", FontSize = 10 };
        cashCaption.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        cashStack.Children.Add(cashCaption);
        var cashLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        cashLabel.SetBinding(Label.TextProperty, nameof(CollectionsViewModel.CashLabel));
        cashLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        cashStack.Children.Add(cashLabel);
        totalsGrid.Children.Add(cashStack);

        var digitalStack = new VerticalStackLayout();
        Grid.SetColumn(digitalStack, 2);
        var digitalCaption = new Label { Text = "UPI / BANK", FontSize = 10 };
        digitalCaption.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        digitalStack.Children.Add(digitalCaption);
        var digitalLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        digitalLabel.SetBinding(Label.TextProperty, nameof(CollectionsViewModel.DigitalLabel));
        digitalLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        digitalStack.Children.Add(digitalLabel);
        totalsGrid.Children.Add(digitalStack);

        header.Children.Add(totalsGrid);

        var voidedLabel = new Label { FontSize = 11 };
        voidedLabel.SetBinding(Label.TextProperty, nameof(CollectionsViewModel.VoidedLine));
        voidedLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkWarning");
        voidedLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionsViewModel.HasVoidedLine));
        header.Children.Add(voidedLabel);

        var messageLabel = new Label { FontSize = 12 };
        messageLabel.SetBinding(Label.TextProperty, nameof(CollectionsViewModel.Message));
        messageLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        var stringToBool = (IValueConverter)Application.Current!.Resources["StringToBool"];
        messageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(CollectionsViewModel.Message), converter: stringToBool));
        header.Children.Add(messageLabel);

        rootGrid.Children.Add(header);

        // Lists
        var refreshView = new RefreshView();
        Grid.SetRow(refreshView, 1);
        refreshView.SetBinding(RefreshView.CommandProperty, nameof(CollectionsViewModel.LoadCommand));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(CollectionsViewModel.IsRefreshing));

        var listStack = new VerticalStackLayout
        {
            Padding = new Thickness(12),
            Spacing = 10
        };

        var perPersonLabel = new Label { Text = "Per person", FontSize = 13, FontAttributes = FontAttributes.Bold };
        perPersonLabel.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        perPersonLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionsViewModel.HasCollectors));
        listStack.Children.Add(perPersonLabel);

        var collectorList = new CollectionView();
        collectorList.SetBinding(ItemsView.ItemsSourceProperty, nameof(CollectionsViewModel.ByCollector));
        collectorList.ItemTemplate = CreateCollectorRowTemplate();
        listStack.Children.Add(collectorList);

        var everyCollectionLabel = new Label { Text = "Every collection", FontSize = 13, FontAttributes = FontAttributes.Bold };
        everyCollectionLabel.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        everyCollectionLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionsViewModel.HasRows));
        listStack.Children.Add(everyCollectionLabel);

        RowList = new CollectionView { StyleId = "RowList" };
        RowList.SetBinding(ItemsView.ItemsSourceProperty, nameof(CollectionsViewModel.Rows));

        var emptyView = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            VerticalOptions = LayoutOptions.Center
        };
        var emptyTitle = new Label
        {
            Text = "Nothing collected on this day",
            FontSize = 15,
            HorizontalOptions = LayoutOptions.Center
        };
        emptyTitle.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        emptyView.Children.Add(emptyTitle);
        var emptyHint = new Label
        {
            Text = "Money taken at a shop door appears here as soon as the delivery syncs.",
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
        emptyHint.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        emptyView.Children.Add(emptyHint);
        RowList.EmptyView = emptyView;

        RowList.ItemTemplate = CreateRowTemplate();
        listStack.Children.Add(RowList);

        var scrollView = new ScrollView { Content = listStack };
        refreshView.Content = scrollView;
        rootGrid.Children.Add(refreshView);

        Content = rootGrid;
    }
}
