using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The approved order book (OrderBookPage.xaml) over its view model.</summary>
public partial class OrderBookPage
{
    public OrderBookPage(OrderBookViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
