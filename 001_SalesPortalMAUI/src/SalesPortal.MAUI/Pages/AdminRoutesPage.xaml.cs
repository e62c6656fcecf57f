using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The company's beats, with the way into each one's details, shops and map.</summary>
public partial class AdminRoutesPage : ContentPage
{
    private readonly AdminRoutesViewModel _vm;

    public AdminRoutesPage(AdminRoutesViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads on every return, so a beat just edited or given shops shows as it now is.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
