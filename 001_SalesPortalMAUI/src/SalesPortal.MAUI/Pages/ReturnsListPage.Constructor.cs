/*
 * Shows return records from an injected view model and reloads them whenever the page appears. The
 * back button goes through Shell navigation. A row template of three labels is bound to each
 * return line's fields.
 */
using Microsoft.Extensions.DependencyInjection;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ReturnsListPage : ContentPage
{
	public ReturnsListPage(ReturnsListViewModel viewModel) : base()
	{
		InitializeComponent();

		// OnAppearing casts BindingContext back to ReturnsListViewModel, so assigning another type
		// here would make that cast throw.
		this.BindingContext = viewModel;
	}

	/// <summary>The returns are read each time the page shows.</summary>
	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await ((ReturnsListViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
	}

    protected override bool OnBackButtonPressed()
    {
		// The navigation is started without awaiting it. Returning true stops the platform's
		// default back handling.
		Shell.Current.GoToAsync("..");
        return true;
    }

	private static DataTemplate CreateReturnLineTemplate()
	{
		return new DataTemplate(() =>
		{
			var productLabel = new Label();
			productLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReturnLineRow.ProductName)));

			var workingLabel = new Label();
			workingLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReturnLineRow.Working)));

			var stockLabel = new Label();
			stockLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReturnLineRow.StockLabel)));
			// The stock label's text and its color both come from the row.
			stockLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ReturnLineRow.StockColor)));

			return new VerticalStackLayout
			{
				Children = { productLabel, workingLabel, stockLabel }
			};
		});
	}
}
