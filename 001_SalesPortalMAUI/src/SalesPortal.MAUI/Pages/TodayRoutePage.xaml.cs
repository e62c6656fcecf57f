/*
 * Builds the Today page in code: header, check-in card, refreshable shop list and bottom buttons,
 * all data-bound.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using LineBreakMode = Microsoft.Maui.LineBreakMode;
namespace SalesPortal.MAUI.Pages;
public partial class TodayRoutePage : global::Microsoft.Maui.Controls.ContentPage
{
    /// <summary>
    /// Converters are looked up in page resources first, then application resources.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("ShopList")]
    private void InitializeComponent()
    {
        IValueConverter FindConverter(string key) =>
            (IValueConverter)(Resources.TryGetValue(key, out var value) ? value : Application.Current!.Resources[key]);

        ShopList = new CollectionView { StyleId = "ShopList" };
        var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("ShopList", ShopList);

        Title = "Today";
        this.SetDynamicResource(BackgroundColorProperty, "PageBg");

        var layout = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto))
        };

        // Header with day, route and shop count
        var header = new Frame { CornerRadius = 0, Padding = new Thickness(20, 16), HasShadow = false };
        Grid.SetRow(header, 0);
        header.SetDynamicResource(BackgroundColorProperty, "BrandBg");
        var headerStack = new VerticalStackLayout { Spacing = 4 };

        var dayLabel = new Label { FontSize = 13 };
        dayLabel.SetBinding(Label.TextProperty, new Binding("DayLabel"));
        dayLabel.SetDynamicResource(Label.TextColorProperty, "OnBrandMuted");
        headerStack.Children.Add(dayLabel);

        var routeNameLabel = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold };
        routeNameLabel.SetBinding(Label.TextProperty, new Binding("RouteName"));
        routeNameLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        headerStack.Children.Add(routeNameLabel);

        var countRow = new HorizontalStackLayout { Spacing = 16, Margin = new Thickness(0, 6, 0, 0) };
        var shopCountLabel = new Label { FontSize = 13 };
        shopCountLabel.SetBinding(Label.TextProperty, new Binding("ShopCount", stringFormat: "{0} shops"));
        shopCountLabel.SetDynamicResource(Label.TextColorProperty, "OnBrandMuted");
        countRow.Children.Add(shopCountLabel);
        headerStack.Children.Add(countRow);

        header.Content = headerStack;
        layout.Children.Add(header);

        // Check-in card
        var checkInCard = new Border
        {
            Margin = new Thickness(12, 12, 12, 0),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) }
        };
        Grid.SetRow(checkInCard, 1);
        checkInCard.SetDynamicResource(BackgroundColorProperty, "Surface");
        var checkInStack = new VerticalStackLayout();

        var checkInRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            Padding = new Thickness(14, 12)
        };

        var greetingStack = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(greetingStack, 0);
        var greetingLabel = new Label { FontSize = 17, FontAttributes = FontAttributes.Bold };
        greetingLabel.SetBinding(Label.TextProperty, new Binding("CheckIn.Greeting"));
        greetingLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        greetingStack.Children.Add(greetingLabel);
        var promptLabel = new Label { FontSize = 12 };
        promptLabel.SetBinding(Label.TextProperty, new Binding("CheckIn.Prompt"));
        promptLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        greetingStack.Children.Add(promptLabel);
        checkInRow.Children.Add(greetingStack);

        var checkInButton = new Button
        {
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            HeightRequest = 40,
            CornerRadius = 20,
            Padding = new Thickness(20, 0),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(checkInButton, 1);
        checkInButton.SetBinding(Button.TextProperty, new Binding("CheckIn.ActionLabel"));
        checkInButton.SetBinding(Button.CommandProperty, new Binding("CheckIn.ToggleCommand"));
        checkInButton.SetBinding(IsEnabledProperty, new Binding("CheckIn.CanAct"));
        checkInButton.SetDynamicResource(BackgroundColorProperty, "BrandBg");
        checkInButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        checkInRow.Children.Add(checkInButton);
        checkInStack.Children.Add(checkInRow);

        var detailGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            Padding = new Thickness(14, 10)
        };
        detailGrid.SetBinding(IsVisibleProperty, new Binding("CheckIn.ShowDetail"));
        detailGrid.SetDynamicResource(BackgroundColorProperty, "SurfaceAlt");

        var statusStack = new VerticalStackLayout();
        Grid.SetColumn(statusStack, 0);
        var statusRow = new HorizontalStackLayout { Spacing = 6 };
        var statusDot = new BoxView
        {
            WidthRequest = 8,
            HeightRequest = 8,
            CornerRadius = new CornerRadius(4),
            VerticalOptions = LayoutOptions.Center
        };
        statusDot.SetBinding(BoxView.ColorProperty, new Binding("CheckIn.StatusColor"));
        statusRow.Children.Add(statusDot);
        var statusLabel = new Label { FontSize = 11 };
        statusLabel.SetBinding(Label.TextProperty, new Binding("CheckIn.StatusLabel"));
        statusLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        statusRow.Children.Add(statusLabel);
        statusStack.Children.Add(statusRow);
        var timeLabel = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold };
        timeLabel.SetBinding(Label.TextProperty, new Binding("CheckIn.TimeLabel"));
        timeLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        statusStack.Children.Add(timeLabel);
        detailGrid.Children.Add(statusStack);

        var placeStack = new VerticalStackLayout();
        Grid.SetColumn(placeStack, 1);
        var checkInDayLabel = new Label { FontSize = 11 };
        checkInDayLabel.SetBinding(Label.TextProperty, new Binding("CheckIn.DayLabel"));
        checkInDayLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        placeStack.Children.Add(checkInDayLabel);
        var placeLabel = new Label { FontSize = 13, MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation };
        placeLabel.SetBinding(Label.TextProperty, new Binding("CheckIn.PlaceLabel"));
        placeLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        placeStack.Children.Add(placeLabel);
        detailGrid.Children.Add(placeStack);
        checkInStack.Children.Add(detailGrid);

        var checkInMessageLabel = new Label { FontSize = 11, Padding = new Thickness(14, 8) };
        checkInMessageLabel.SetBinding(Label.TextProperty, new Binding("CheckIn.Message"));
        checkInMessageLabel.SetDynamicResource(Label.TextColorProperty, "Danger");
        checkInMessageLabel.SetBinding(IsVisibleProperty, new Binding("CheckIn.Message", converter: FindConverter("StringToBool")));
        checkInStack.Children.Add(checkInMessageLabel);

        checkInCard.Content = checkInStack;
        layout.Children.Add(checkInCard);

        // Status message banner
        var statusMessageLabel = new Label
        {
            VerticalOptions = LayoutOptions.End,
            FontSize = 12,
            Padding = new Thickness(12, 8),
            Margin = new Thickness(12, 12, 12, 0)
        };
        Grid.SetRow(statusMessageLabel, 1);
        statusMessageLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
        statusMessageLabel.SetDynamicResource(BackgroundColorProperty, "WarningTint");
        statusMessageLabel.SetDynamicResource(Label.TextColorProperty, "WarningDeep");
        statusMessageLabel.SetBinding(IsVisibleProperty, new Binding("StatusMessage", converter: FindConverter("StringToBool")));
        layout.Children.Add(statusMessageLabel);

        // Shop list
        var refreshView = new RefreshView();
        Grid.SetRow(refreshView, 2);
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding("LoadCommand"));

        ShopList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Shops"));
        ShopList.Margin = new Thickness(12, 12, 12, 0);

        var emptyView = new VerticalStackLayout
        {
            Padding = new Thickness(32),
            Spacing = 8,
            VerticalOptions = LayoutOptions.Center
        };
        var emptyTitleLabel = new Label
        {
            Text = "No shops on today's route",
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Center
        };
        emptyTitleLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        emptyView.Children.Add(emptyTitleLabel);
        var emptyHintLabel = new Label
        {
            Text = "Register a new shop to start ordering.",
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center
        };
        emptyHintLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        emptyView.Children.Add(emptyHintLabel);
        ShopList.EmptyView = emptyView;

        var shopItemTemplate = new ShopItemTemplate();
        var itemTemplate = new DataTemplate(shopItemTemplate.LoadDataTemplate);
        shopItemTemplate.parentValues = new object[] { itemTemplate, ShopList, refreshView, layout, this };
        shopItemTemplate.root = this;
        ShopList.ItemTemplate = itemTemplate;

        refreshView.Content = ShopList;
        layout.Children.Add(refreshView);

        // Bottom actions
        var actionBar = new Grid { ColumnSpacing = 10, Padding = new Thickness(12) };
        Grid.SetRow(actionBar, 3);
        var registerColumn = new ColumnDefinition();
        registerColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("CanRegisterShop", converter: FindConverter("BoolToStarConverter")));
        actionBar.ColumnDefinitions.Add(registerColumn);
        actionBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var registerButton = new Button { Text = "Register shop", BorderWidth = 1, CornerRadius = 10 };
        Grid.SetColumn(registerButton, 0);
        registerButton.SetBinding(Button.CommandProperty, new Binding("RegisterShopCommand"));
        registerButton.SetBinding(IsVisibleProperty, new Binding("CanRegisterShop"));
        registerButton.SetDynamicResource(BackgroundColorProperty, "Surface");
        registerButton.SetDynamicResource(Button.TextColorProperty, "Brand");
        registerButton.SetDynamicResource(Button.BorderColorProperty, "Brand");
        actionBar.Children.Add(registerButton);

        var mapButton = new Button { Text = "Map", BorderWidth = 1, CornerRadius = 10 };
        Grid.SetColumn(mapButton, 1);
        mapButton.SetBinding(Button.CommandProperty, new Binding("OpenMapCommand"));
        mapButton.SetDynamicResource(BackgroundColorProperty, "Surface");
        mapButton.SetDynamicResource(Button.TextColorProperty, "Brand");
        mapButton.SetDynamicResource(Button.BorderColorProperty, "Brand");
        actionBar.Children.Add(mapButton);

        layout.Children.Add(actionBar);

        Content = layout;
    }
}
