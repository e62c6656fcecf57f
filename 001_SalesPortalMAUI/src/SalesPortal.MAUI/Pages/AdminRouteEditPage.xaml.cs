using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>A beat's name, code, walker, days and whether it runs.</summary>
public partial class AdminRouteEditPage : ContentPage
{
    private readonly AdminRouteEditViewModel _vm;
    private bool _loaded;

    public AdminRouteEditPage(AdminRouteEditViewModel vm)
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
