using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopDetailPage : ContentPage
{
    private readonly ShopDetailViewModel _vm;

    public ShopDetailPage(ShopDetailViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Loads on every appearing, so coming back from the edit form shows what was saved.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
