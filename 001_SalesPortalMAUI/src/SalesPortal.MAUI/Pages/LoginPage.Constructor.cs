/*
 * Builds the login page's XAML controls, then binds them to the supplied view model.
 */
namespace SalesPortal.MAUI.Pages;

public partial class LoginPage : ContentPage
{
    public LoginPage(ViewModels.LoginViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
