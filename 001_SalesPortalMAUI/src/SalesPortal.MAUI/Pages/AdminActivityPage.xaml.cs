using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The team, one row each; a row opens that person's activity.</summary>
public partial class AdminActivityPage : ContentPage
{
    private readonly AdminActivityViewModel _vm;

    public AdminActivityPage(AdminActivityViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
