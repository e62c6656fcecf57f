/*
 * Page code-behind whose constructor builds the page's controls from its XAML markup.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopSettlePage : ContentPage
{
    public ShopSettlePage()
    {
        InitializeComponent();
    }
}
