/*
 * Sets up the delivery detail page, giving its line list a template built in code and binding the
 * page to the view model passed in.
 */
namespace SalesPortal.MAUI.Pages;

public partial class DeliveryDetailPage : ContentPage
{
    public DeliveryDetailPage(ViewModels.DeliveryDetailViewModel vm)
    {
        InitializeComponent();
        // The template is set before BindingContext, so bound list items use it from the start.
        LineList.ItemTemplate = new DataTemplate(new DeliveryLineTemplate().LoadDataTemplate);
        BindingContext = vm;
    }
}
