using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminStaffActivityPage : ContentPage
{
}
