/*
 * Binds the page to its injected view model and runs its load command each time the page appears.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The team's attendance for a month, to date.</summary>
public partial class AdminAttendanceMonthPage : ContentPage
{
    private readonly AdminAttendanceMonthViewModel _vm;

    public AdminAttendanceMonthPage(AdminAttendanceMonthViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // There is no once-only flag, so each return reads the month again.
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
