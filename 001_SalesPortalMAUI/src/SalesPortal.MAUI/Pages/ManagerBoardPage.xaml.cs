using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ManagerBoardPage : ContentPage
{
    public ManagerBoardPage() => InitializeComponent();
}
