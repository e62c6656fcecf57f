/*
 * Builds the page in code: a header with person and summary text, a 7 or 30 day range toggle, a
 * pull-to-refresh day timeline, and a map button, all bound to the view model.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Reviewing how reps are actually spending their day.
/// </summary>
public partial class AdminStaffActivityPage : ContentPage
{
    public AdminStaffActivityPage(AdminStaffActivityViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reloads each time the page appears; the cast relies on BindingContext still being the
        // view model passed to the constructor.
        await ((AdminStaffActivityViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        Title = "Activity";
        SetDynamicResource(BackgroundColorProperty, "PageBg");

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
        };

        // Header with the person and the summary lines.
        var header = new VerticalStackLayout();
        Grid.SetRow(header, 0);
        header.SetDynamicResource(BackgroundColorProperty, "HeaderBg");
        header.Padding = new Thickness(16, 12);

        var roleLabel = new Label { FontSize = 12 };
        roleLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdminStaffActivityViewModel.RoleLabel)));
        roleLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        header.Children.Add(roleLabel);

        var personNameLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        personNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdminStaffActivityViewModel.PersonName)));
        personNameLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        header.Children.Add(personNameLabel);

        var summaryLabel = new Label { FontSize = 13 };
        summaryLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdminStaffActivityViewModel.SummaryLine)));
        summaryLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        summaryLabel.Margin = new Thickness(0, 6, 0, 0);
        header.Children.Add(summaryLabel);

        var secondLineLabel = new Label { FontSize = 13 };
        secondLineLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdminStaffActivityViewModel.SecondLine)));
        secondLineLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        secondLineLabel.Margin = new Thickness(0, 2, 0, 0);
        header.Children.Add(secondLineLabel);

        var messageLabel = new Label { FontSize = 12 };
        messageLabel.SetBinding(Label.TextProperty, new Binding(nameof(AdminStaffActivityViewModel.Message)));
        messageLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkDanger");
        messageLabel.Margin = new Thickness(0, 6, 0, 0);
        object stringToBool = null;
        if (!Resources.TryGetValue("StringToBool", out stringToBool))
        {
            Application.Current?.Resources.TryGetValue("StringToBool", out stringToBool);
        }
        messageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AdminStaffActivityViewModel.Message), converter: stringToBool as IValueConverter));
        header.Children.Add(messageLabel);
        grid.Children.Add(header);

        // Range selector.
        var rangeBar = new HorizontalStackLayout();
        Grid.SetRow(rangeBar, 1);
        rangeBar.Spacing = 8;
        rangeBar.SetDynamicResource(BackgroundColorProperty, "Surface");
        rangeBar.Padding = new Thickness(12, 10);

        var weekButton = new Button
        {
            Text = "Last 7 days",
            FontSize = 13,
            Padding = new Thickness(16, 0),
            HeightRequest = 38,
            CornerRadius = 19,
        };
        weekButton.SetDynamicResource(Button.BorderColorProperty, "BorderStrong");
        weekButton.BorderWidth = 1;
        weekButton.SetBinding(BackgroundColorProperty, new Binding(nameof(AdminStaffActivityViewModel.WeekBackground)));
        weekButton.SetBinding(Button.TextColorProperty, new Binding(nameof(AdminStaffActivityViewModel.WeekText)));
        weekButton.SetBinding(Button.CommandProperty, new Binding(nameof(AdminStaffActivityViewModel.SetDaysCommand)));
        weekButton.CommandParameter = "7";
        rangeBar.Children.Add(weekButton);

        var monthButton = new Button
        {
            Text = "Last 30 days",
            FontSize = 13,
            Padding = new Thickness(16, 0),
            HeightRequest = 38,
            CornerRadius = 19,
        };
        monthButton.SetDynamicResource(Button.BorderColorProperty, "BorderStrong");
        monthButton.BorderWidth = 1;
        monthButton.SetBinding(BackgroundColorProperty, new Binding(nameof(AdminStaffActivityViewModel.MonthBackground)));
        monthButton.SetBinding(Button.TextColorProperty, new Binding(nameof(AdminStaffActivityViewModel.MonthText)));
        monthButton.SetBinding(Button.CommandProperty, new Binding(nameof(AdminStaffActivityViewModel.SetDaysCommand)));
        monthButton.CommandParameter = "30";
        rangeBar.Children.Add(monthButton);
        grid.Children.Add(rangeBar);

        // Timeline.
        var refreshView = new RefreshView();
        Grid.SetRow(refreshView, 2);
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding(nameof(AdminStaffActivityViewModel.LoadCommand)));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding(nameof(AdminStaffActivityViewModel.IsRefreshing)));

        var content = new VerticalStackLayout
        {
            Padding = new Thickness(12),
            Spacing = 12,
        };

        var emptyLabel = new Label
        {
            Text = "Nothing recorded in this window. That is not the same as nothing happening — check a longer window before concluding anything.",
            FontSize = 13,
        };
        emptyLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        emptyLabel.Padding = new Thickness(12);
        emptyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AdminStaffActivityViewModel.IsEmpty)));
        content.Children.Add(emptyLabel);

        var timeline = new VerticalStackLayout { Spacing = 12 };
        timeline.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(AdminStaffActivityViewModel.Timeline)));
        BindableLayout.SetItemTemplate(timeline, new DataTemplate(new DayTemplate { root = this }.LoadDataTemplate));
        content.Children.Add(timeline);

        var scrollView = new ScrollView { Content = content };
        refreshView.Content = scrollView;
        grid.Children.Add(refreshView);

        // Map action.
        var mapButton = new Button();
        Grid.SetRow(mapButton, 3);
        mapButton.Text = "Show the latest day on a map";
        mapButton.SetBinding(Button.CommandProperty, new Binding(nameof(AdminStaffActivityViewModel.OpenMapCommand)));
        mapButton.SetDynamicResource(BackgroundColorProperty, "HeaderBg");
        mapButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        mapButton.CornerRadius = 10;
        mapButton.HeightRequest = 48;
        mapButton.FontAttributes = FontAttributes.Bold;
        mapButton.Margin = new Thickness(12);
        grid.Children.Add(mapButton);

        Content = grid;
    }
}
