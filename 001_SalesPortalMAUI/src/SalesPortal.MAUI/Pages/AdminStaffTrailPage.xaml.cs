using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>One person's day on a map, with the stops they marked listed under it.</summary>
public partial class AdminStaffTrailPage : ContentPage
{
    private readonly AdminStaffTrailViewModel _vm;

    public AdminStaffTrailPage(AdminStaffTrailViewModel vm)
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
