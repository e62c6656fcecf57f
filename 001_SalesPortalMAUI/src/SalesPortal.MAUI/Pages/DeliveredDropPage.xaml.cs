/*
 * Builds the page and binds the view model it is given.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveredDropPage : ContentPage
{
    public DeliveredDropPage(DeliveredDropViewModel vm)
    {
        InitializeComponent();
        // Runs after InitializeComponent, which creates LineList.
        LineList.ItemTemplate = new DataTemplate(new DeliveryLineTemplate().LoadDataTemplate);
        BindingContext = vm;
    }
}
