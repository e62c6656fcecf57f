using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>Where the team is now; a person's row opens their day's trail.</summary>
public partial class LiveStaffMapPage : ContentPage
{
    private readonly LiveStaffMapViewModel _vm;

    public LiveStaffMapPage(LiveStaffMapViewModel vm)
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
