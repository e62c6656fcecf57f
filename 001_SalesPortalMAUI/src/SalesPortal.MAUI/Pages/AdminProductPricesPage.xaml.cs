using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminProductPricesPage : ContentPage
{
    private readonly AdminProductPricesViewModel _vm;

    public AdminProductPricesPage(AdminProductPricesViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads each time, so a price just added or edited shows.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
