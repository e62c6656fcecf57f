/*
 * Code-behind for a MAUI page whose constructor only builds its XAML-declared layout.
 */
using Microsoft.Maui.Controls;

using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminProductEditPage : ContentPage
{
    public AdminProductEditPage()
    {
        InitializeComponent();
    }
}
