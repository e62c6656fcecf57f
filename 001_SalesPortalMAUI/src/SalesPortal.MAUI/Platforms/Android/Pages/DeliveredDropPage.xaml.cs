using Microsoft.Maui.Controls;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveredDropPage : ContentPage
{
}
