using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminReturnReasonsPage : ContentPage
{
    private readonly AdminReturnReasonsViewModel _vm;

    public AdminReturnReasonsPage(AdminReturnReasonsViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads each time, so a reason just added or edited shows.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
