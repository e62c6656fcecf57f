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
}
