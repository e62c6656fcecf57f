/*
 * Builds the returns list UI in code and binds it to the injected ReturnsListViewModel. Each time
 * the page appears it subscribes to ReturnsRefreshMessage, loads the data and tries to tint a
 * search bar. It unsubscribes on disappearing.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ReturnsListPage : ContentPage
{
    private readonly ReturnsListViewModel _vm;

    public ReturnsListPage(ReturnsListViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = _vm;
    }

    private void InitializeComponent()
    {
        var countLabel = new Label();
        countLabel.SetBinding(Label.TextProperty, static (ReturnsListViewModel vm) => vm.Returns.Count);

        var totalLabel = new Label();
        totalLabel.SetBinding(Label.TextProperty, static (ReturnsListViewModel vm) => vm.TotalValue);

        var filterPicker = new Picker();
        filterPicker.SetBinding(Picker.ItemsSourceProperty, static (ReturnsListViewModel vm) => vm.StatusFilters);
        filterPicker.SetBinding(Picker.SelectedIndexProperty, static (ReturnsListViewModel vm) => vm.SelectedFilterIndex, BindingMode.TwoWay);

        var messageLabel = new Label();
        messageLabel.SetBinding(Label.TextProperty, static (ReturnsListViewModel vm) => vm.Message);
        messageLabel.SetBinding(VisualElement.IsVisibleProperty, static (ReturnsListViewModel vm) => vm.Message,
            converter: new IsStringNotNullOrEmptyConverter());

        var returnsView = new CollectionView();
        returnsView.SetBinding(ItemsView.ItemsSourceProperty, static (ReturnsListViewModel vm) => vm.Returns);

        var refreshView = new RefreshView { Content = returnsView };
        refreshView.SetBinding(RefreshView.CommandProperty, static (ReturnsListViewModel vm) => vm.LoadCommand);
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, static (ReturnsListViewModel vm) => vm.IsRefreshing, BindingMode.TwoWay);

        var grid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        grid.Add(countLabel, 0, 0);
        grid.Add(totalLabel, 0, 1);
        grid.Add(filterPicker, 0, 2);
        grid.Add(messageLabel, 0, 3);
        grid.Add(refreshView, 0, 4);

        Content = grid;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Register for local refresh
        WeakReferenceMessenger.Default.Register<ReturnsRefreshMessage>(this, (r, m) =>
        {
            // The refresh is marshalled to the main thread, and its task is not awaited.
            _ = MainThread.InvokeOnMainThreadAsync(async () => await _vm.RefreshAsync());
        });

        // Data reloads on every appearance, and the tint is applied afterwards.
        await _vm.LoadCommand.ExecuteAsync(null);
        TintSearchIcon();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // This pairs with the registration in OnAppearing, so the next appearance can register
        // this page again.
        WeakReferenceMessenger.Default.Unregister<ReturnsRefreshMessage>(this);
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        TintSearchIcon();
    }

    private void TintSearchIcon()
    {
        // The tint is skipped until the native view exists. OnHandlerChanged retries it.
        if (Handler?.PlatformView is null) return;
        try
        {
            var searchBar = FindChild<Microsoft.Maui.Controls.SearchBar>(this);
            if (searchBar?.Handler?.PlatformView is null) return;
            
            var platformView = searchBar.Handler.PlatformView;
            var type = platformView.GetType();
            
            // Looks up a public instance BindTextColor(bool) at runtime. Where the platform view
            // lacks it, nothing happens.
            var bindTextColorMethod = type.GetMethod("BindTextColor", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, 
                null, new Type[] { typeof(bool) }, null);
            
            if (bindTextColorMethod != null)
            {
                bindTextColorMethod.Invoke(platformView, new object[] { false });
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the page keeps working untinted.
            System.Diagnostics.Debug.WriteLine($"Failed to tint SearchBar: {ex.Message}");
        }
    }
}
