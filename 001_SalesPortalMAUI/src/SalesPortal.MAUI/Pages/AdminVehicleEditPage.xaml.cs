using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>One vehicle: registration, type, capacity, driver and whether it is in service.</summary>
public partial class AdminVehicleEditPage : ContentPage
{
    private readonly AdminVehicleEditViewModel _vm;
    private bool _loaded;

    public AdminVehicleEditPage(AdminVehicleEditViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Loads once: what was typed stays when the page shows again.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
