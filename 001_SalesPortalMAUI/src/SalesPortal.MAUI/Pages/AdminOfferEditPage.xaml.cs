using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminOfferEditPage : ContentPage
{
    private readonly AdminOfferEditViewModel _vm;
    private bool _loaded;

    public AdminOfferEditPage(AdminOfferEditViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Loads once: coming back from the camera or gallery must not wipe what was typed.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
