/*
 * Builds the XAML-defined layout and binds it to the view model received in the constructor.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminShopEditPage : ContentPage
{
    private readonly AdminShopEditViewModel _vm;

    public AdminShopEditPage(AdminShopEditViewModel vm)
    {
        InitializeComponent();
        // One instance serves as the binding source and stays in the field.
        BindingContext = _vm = vm;
    }
}
