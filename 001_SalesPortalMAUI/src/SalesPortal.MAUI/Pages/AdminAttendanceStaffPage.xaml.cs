using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The people attendance is taken for.</summary>
public partial class AdminAttendanceStaffPage : ContentPage
{
    private readonly AdminAttendanceStaffViewModel _vm;

    public AdminAttendanceStaffPage(AdminAttendanceStaffViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads on every return, so a person just added or edited shows.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
