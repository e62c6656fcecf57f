/*
 * Builds the page's XAML content, then binds it to the supplied view model.
 */
namespace SalesPortal.MAUI.Pages;

public partial class AdminStaffEditPage : ContentPage
{
    public AdminStaffEditPage(ViewModels.AdminStaffEditViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
