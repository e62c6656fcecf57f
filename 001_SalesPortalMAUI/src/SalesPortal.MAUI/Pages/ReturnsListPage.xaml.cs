/*
 * Builds the returns page in code: a bound summary header and status filter above a
 * pull-to-refresh returns list.
 */
#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace SalesPortal.MAUI.Pages;

public partial class ReturnsListPage : ContentPage
{
	/// <summary>The x:Name field of the generated layout, which assigns it; the return card binds its commands through it.</summary>
	private CollectionView ReturnList;

	/// <summary>
	/// Bindings resolve by property name against the BindingContext; the message visibility
	/// converter is looked up in application resources.
	/// </summary>
	private void InitializeComponent()
	{
		Title = "Returns";
		SetDynamicResource(BackgroundColorProperty, "PageBg");

		var pageGrid = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star))
		};

		var headerRow = new VerticalStackLayout
		{
			Padding = new Thickness(16, 12),
			Spacing = 8
		};
		Grid.SetRow(headerRow, 0);
		headerRow.SetDynamicResource(VisualElement.BackgroundColorProperty, "HeaderBg");

		var headerGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto))
		};

		var companyStack = new VerticalStackLayout();
		Grid.SetColumn(companyStack, 0);

		var companyLabel = new Label
		{
			Text = "Goods that came back",
			FontSize = 12
		};
		companyLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
		companyStack.Children.Add(companyLabel);

		var countLabel = new Label
		{
			FontSize = 20,
			FontAttributes = FontAttributes.Bold
		};
		countLabel.SetBinding(Label.TextProperty, new Binding("Returns.Count", stringFormat: "{0} returns"));
		countLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
		companyStack.Children.Add(countLabel);
		headerGrid.Children.Add(companyStack);

		var totalStack = new VerticalStackLayout
		{
			VerticalOptions = LayoutOptions.Center
		};
		Grid.SetColumn(totalStack, 1);

		var totalValueCaption = new Label
		{
			Text = "Value",
			FontSize = 11,
			HorizontalTextAlignment = TextAlignment.End
		};
		totalValueCaption.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
		totalStack.Children.Add(totalValueCaption);

		var totalValueLabel = new Label
		{
			FontSize = 16,
			FontAttributes = FontAttributes.Bold,
			HorizontalTextAlignment = TextAlignment.End
		};
		totalValueLabel.SetBinding(Label.TextProperty, new Binding("TotalValue", stringFormat: "{0:N2}"));
		totalValueLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkWarning");
		totalStack.Children.Add(totalValueLabel);
		headerGrid.Children.Add(totalStack);
		headerRow.Children.Add(headerGrid);

		var statusPicker = new Picker
		{
			FontSize = 13,
			Title = "Status"
		};
		statusPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("StatusFilters"));
		statusPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedFilterIndex"));
		statusPicker.SetDynamicResource(Picker.TextColorProperty, "OnDarkTitle");
		statusPicker.SetDynamicResource(Picker.TitleColorProperty, "OnDarkMuted");
		headerRow.Children.Add(statusPicker);

		var messageLabel = new Label
		{
			FontSize = 12
		};
		messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));
		messageLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkAccent");
		object stringToBool = null;
		Application.Current?.Resources.TryGetValue("StringToBool", out stringToBool);
		messageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Message", converter: stringToBool as IValueConverter));
		headerRow.Children.Add(messageLabel);
		pageGrid.Children.Add(headerRow);

		var listRefreshing = new RefreshView();
		Grid.SetRow(listRefreshing, 1);
		listRefreshing.SetBinding(RefreshView.CommandProperty, new Binding("LoadCommand"));
		listRefreshing.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));

		ReturnList = new CollectionView { StyleId = "ReturnList" };
		ReturnList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Returns"));

		var emptyState = new VerticalStackLayout
		{
			Padding = new Thickness(24),
			VerticalOptions = LayoutOptions.Center
		};

		var emptyLabel = new Label
		{
			Text = "No returns",
			FontSize = 16,
			HorizontalOptions = LayoutOptions.Center
		};
		emptyLabel.SetDynamicResource(Label.TextColorProperty, "TextMuted");
		emptyState.Children.Add(emptyLabel);

		var emptyHint = new Label
		{
			Text = "Goods handed back at the shop door appear here, before and after approval.",
			FontSize = 13,
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center
		};
		emptyHint.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
		emptyState.Children.Add(emptyHint);
		ReturnList.EmptyView = emptyState;

		ReturnList.ItemTemplate = CreateReturnTemplate();

		listRefreshing.Content = ReturnList;
		pageGrid.Children.Add(listRefreshing);
		Content = pageGrid;
	}
}
