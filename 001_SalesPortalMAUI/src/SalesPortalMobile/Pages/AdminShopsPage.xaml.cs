/*
 * Builds the shops page in code: a header with count, search, filters and a closed-shop switch, a
 * pull-to-refresh shop list, and an add button, all bound to the binding context.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Admin Shops list. Browse every shop in the tenant, search and filter,
/// and register new shops.
/// </summary>
public partial class AdminShopsPage
{
    private void InitializeComponent()
    {
        Title = "Shops";
        SetDynamicResource(BackgroundColorProperty, "PageBg");

        var layout = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
        };

        var header = new VerticalStackLayout
        {
            Padding = new Thickness(16, 12),
            Spacing = 8,
        };
        header.SetDynamicResource(VisualElement.BackgroundColorProperty, "HeaderBg");
        Grid.SetRow(header, 0);

        var titleRow = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
        };

        var titleStack = new VerticalStackLayout();
        Grid.SetColumn(titleStack, 0);

        var captionLabel = new Label { Text = "Every shop in the tenant", FontSize = 12 };
        captionLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        titleStack.Children.Add(captionLabel);

        var countLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        countLabel.SetBinding(Label.TextProperty, new Binding("Shops.Count", stringFormat: "{0} shops"));
        countLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        titleStack.Children.Add(countLabel);
        titleRow.Children.Add(titleStack);

        var pendingLabel = new Label { VerticalOptions = LayoutOptions.Center, FontSize = 13 };
        Grid.SetColumn(pendingLabel, 1);
        pendingLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkWarning");
        pendingLabel.SetBinding(Label.TextProperty, new Binding("PendingCount", stringFormat: "{0} awaiting approval"));
        pendingLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("PendingCount", converter: (IValueConverter)FindStaticResource("CountToBool")));
        titleRow.Children.Add(pendingLabel);
        header.Children.Add(titleRow);

        var searchRow = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
            },
            ColumnSpacing = 8,
        };

        var searchFrame = new Frame
        {
            CornerRadius = 8,
            Padding = new Thickness(10, 0),
            HasShadow = false,
            HeightRequest = 38,
        };
        Grid.SetColumn(searchFrame, 0);
        searchFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        searchFrame.SetDynamicResource(Frame.BorderColorProperty, "BorderStrong");

        var searchEntry = new Entry
        {
            Placeholder = "Type 3+ letters: name, owner, phone or city",
            FontSize = 13,
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Center,
        };
        searchEntry.SetBinding(Entry.TextProperty, new Binding("Search"));
        searchEntry.SetBinding(Entry.ReturnCommandProperty, new Binding("SearchCommand"));
        searchEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "OnDarkMuted");
        searchEntry.SetDynamicResource(Entry.TextColorProperty, "TextPrimary");
        searchFrame.Content = searchEntry;
        searchRow.Children.Add(searchFrame);

        var searchButton = new Button
        {
            Text = "Search",
            FontSize = 12,
            CornerRadius = 8,
            HeightRequest = 38,
            Padding = new Thickness(12, 0),
        };
        Grid.SetColumn(searchButton, 1);
        searchButton.SetBinding(Button.CommandProperty, new Binding("SearchCommand"));
        searchButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandBg");
        searchButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        searchRow.Children.Add(searchButton);

        var clearButton = new Button
        {
            Text = "Clear",
            FontSize = 12,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1,
            CornerRadius = 8,
            HeightRequest = 38,
            Padding = new Thickness(10, 0),
        };
        Grid.SetColumn(clearButton, 2);
        clearButton.SetBinding(Button.CommandProperty, new Binding("ClearSearchCommand"));
        clearButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasSearch"));
        clearButton.SetDynamicResource(Button.TextColorProperty, "OnDarkAccent");
        clearButton.SetDynamicResource(Button.BorderColorProperty, "BorderStrong");
        searchRow.Children.Add(clearButton);
        header.Children.Add(searchRow);

        var filterRow = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 8,
        };

        var statusPicker = new Picker { FontSize = 13, Title = "Status" };
        Grid.SetColumn(statusPicker, 0);
        statusPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("StatusFilters"));
        statusPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedFilterIndex"));
        statusPicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
        statusPicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");
        filterRow.Children.Add(statusPicker);

        var sortPicker = new Picker { FontSize = 13, Title = "Sort" };
        Grid.SetColumn(sortPicker, 1);
        sortPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("SortOptions"));
        sortPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedSortIndex"));
        sortPicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
        sortPicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");
        filterRow.Children.Add(sortPicker);
        header.Children.Add(filterRow);

        var closedRow = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 8,
        };

        var closedSwitch = new Switch();
        Grid.SetColumn(closedSwitch, 0);
        closedSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ShowClosed"));
        closedSwitch.SetDynamicResource(Switch.OnColorProperty, "Brand");
        closedSwitch.SetDynamicResource(Switch.ThumbColorProperty, "OnDarkTitle");
        closedRow.Children.Add(closedSwitch);

        var closedLabel = new Label
        {
            Text = "Include shops that have closed",
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetColumn(closedLabel, 1);
        closedLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        closedRow.Children.Add(closedLabel);
        header.Children.Add(closedRow);

        var messageLabel = new Label { FontSize = 12 };
        messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));
        messageLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        messageLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("Message", converter: (IValueConverter)FindStaticResource("StringToBool")));
        header.Children.Add(messageLabel);
        layout.Children.Add(header);

        var refreshView = new RefreshView();
        Grid.SetRow(refreshView, 1);
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding("LoadCommand"));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));

        var shopList = new CollectionView();
        shopList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Shops"));

        var emptyView = new VerticalStackLayout
        {
            Padding = new Thickness(24),
            VerticalOptions = LayoutOptions.Center,
        };

        var emptyTitle = new Label
        {
            Text = "No shops yet",
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Center,
        };
        emptyTitle.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        emptyView.Children.Add(emptyTitle);

        var emptyHint = new Label
        {
            Text = "Shops registered by salespeople appear here for approval.",
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
        };
        emptyHint.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        emptyView.Children.Add(emptyHint);
        shopList.EmptyView = emptyView;

        var rowTemplate = new DataTemplate();
        var rowLoader = new aah
        {
            root = this,
            parentValues = new object[] { rowTemplate, shopList, refreshView, layout, this },
        };
        rowTemplate.LoadTemplate = rowLoader.LoadDataTemplate;
        shopList.ItemTemplate = rowTemplate;

        refreshView.Content = shopList;
        layout.Children.Add(refreshView);

        var addButton = new Button
        {
            Text = "Add shop",
            Margin = new Thickness(12),
            CornerRadius = 10,
            HeightRequest = 48,
            FontAttributes = FontAttributes.Bold,
        };
        Grid.SetRow(addButton, 2);
        addButton.SetBinding(Button.CommandProperty, new Binding("AddShopCommand"));
        addButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "HeaderBg");
        addButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        layout.Children.Add(addButton);

        Content = layout;
    }

    /// <summary>
    /// Checks page resources before application resources and throws KeyNotFoundException if
    /// neither has the key, so a missing converter fails while the page is built.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        throw new KeyNotFoundException($"Static resource not found for key {key}");
    }
}
