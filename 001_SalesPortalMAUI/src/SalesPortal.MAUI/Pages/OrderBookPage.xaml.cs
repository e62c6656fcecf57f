/*
 * Builds the order screen in code, binding each control by property name to whatever binding
 * context the page later receives.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>Salesman's "orders only" friendly view. The date stepper, the status switcher and the
/// per-person / route pickers all live on this page together with the shop / order / bill-number
/// search; this page just binds to <see cref="OrderBookViewModel"/> — all filtering and the load
/// happen there.</summary>
public partial class OrderBookPage : ContentPage
{
    private CollectionView OrderList;

    public OrderBookPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Needs a "StringToBool" converter in the application resources, or the indexer throws during
    /// construction.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Orders";
        this.SetDynamicResource(BackgroundColorProperty, "PageBg");

        // Summary: heading and order count on the left, value totals on the right.
        var headingLabel = new Label { FontSize = 12 };
        headingLabel.SetBinding(Label.TextProperty, "Heading");
        headingLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");

        var countLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0} orders"));
        countLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");

        var titleStack = new VerticalStackLayout { Children = { headingLabel, countLabel } };

        var valueCaption = new Label
        {
            Text = "Value",
            FontSize = 11,
            HorizontalTextAlignment = TextAlignment.End
        };
        valueCaption.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");

        var totalLabel = new Label
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.End
        };
        totalLabel.SetBinding(Label.TextProperty, new Binding("TotalValue", stringFormat: "{0:N2}"));
        totalLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkSuccess");

        var pendingLabel = new Label
        {
            FontSize = 11,
            HorizontalTextAlignment = TextAlignment.End
        };
        pendingLabel.SetBinding(Label.TextProperty, new Binding("PendingValue", stringFormat: "{0:N2} still owed"));
        pendingLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkWarning");

        var valueStack = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Children = { valueCaption, totalLabel, pendingLabel }
        };

        var summaryGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        summaryGrid.Add(titleStack, 0);
        summaryGrid.Add(valueStack, 1);

        // Status switcher.
        var filterPicker = new Picker { FontSize = 13, Title = "Show" };
        filterPicker.SetBinding(Picker.ItemsSourceProperty, "Filters");
        filterPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedFilterIndex");
        filterPicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
        filterPicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");

        // Date stepper.
        var previousDayButton = new Button
        {
            Text = "‹",
            BackgroundColor = Colors.Transparent,
            FontSize = 22,
            Padding = new Thickness(10, 0)
        };
        previousDayButton.SetBinding(Button.CommandProperty, "PreviousDayCommand");
        previousDayButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");

        var dayLabel = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        dayLabel.SetBinding(Label.TextProperty, "DayLabel");
        dayLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");

        var nextDayButton = new Button
        {
            Text = "›",
            BackgroundColor = Colors.Transparent,
            FontSize = 22,
            Padding = new Thickness(10, 0)
        };
        nextDayButton.SetBinding(Button.CommandProperty, "NextDayCommand");
        nextDayButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");

        var dayStepperGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        dayStepperGrid.SetBinding(IsVisibleProperty, "ShowDayStepper");
        dayStepperGrid.Add(previousDayButton, 0);
        dayStepperGrid.Add(dayLabel, 1);
        dayStepperGrid.Add(nextDayButton, 2);

        // Salesperson and route pickers.
        var personPicker = new Picker
        {
            FontSize = 13,
            Title = "Salesperson",
            ItemDisplayBinding = new Binding("Label")
        };
        personPicker.SetBinding(Picker.ItemsSourceProperty, "People");
        personPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedPersonIndex");
        personPicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
        personPicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");

        var routePicker = new Picker
        {
            FontSize = 13,
            Title = "Area / beat",
            ItemDisplayBinding = new Binding("Label")
        };
        routePicker.SetBinding(Picker.ItemsSourceProperty, "Routes");
        routePicker.SetBinding(Picker.SelectedIndexProperty, "SelectedRouteIndex");
        routePicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
        routePicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");

        var pickerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 8
        };
        pickerGrid.SetBinding(IsVisibleProperty, "CanFilterByPerson");
        pickerGrid.Add(personPicker, 0);
        pickerGrid.Add(routePicker, 1);

        // Search.
        var searchEntry = new Entry
        {
            Placeholder = "Shop, order or bill number",
            FontSize = 13
        };
        searchEntry.SetBinding(Entry.TextProperty, "SearchText");
        searchEntry.SetBinding(Entry.ReturnCommandProperty, "SearchCommand");
        searchEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "TextSubtle");
        searchEntry.SetDynamicResource(Entry.TextColorProperty, "OnDarkTitle");

        var findButton = new Button
        {
            Text = "Find",
            CornerRadius = 8,
            HeightRequest = 40,
            Padding = new Thickness(14, 0),
            FontSize = 13
        };
        findButton.SetBinding(Button.CommandProperty, "SearchCommand");
        findButton.SetDynamicResource(BackgroundColorProperty, "BrandBg");
        findButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");

        var searchGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 8
        };
        searchGrid.Add(searchEntry, 0);
        searchGrid.Add(findButton, 1);

        // Notes and errors.
        var activeFilterLabel = new Label { FontSize = 11 };
        activeFilterLabel.SetBinding(Label.TextProperty, "ActiveFilterNote");
        activeFilterLabel.SetBinding(IsVisibleProperty, "HasActiveFilterNote");
        activeFilterLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");

        var truncatedLabel = new Label { FontSize = 11 };
        truncatedLabel.SetBinding(Label.TextProperty, "TruncatedNote");
        truncatedLabel.SetBinding(IsVisibleProperty, "HasTruncatedNote");
        truncatedLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkWarning");

        var messageLabel = new Label { FontSize = 12 };
        messageLabel.SetBinding(Label.TextProperty, "Message");
        messageLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkDanger");
        messageLabel.SetBinding(IsVisibleProperty, new Binding("Message",
            converter: (IValueConverter)Application.Current!.Resources["StringToBool"]));

        var header = new VerticalStackLayout
        {
            Padding = new Thickness(16, 12),
            Spacing = 8,
            Children =
            {
                summaryGrid,
                filterPicker,
                dayStepperGrid,
                pickerGrid,
                searchGrid,
                activeFilterLabel,
                truncatedLabel,
                messageLabel
            }
        };
        header.SetDynamicResource(BackgroundColorProperty, "HeaderBg");

        // Order list.
        var noOrdersLabel = new Label
        {
            Text = "No orders",
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Center
        };
        noOrdersLabel.SetDynamicResource(Label.TextColorProperty, "TextMuted");

        var noMatchLabel = new Label
        {
            Text = "Nothing matches this filter. Step back a day, or switch to All orders.",
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
        noMatchLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");

        OrderList = new CollectionView
        {
            StyleId = "OrderList",
            EmptyView = new VerticalStackLayout
            {
                Padding = new Thickness(24),
                VerticalOptions = LayoutOptions.Center,
                Children = { noOrdersLabel, noMatchLabel }
            },
            ItemTemplate = new DataTemplate(LoadOrderRowTemplate)
        };
        OrderList.SetBinding(ItemsView.ItemsSourceProperty, "Orders");

        var refreshView = new RefreshView { Content = OrderList };
        refreshView.SetBinding(RefreshView.CommandProperty, "LoadCommand");
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

        var root = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        root.Add(header, 0, 0);
        root.Add(refreshView, 0, 1);

        Content = root;
    }
}
