using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ManagerBoardPage : ContentPage
{
    public ManagerBoardPage(ManagerBoardViewModel vm)
    {
        InitializeComponent();
        BoardList.ItemTemplate = new DataTemplate(new BoardRowTemplate { root = this }.LoadDataTemplate);
        BindingContext = vm;
    }

    /// <summary>The board is read each time it shows, so drops booked or completed meanwhile are on it.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Assumes the binding context is still the view model given to the constructor; any other
        // object makes this cast throw.
        await ((ManagerBoardViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    /// <summary>The drop card (ManagerBoardPage.BoardRowTemplate.cs) looks its converters up through the page.</summary>
    private sealed partial class BoardRowTemplate
    {
        /// <summary>
        /// null! only quiets the nullable warning; the page constructor sets this before the
        /// template loads.
        /// </summary>
        internal ManagerBoardPage root = null!;
    }
}
