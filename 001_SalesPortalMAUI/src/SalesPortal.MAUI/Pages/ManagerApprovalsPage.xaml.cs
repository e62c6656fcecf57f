/*
 * Binds the page to its injected view model and runs its load command on each appearing, so each
 * return reads afresh instead of showing what was loaded before.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ManagerApprovalsPage : ContentPage
{
    private readonly ManagerApprovalsViewModel _vm;

    public ManagerApprovalsPage(ManagerApprovalsViewModel vm)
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
