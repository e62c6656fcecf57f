/*
 * Nests a private sealed PatchOrderLinesBody type in ShopOrderDetailPage, with an empty
 * parameterless constructor.
 */
namespace SalesPortal.MAUI.Pages;

public partial class ShopOrderDetailPage : ContentPage
{
    private sealed partial class PatchOrderLinesBody
    {
        public PatchOrderLinesBody()
        {
        }
    }
}
