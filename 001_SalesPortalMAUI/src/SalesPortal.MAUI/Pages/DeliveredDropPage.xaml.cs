using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveredDropPage : ContentPage
{
    public DeliveredDropPage(DeliveredDropViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
