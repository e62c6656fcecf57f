using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopOrdersPage : ContentPage
{
    private readonly ShopOrdersViewModel _vm;

    public ShopOrdersPage(ShopOrdersViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reloaded every time the page shows.
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
