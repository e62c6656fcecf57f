using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminAttendancePage : ContentPage
{
    public AdminAttendancePage(AdminAttendanceViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>Loads the day each time the page shows: nothing else starts the first load.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((AdminAttendanceViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }
}
