using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminMandatorySkusPage : ContentPage
{
    private readonly AdminMandatorySkusViewModel _vm;

    public AdminMandatorySkusPage(AdminMandatorySkusViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads each time, so a rule just added or edited shows.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
