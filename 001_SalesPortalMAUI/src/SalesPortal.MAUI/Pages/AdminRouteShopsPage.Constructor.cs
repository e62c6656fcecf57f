using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminRouteShopsPage : ContentPage
{
    public AdminRouteShopsPage(AdminRouteShopsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>Loads the beat and the shops that can go on it when the page opens.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // No loaded flag here, so every return to the page runs LoadCommand again.
        await ((AdminRouteShopsViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }
}
