/*
 * Binds the page to its injected view model and runs the view model's load command whenever the
 * page appears, whether the first time or on a return.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class MyAttendancePage : ContentPage
{
    private readonly MyAttendanceViewModel _vm;

    public MyAttendancePage(MyAttendanceViewModel vm)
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
