using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The view model loads the quote when the route's id arrives, so the page does not load it again.</summary>
public partial class QuoteDetailPage : ContentPage
{
    public QuoteDetailPage(QuoteDetailViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
