/*
 * Builds the staff-tracking admin screen entirely in code, binding each control by property name
 * to AdminTrackingViewModel, which holds the data and commands. The constructor builds the view
 * tree and then sets the binding context. OnAppearing and pull-to-refresh both run LoadCommand, so
 * the data reloads each time the page shows. Staff rows come from a template bound to the Staff
 * collection, with each row binding to a TrackedStaffRow. Colors use dynamic resource keys, so a
 * theme change updates them in place.
 */
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Administration → Staff tracking.
///
/// The company-wide tracking switch, how often a position is recorded, how
/// many days movement trails are kept, and who is tracked.
/// </summary>
public partial class AdminTrackingPage : ContentPage
{
    private readonly AdminTrackingViewModel _viewModel;

    public AdminTrackingPage(AdminTrackingViewModel viewModel)
    {
        InitializeComponent();
        // The field and the binding context get the same instance, so the string bindings set
        // during construction resolve against the view model the page also drives directly.
        BindingContext = _viewModel = viewModel;
    }

    /// <summary>
    /// Runs on every appearance, not just the first, so returning from another page reloads
    /// settings and staff.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// A hand-written builder with three grid rows: a header, a refreshable scrolling body, and a
    /// fixed Save footer.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Staff tracking";
        this.SetDynamicResource(BackgroundColorProperty, "PageBg");

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        // Header
        var header = new VerticalStackLayout { Padding = new Thickness(16, 12) };
        Grid.SetRow(header, 0);
        header.SetDynamicResource(BackgroundColorProperty, "HeaderBg");

        var eyebrow = new Label { Text = "Movement trail", FontSize = 12 };
        eyebrow.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        header.Children.Add(eyebrow);

        var headline = new Label { Text = "Who is tracked, and how often", FontSize = 20, FontAttributes = FontAttributes.Bold };
        headline.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        header.Children.Add(headline);

        var message = new Label { FontSize = 12, Margin = new Thickness(0, 6, 0, 0) };
        message.SetBinding(Label.TextProperty, "Message");
        message.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
        message.SetBinding(IsVisibleProperty, new Binding("Message", converter: FindConverter("StringToBool")));
        header.Children.Add(message);

        root.Children.Add(header);

        // Body
        var refresh = new RefreshView();
        Grid.SetRow(refresh, 1);
        refresh.SetBinding(RefreshView.CommandProperty, "LoadCommand");
        refresh.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

        var body = new VerticalStackLayout { Padding = new Thickness(12), Spacing = 10 };

        // Master switch
        var masterFrame = CreateCard("BrandTintStrong");
        var masterStack = new VerticalStackLayout { Spacing = 8 };

        var masterGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var masterText = new VerticalStackLayout { Spacing = 2 };
        Grid.SetColumn(masterText, 0);

        var masterTitle = new Label { Text = "Track staff location", FontSize = 16, FontAttributes = FontAttributes.Bold };
        masterTitle.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        masterText.Children.Add(masterTitle);

        var masterHint = new Label { Text = "The master switch for the whole company.", FontSize = 12 };
        masterHint.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        masterText.Children.Add(masterHint);

        masterGrid.Children.Add(masterText);

        var masterSwitch = new Switch { VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(masterSwitch, 1);
        masterSwitch.SetBinding(Switch.IsToggledProperty, "TrackingEnabled");
        masterSwitch.SetDynamicResource(Switch.OnColorProperty, "Success");
        masterGrid.Children.Add(masterSwitch);

        masterStack.Children.Add(masterGrid);

        var masterSummary = new Label { FontSize = 13 };
        masterSummary.SetBinding(Label.TextProperty, "MasterSummary");
        masterSummary.SetBinding(Label.TextColorProperty, "MasterSummaryColor");
        masterStack.Children.Add(masterSummary);

        masterFrame.Content = masterStack;
        body.Children.Add(masterFrame);

        // Interval
        var intervalFrame = CreateCard("Border");
        var intervalStack = new VerticalStackLayout { Spacing = 6 };

        var intervalTitle = new Label { Text = "Record a position every (minutes)", FontSize = 14 };
        intervalTitle.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        intervalStack.Children.Add(intervalTitle);

        intervalStack.Children.Add(CreateNumberEntry("IntervalMinutes", 60));

        var intervalSummary = new Label { FontSize = 12 };
        intervalSummary.SetBinding(Label.TextProperty, "IntervalSummary");
        intervalSummary.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        intervalStack.Children.Add(intervalSummary);

        var intervalHint = new Label
        {
            Text = "Shorter draws a smoother trail and costs more battery. 1 minute is the tightest; 60 the longest.",
            FontSize = 12
        };
        intervalHint.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        intervalStack.Children.Add(intervalHint);

        intervalFrame.Content = intervalStack;
        body.Children.Add(intervalFrame);

        // Retention
        var retentionFrame = CreateCard("Border");
        var retentionStack = new VerticalStackLayout { Spacing = 6 };

        var retentionTitle = new Label { Text = "Keep trails for (days)", FontSize = 14 };
        retentionTitle.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        retentionStack.Children.Add(retentionTitle);

        retentionStack.Children.Add(CreateNumberEntry("RetentionDays", 180));

        var retentionSummary = new Label { FontSize = 12 };
        retentionSummary.SetBinding(Label.TextProperty, "RetentionSummary");
        retentionSummary.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        retentionStack.Children.Add(retentionSummary);

        var retentionHint = new Label
        {
            Text = "Older positions are deleted overnight and cannot be recovered. Orders, deliveries and the positions stored with them are not touched — this is the movement trail only.",
            FontSize = 12
        };
        retentionHint.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        retentionStack.Children.Add(retentionHint);

        retentionFrame.Content = retentionStack;
        body.Children.Add(retentionFrame);

        // Who is tracked
        var staffHeader = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8,
            Margin = new Thickness(2, 8, 2, 0)
        };

        var staffText = new VerticalStackLayout();
        Grid.SetColumn(staffText, 0);

        var staffTitle = new Label { Text = "Who is tracked", FontSize = 16, FontAttributes = FontAttributes.Bold };
        staffTitle.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        staffText.Children.Add(staffTitle);

        var trackedSummary = new Label { FontSize = 12 };
        trackedSummary.SetBinding(Label.TextProperty, "TrackedSummary");
        trackedSummary.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        staffText.Children.Add(trackedSummary);

        staffHeader.Children.Add(staffText);

        var allButton = CreatePillButton("All", "SelectAllCommand", "Brand", "BrandTintStrong");
        Grid.SetColumn(allButton, 1);
        staffHeader.Children.Add(allButton);

        var noneButton = CreatePillButton("None", "SelectNoneCommand", "TextSubtle", "BorderStrong");
        Grid.SetColumn(noneButton, 2);
        staffHeader.Children.Add(noneButton);

        body.Children.Add(staffHeader);

        var staffList = new VerticalStackLayout { Spacing = 8 };
        staffList.SetBinding(BindableLayout.ItemsSourceProperty, "Staff");
        BindableLayout.SetItemTemplate(staffList, new DataTemplate(BuildStaffRow));
        body.Children.Add(staffList);

        var rolesNote = new Label
        {
            Text = "Only salespeople, managers and delivery staff appear here. Administrators hold every capability the company is entitled to, so a switch against their name would save something nothing reads.",
            FontSize = 12,
            Margin = new Thickness(4, 4, 4, 0)
        };
        rolesNote.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        body.Children.Add(rolesNote);

        var permissionsNote = new Label
        {
            Text = "These are the same settings as Role permissions and a person's own permissions — this screen is a shorter way to the ones about tracking, not a separate copy of them.",
            FontSize = 12,
            Margin = new Thickness(4, 0, 4, 0)
        };
        permissionsNote.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        body.Children.Add(permissionsNote);

        var mapButton = new Button
        {
            Text = "See the map",
            FontSize = 13,
            Margin = new Thickness(0, 6, 0, 8),
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1,
            CornerRadius = 10,
            HeightRequest = 44
        };
        mapButton.SetBinding(Button.CommandProperty, "OpenMapCommand");
        mapButton.SetDynamicResource(Button.TextColorProperty, "Brand");
        mapButton.SetDynamicResource(Button.BorderColorProperty, "BrandTintStrong");
        body.Children.Add(mapButton);

        refresh.Content = new ScrollView { Content = body };
        root.Children.Add(refresh);

        // Footer
        var footer = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
            Padding = new Thickness(12)
        };
        Grid.SetRow(footer, 2);

        var saveButton = new Button
        {
            Text = "Save",
            CornerRadius = 10,
            HeightRequest = 48,
            FontAttributes = FontAttributes.Bold
        };
        saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
        saveButton.SetBinding(IsEnabledProperty, new Binding("IsBusy", converter: FindConverter("InvertBoolConverter")));
        saveButton.SetDynamicResource(BackgroundColorProperty, "HeaderBg");
        saveButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        footer.Children.Add(saveButton);

        root.Children.Add(footer);

        Content = root;
    }

    /// <summary>One tracked person: name, role, whether they follow their role or are an exception, and the switch.</summary>
    private static object BuildStaffRow()
    {
        var name = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold };
        name.SetBinding(Label.TextProperty, nameof(TrackedStaffRow.FullName));
        name.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

        var role = new Label { FontSize = 12 };
        role.SetBinding(Label.TextProperty, nameof(TrackedStaffRow.RoleLabel));
        role.SetDynamicResource(Label.TextColorProperty, "TextMuted");

        var state = new Label { FontSize = 11 };
        state.SetBinding(Label.TextProperty, nameof(TrackedStaffRow.StateLabel));
        state.SetBinding(Label.TextColorProperty, nameof(TrackedStaffRow.StateColor));

        var tracked = new Switch { VerticalOptions = LayoutOptions.Center };
        tracked.SetBinding(Switch.IsToggledProperty, nameof(TrackedStaffRow.IsTracked));
        tracked.SetDynamicResource(Switch.OnColorProperty, "Success");

        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        // Grid.Add takes the view, then the column, then the row: the text stack goes in column 0
        // and the switch in column 1.
        grid.Add(new VerticalStackLayout { Spacing = 2, Children = { name, role, state } }, 0, 0);
        grid.Add(tracked, 1, 0);

        var card = CreateCard("Border");
        card.Content = grid;
        return card;
    }

    /// <summary>
    /// Only the border color key varies per card; the background always follows the Surface
    /// resource.
    /// </summary>
    private static Frame CreateCard(string borderColorKey)
    {
        var frame = new Frame
        {
            Padding = new Thickness(14),
            CornerRadius = 12,
            HasShadow = false
        };
        frame.SetDynamicResource(BackgroundColorProperty, "Surface");
        frame.SetDynamicResource(Frame.BorderColorProperty, borderColorKey);
        return frame;
    }

    /// <summary>
    /// Each entry gets whole-number input and its caller's maximum: 60 for interval minutes, 180
    /// for retention days.
    /// </summary>
    private static Entry CreateNumberEntry(string path, double maximum)
    {
        var entry = new Entry
        {
            Keyboard = Keyboard.Numeric,
            FontSize = 15
        };
        entry.SetBinding(Entry.TextProperty, path);
        entry.SetDynamicResource(BackgroundColorProperty, "PageBg");
        entry.Behaviors.Add(new NumericEntryBehavior { AllowDecimal = false, Maximum = maximum });
        return entry;
    }

    private static Button CreatePillButton(string text, string commandPath, string textColorKey, string borderColorKey)
    {
        var button = new Button
        {
            Text = text,
            FontSize = 12,
            Padding = new Thickness(14, 0),
            HeightRequest = 34,
            CornerRadius = 17,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1
        };
        button.SetBinding(Button.CommandProperty, commandPath);
        button.SetDynamicResource(Button.TextColorProperty, textColorKey);
        button.SetDynamicResource(Button.BorderColorProperty, borderColorKey);
        return button;
    }

    /// <summary>
    /// Yields null when there is no running application, the key is absent, or the resource is not
    /// a converter.
    /// </summary>
    private static IValueConverter? FindConverter(string key) =>
        Application.Current?.Resources.TryGetValue(key, out var value) == true ? value as IValueConverter : null;
}
