/*
 * Builds the field map page in code: a header with title, summary, message and toolbar, a WebView
 * that shows map HTML from the view model, a preview sheet laid over the map, and a stop list
 * below. Most views bind to the inherited FieldMapViewModel. The sheet's content instead binds to
 * the selected MapStop and reaches back to the view model for its commands.
 */
namespace SalesPortal.MAUI.Pages;

using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls.Xaml;
using SalesPortal.MAUI;
using SalesPortal.MAUI.ViewModels;

// FIELD SALES — map of stops with a tap-to-preview sheet.

public partial class FieldMapPage : ContentPage
{
    /// <summary>
    /// Last known height of the sheet area. It stays at 420 until a size change reports a real
    /// height.
    /// </summary>
    private double _fieldSheetAreaHeight = 420;

    /// <summary>
    /// Copies the page's Height into the field. Heights of 1 or less, such as the -1 MAUI reports
    /// before the first layout, are ignored so the last good value is kept.
    /// </summary>
    private void OnFieldSheetSizeChanged(object? sender, EventArgs e)
    {
        if (Height > 1)
        {
            _fieldSheetAreaHeight = Height;
        }
    }

    private View BuildLayout()
    {
        this.SetBinding(TitleProperty, static (FieldMapViewModel vm) => vm.HeaderTitle);

        // Header
        var headerTitle = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        headerTitle.SetBinding(Label.TextProperty, static (FieldMapViewModel vm) => vm.HeaderTitle);

        var summary = new Label { FontSize = 13 };
        summary.SetBinding(Label.TextProperty, static (FieldMapViewModel vm) => vm.Summary);

        var message = new Label { FontSize = 13 };
        message.SetBinding(Label.TextProperty, static (FieldMapViewModel vm) => vm.Message);
        // Hides the message row when Message is null or empty, so the header keeps no blank gap.
        message.SetBinding(IsVisibleProperty, static (FieldMapViewModel vm) => vm.Message, converter: new IsStringNotNullOrEmptyConverter());

        var nearestButton = new Button { Text = "Nearest first" };
        nearestButton.SetBinding(Button.CommandProperty, static (FieldMapViewModel vm) => vm.ToggleNearestFirstCommand);
        nearestButton.SetBinding(BackgroundColorProperty, static (FieldMapViewModel vm) => vm.NearestButtonBackground);
        nearestButton.SetBinding(Button.TextColorProperty, static (FieldMapViewModel vm) => vm.NearestButtonText);

        var fitAllButton = new Button { Text = "Fit all" };
        fitAllButton.SetBinding(Button.CommandProperty, static (FieldMapViewModel vm) => vm.FitAllCommand);

        var toolbar = new HorizontalStackLayout { Spacing = 8, Children = { nearestButton, fitAllButton } };
        var header = new VerticalStackLayout { Padding = 12, Spacing = 4, Children = { headerTitle, summary, message, toolbar } };

        // Map
        var mapSource = new HtmlWebViewSource();
        mapSource.SetBinding(HtmlWebViewSource.HtmlProperty, static (FieldMapViewModel vm) => vm.MapHtml);
        var map = MapView = new WebView { Source = mapSource };
        map.Navigating += OnMapNavigating;
        map.Navigated += OnMapNavigated;

        // Preview sheet for the selected stop
        var stopName = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        stopName.SetBinding(Label.TextProperty, static (MapStop s) => s.Name);

        var stopSubtitle = new Label { FontSize = 13 };
        stopSubtitle.SetBinding(Label.TextProperty, static (MapStop s) => s.Subtitle);
        stopSubtitle.SetBinding(IsVisibleProperty, static (MapStop s) => s.Subtitle, converter: new IsStringNotNullOrEmptyConverter());

        var stopNote = new Label { FontSize = 13 };
        stopNote.SetBinding(Label.TextProperty, static (MapStop s) => s.Note);
        stopNote.SetBinding(IsVisibleProperty, static (MapStop s) => s.Note, converter: new IsStringNotNullOrEmptyConverter());

        var stopDistance = new Label { FontSize = 13 };
        stopDistance.SetBinding(Label.TextProperty, static (MapStop s) => s.DistanceLabel);
        // Visibility follows HasDistance instead of testing the label text as the rows above do.
        stopDistance.SetBinding(IsVisibleProperty, static (MapStop s) => s.HasDistance);

        // Finds the nearest ancestor whose BindingContext is a FieldMapViewModel. The sheet's
        // children see the selected MapStop as their context, so they need this to reach the view
        // model's commands.
        var viewModelSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FieldMapViewModel));

        var navigateButton = new Button { Text = "Navigate" };
        navigateButton.SetBinding(Button.CommandProperty, static (FieldMapViewModel vm) => vm.NavigateCommand, source: viewModelSource);
        // Binding to "." passes the current MapStop itself as the command parameter, so the
        // command knows which stop to act on.
        navigateButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

        var openButton = new Button();
        openButton.SetBinding(Button.TextProperty, static (FieldMapViewModel vm) => vm.OpenLabel, source: viewModelSource);
        openButton.SetBinding(Button.CommandProperty, static (FieldMapViewModel vm) => vm.OpenStopCommand, source: viewModelSource);
        openButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

        var viewOrdersButton = new Button { Text = "View orders" };
        viewOrdersButton.SetBinding(IsVisibleProperty, static (FieldMapViewModel vm) => vm.IsBeatMode, source: viewModelSource);
        viewOrdersButton.SetBinding(Button.CommandProperty, static (FieldMapViewModel vm) => vm.ViewOrdersCommand, source: viewModelSource);
        viewOrdersButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

        var actions = new HorizontalStackLayout { Spacing = 8, Children = { navigateButton, openButton, viewOrdersButton } };

        var sheetContent = new VerticalStackLayout
        {
            Spacing = 6,
            Children = { stopName, stopSubtitle, stopNote, stopDistance, actions }
        };
        // Makes the selected stop the binding context for every label and button in the sheet.
        // When Selected is null, the binding below hides the sheet.
        sheetContent.SetBinding(BindingContextProperty, static (FieldMapViewModel vm) => vm.Selected);

        var sheet = new Border
        {
            Padding = 16,
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.End,
            Content = sheetContent
        };
        sheet.SetBinding(IsVisibleProperty, static (FieldMapViewModel vm) => vm.Selected, converter: new IsNotNullConverter());

        // Stop list
        var stopsList = StopList = new CollectionView { ItemTemplate = new DataTemplate(new StopItemTemplate { root = this }.LoadDataTemplate) };
        stopsList.SetBinding(ItemsView.ItemsSourceProperty, static (FieldMapViewModel vm) => vm.Stops);

        // Header and stop list size to their content, and the map takes all remaining height.
        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        root.Add(header, 0, 0);
        root.Add(map, 0, 1);
        // The sheet shares row 1 with the map and is added after it, so it draws on top.
        // VerticalOptions End pins it to the bottom of the map area rather than covering the whole
        // map.
        root.Add(sheet, 0, 1);
        root.Add(stopsList, 0, 2);
        return root;
    }
}
