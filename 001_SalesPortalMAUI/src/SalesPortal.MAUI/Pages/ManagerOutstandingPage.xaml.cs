/*
 * Binds the page to its injected view model; its load command is awaited on every appearing, with
 * no flag keeping it to the first time.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ManagerOutstandingPage : ContentPage
{
    private readonly ManagerOutstandingViewModel _vm;

    public ManagerOutstandingPage(ManagerOutstandingViewModel vm)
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
