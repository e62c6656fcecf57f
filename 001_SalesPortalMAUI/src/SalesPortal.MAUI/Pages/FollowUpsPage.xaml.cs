/*
 * Binds the page to its injected view model and awaits its load command every time the page
 * appears, with no once-only guard.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class FollowUpsPage : ContentPage
{
    private readonly FollowUpsViewModel _vm;

    public FollowUpsPage(FollowUpsViewModel vm)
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
