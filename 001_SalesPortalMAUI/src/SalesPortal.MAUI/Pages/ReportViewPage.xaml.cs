/*
 * Builds the report page in code, binding its controls to the ReportViewModel passed to the
 * constructor and running that model's load command whenever the page appears.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;
/// <summary>Report view: a header with the report's summary figures, a detail/summary toggle,
/// date range, shop, salesperson and search filters, the result rows, and PDF / Excel downloads.</summary>
public partial class ReportViewPage : ContentPage
{
    public ReportViewPage(ReportViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only the first, so coming back to the page reloads the
        // rows.
        await ((ReportViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Application resources must hold StringToBool and InvertBoolConverter before this runs.
    /// </summary>
    private void InitializeComponent()
    {
        var stringToBool = (IValueConverter)Application.Current!.Resources["StringToBool"];
        var invertBool = (IValueConverter)Application.Current!.Resources["InvertBoolConverter"];

        SetBinding(Page.TitleProperty, new Binding(nameof(ReportViewModel.Heading)));
        SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
        };

        // Header
        var header = new VerticalStackLayout
        {
            Padding = new Thickness(16, 12),
            Spacing = 8,
        };
        Grid.SetRow(header, 0);
        header.SetDynamicResource(VisualElement.BackgroundColorProperty, "HeaderBg");

        var headingLabel = new Label
        {
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
        };
        headingLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportViewModel.Heading)));
        headingLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        header.Children.Add(headingLabel);

        var subtitleLabel = new Label { FontSize = 12 };
        subtitleLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportViewModel.Subtitle)));
        subtitleLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        subtitleLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(ReportViewModel.Subtitle), converter: stringToBool));
        header.Children.Add(subtitleLabel);

        var summaryList = new CollectionView
        {
            HeightRequest = 62,
            ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 18 },
            ItemTemplate = new DataTemplate(CreateSummaryItem),
        };
        summaryList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(ReportViewModel.Summary)));
        header.Children.Add(summaryList);

        // Detail / summary toggle
        var toggleGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 8,
        };
        toggleGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportViewModel.HasViewToggle)));

        var detailButton = new Button
        {
            Text = "Detail report",
            FontSize = 13,
            HeightRequest = 38,
            CornerRadius = 8,
            BorderWidth = 1,
        };
        Grid.SetColumn(detailButton, 0);
        detailButton.SetBinding(Button.CommandProperty, new Binding(nameof(ReportViewModel.ShowDetailCommand)));
        detailButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(ReportViewModel.DetailButtonBackground)));
        detailButton.SetBinding(Button.TextColorProperty, new Binding(nameof(ReportViewModel.DetailButtonTextColor)));
        detailButton.SetDynamicResource(Button.BorderColorProperty, "OnDarkMuted");
        toggleGrid.Children.Add(detailButton);

        var summaryButton = new Button
        {
            Text = "Summarize report",
            FontSize = 13,
            HeightRequest = 38,
            CornerRadius = 8,
            BorderWidth = 1,
        };
        Grid.SetColumn(summaryButton, 1);
        summaryButton.SetBinding(Button.CommandProperty, new Binding(nameof(ReportViewModel.ShowSummaryCommand)));
        summaryButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(ReportViewModel.SummaryButtonBackground)));
        summaryButton.SetBinding(Button.TextColorProperty, new Binding(nameof(ReportViewModel.SummaryButtonTextColor)));
        summaryButton.SetDynamicResource(Button.BorderColorProperty, "OnDarkMuted");
        toggleGrid.Children.Add(summaryButton);
        header.Children.Add(toggleGrid);

        // Date range switch
        var rangeSwitchGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 8,
        };

        var rangeSwitch = new Switch();
        Grid.SetColumn(rangeSwitch, 0);
        rangeSwitch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(ReportViewModel.UseDateRange)));
        rangeSwitch.SetDynamicResource(Switch.OnColorProperty, "Brand");
        rangeSwitchGrid.Children.Add(rangeSwitch);

        var rangeLabel = new Label
        {
            Text = "Limit to a date range",
            FontSize = 13,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetColumn(rangeLabel, 1);
        rangeLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        rangeSwitchGrid.Children.Add(rangeLabel);
        header.Children.Add(rangeSwitchGrid);

        // Date pickers
        var datesGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 8,
        };
        datesGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportViewModel.UseDateRange)));

        var fromPicker = new DatePicker
        {
            Format = "dd-MM-yyyy",
            FontSize = 13,
        };
        Grid.SetColumn(fromPicker, 0);
        fromPicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(ReportViewModel.From)));
        fromPicker.SetDynamicResource(DatePicker.TextColorProperty, "OnDarkTitle");
        datesGrid.Children.Add(fromPicker);

        var toPicker = new DatePicker
        {
            Format = "dd-MM-yyyy",
            FontSize = 13,
        };
        Grid.SetColumn(toPicker, 1);
        toPicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(ReportViewModel.To)));
        toPicker.SetDynamicResource(DatePicker.TextColorProperty, "OnDarkTitle");
        datesGrid.Children.Add(toPicker);
        header.Children.Add(datesGrid);

        // Shop and salesperson
        var shopPicker = new Picker
        {
            Title = "Shop",
            FontSize = 13,
        };
        shopPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ReportViewModel.ShopNames)));
        shopPicker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(ReportViewModel.SelectedShopIndex)));
        shopPicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
        shopPicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");
        header.Children.Add(shopPicker);

        var salespersonPicker = new Picker
        {
            Title = "Salesperson",
            FontSize = 13,
        };
        salespersonPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ReportViewModel.SalespersonNames)));
        salespersonPicker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(ReportViewModel.SelectedSalespersonIndex)));
        salespersonPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportViewModel.CanChooseSalesperson)));
        salespersonPicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
        salespersonPicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");
        header.Children.Add(salespersonPicker);

        // Search and run
        var searchGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
            ColumnSpacing = 8,
        };

        var searchEntry = new Entry
        {
            Placeholder = "Search",
            FontSize = 13,
        };
        Grid.SetColumn(searchEntry, 0);
        searchEntry.SetBinding(Entry.TextProperty, new Binding(nameof(ReportViewModel.Search)));
        searchEntry.SetDynamicResource(Entry.TextColorProperty, "OnDarkTitle");
        searchEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "OnDarkMuted");
        searchEntry.SetBinding(Entry.ReturnCommandProperty, new Binding(nameof(ReportViewModel.LoadCommand)));
        searchGrid.Children.Add(searchEntry);

        var runButton = new Button
        {
            Text = "Run",
            TextColor = Colors.White,
            FontSize = 13,
            Padding = new Thickness(18, 0),
            HeightRequest = 40,
            CornerRadius = 8,
        };
        Grid.SetColumn(runButton, 1);
        runButton.SetBinding(Button.CommandProperty, new Binding(nameof(ReportViewModel.LoadCommand)));
        runButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Brand");
        searchGrid.Children.Add(runButton);
        header.Children.Add(searchGrid);

        // Messages
        var messageLabel = new Label { FontSize = 12 };
        messageLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportViewModel.Message)));
        messageLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        messageLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(ReportViewModel.Message), converter: stringToBool));
        header.Children.Add(messageLabel);

        var truncatedLabel = new Label
        {
            Text = "More rows matched than are shown. Download the file for the full set.",
            FontSize = 11,
        };
        truncatedLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkWarning");
        truncatedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportViewModel.Truncated)));
        header.Children.Add(truncatedLabel);

        root.Children.Add(header);

        // Result rows
        var refreshView = new RefreshView();
        Grid.SetRow(refreshView, 1);
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding(nameof(ReportViewModel.LoadCommand)));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding(nameof(ReportViewModel.IsRefreshing)));

        var emptyView = new VerticalStackLayout
        {
            Padding = new Thickness(24),
            VerticalOptions = LayoutOptions.Center,
        };
        var emptyTitle = new Label
        {
            Text = "Nothing to show",
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Center,
        };
        emptyTitle.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        emptyView.Children.Add(emptyTitle);
        var emptyHint = new Label
        {
            Text = "Widen the date range, or clear the search.",
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
        };
        emptyHint.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        emptyView.Children.Add(emptyHint);

        var rowsList = new CollectionView
        {
            EmptyView = emptyView,
            ItemTemplate = new DataTemplate(new ReportRowTemplate { root = this }.LoadDataTemplate),
        };
        rowsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(ReportViewModel.Rows)));
        refreshView.Content = rowsList;
        root.Children.Add(refreshView);

        // Downloads
        var footer = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 8,
            Padding = new Thickness(12),
        };
        Grid.SetRow(footer, 2);
        footer.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");

        var pdfButton = new Button
        {
            Text = "PDF",
            TextColor = Colors.White,
            FontSize = 14,
            HeightRequest = 46,
            CornerRadius = 10,
        };
        Grid.SetColumn(pdfButton, 0);
        pdfButton.SetBinding(Button.CommandProperty, new Binding(nameof(ReportViewModel.DownloadPdfCommand)));
        pdfButton.SetBinding(VisualElement.IsEnabledProperty,
            new Binding(nameof(ReportViewModel.IsBusy), converter: invertBool));
        pdfButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Brand");
        footer.Children.Add(pdfButton);

        var excelButton = new Button
        {
            Text = "Excel",
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1,
            FontSize = 14,
            HeightRequest = 46,
            CornerRadius = 10,
        };
        Grid.SetColumn(excelButton, 1);
        excelButton.SetBinding(Button.CommandProperty, new Binding(nameof(ReportViewModel.DownloadExcelCommand)));
        excelButton.SetBinding(VisualElement.IsEnabledProperty,
            new Binding(nameof(ReportViewModel.IsBusy), converter: invertBool));
        excelButton.SetDynamicResource(Button.TextColorProperty, "Brand");
        excelButton.SetDynamicResource(Button.BorderColorProperty, "Brand");
        footer.Children.Add(excelButton);

        root.Children.Add(footer);

        Content = root;
    }
}
