using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>Everyone who can sign in, with what an admin can do to each account.</summary>
public partial class AdminStaffPage : ContentPage
{
    private readonly AdminStaffViewModel _vm;

    public AdminStaffPage(AdminStaffViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads on every return, so an account added or edited elsewhere shows.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
