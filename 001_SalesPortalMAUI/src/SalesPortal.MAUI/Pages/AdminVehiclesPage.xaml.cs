using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The delivery vehicles; a row opens that vehicle for editing.</summary>
public partial class AdminVehiclesPage : ContentPage
{
    private readonly AdminVehiclesViewModel _vm;

    public AdminVehiclesPage(AdminVehiclesViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads on every return, so a vehicle just added or edited shows.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
