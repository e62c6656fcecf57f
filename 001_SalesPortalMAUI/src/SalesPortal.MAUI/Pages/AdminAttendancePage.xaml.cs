using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminAttendancePage : ContentPage
{
    public AdminAttendancePage()
    {
        InitializeComponent();
        BindingContext = AppShell.BootAdminStaff ?? new AdminStaffViewModel();
    }
}
