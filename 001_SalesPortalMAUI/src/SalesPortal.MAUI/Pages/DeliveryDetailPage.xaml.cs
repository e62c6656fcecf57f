namespace SalesPortal.MAUI.Pages;

public partial class DeliveryDetailPage : ContentPage
{
    public DeliveryDetailPage(ViewModels.DeliveryDetailViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
