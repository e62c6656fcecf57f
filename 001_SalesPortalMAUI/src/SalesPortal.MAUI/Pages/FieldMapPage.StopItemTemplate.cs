/*
 * Builds the card shown for each stop in the page's stop list. Each card is a rounded frame
 * holding a three-column grid: the stop's position, then its name, note and distance, then a Go
 * button. Text and visibility bind to the item the card is created for, while both commands come
 * from the binding context of root.StopList. Colors are set as dynamic resource references, so a
 * card follows changes to those resources without being rebuilt.
 */
namespace SalesPortal.MAUI.Pages;

/// <summary>Code-behind accompanying FieldMapPage.xaml.</summary>
public partial class FieldMapPage : Microsoft.Maui.Controls.ContentPage
{
	private sealed partial class StopItemTemplate
	{
#nullable disable
		internal object LoadDataTemplate()
		{
			Microsoft.Maui.Controls.Frame frame = new()
			{
				Margin = new Microsoft.Maui.Thickness(0, 0, 0, 8),
				Padding = new Microsoft.Maui.Thickness(10),
				CornerRadius = 10f,
				HasShadow = false
			};
			frame.SetDynamicResource(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "Surface");
			frame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "Border");

			Microsoft.Maui.Controls.TapGestureRecognizer tapGestureRecognizer = new();
			// Inside the template the binding context is the stop itself, so the command path goes
			// through the list's BindingContext to reach SelectStopCommand. The "." parameter
			// hands the whole stop item to that command.
			tapGestureRecognizer.SetBinding(Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty,
				new Microsoft.Maui.Controls.Binding("BindingContext.SelectStopCommand", source: root.StopList));
			tapGestureRecognizer.SetBinding(Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty,
				new Microsoft.Maui.Controls.Binding("."));
			frame.GestureRecognizers.Add(tapGestureRecognizer);

			// With Auto, Star, Auto columns, the position and button columns size to their content
			// and the details column takes the leftover width.
			Microsoft.Maui.Controls.Grid grid = new()
			{
				ColumnDefinitions = new Microsoft.Maui.Controls.ColumnDefinitionCollection(
					new Microsoft.Maui.Controls.ColumnDefinition(Microsoft.Maui.GridLength.Auto),
					new Microsoft.Maui.Controls.ColumnDefinition(Microsoft.Maui.GridLength.Star),
					new Microsoft.Maui.Controls.ColumnDefinition(Microsoft.Maui.GridLength.Auto)),
				ColumnSpacing = 10
			};

			// The fixed width keeps the position column alike on every card, so names line up down
			// the list.
			Microsoft.Maui.Controls.Label positionLabel = new()
			{
				FontSize = 14,
				FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
				VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
				WidthRequest = 24
			};
			Microsoft.Maui.Controls.Grid.SetColumn(positionLabel, 0);
			positionLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("Position"));
			positionLabel.SetDynamicResource(Microsoft.Maui.Controls.Label.TextColorProperty, "Brand");
			grid.Children.Add(positionLabel);

			Microsoft.Maui.Controls.VerticalStackLayout details = new()
			{
				VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center
			};
			Microsoft.Maui.Controls.Grid.SetColumn(details, 1);

			Microsoft.Maui.Controls.Label nameLabel = new()
			{
				FontSize = 14,
				FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold
			};
			nameLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("Name"));
			nameLabel.SetDynamicResource(Microsoft.Maui.Controls.Label.TextColorProperty, "TextPrimary");
			details.Children.Add(nameLabel);

			// Looks in the page's own resources first, then in the application's. When
			// root.Resources is null, the null-conditional yields null, which fails the != true
			// test and falls through to the application. If neither dictionary has the key,
			// stringToBool stays null and the note's visibility binding is created with no
			// converter.
			object stringToBool = null;
			if (root.Resources?.TryGetValue("StringToBool", out stringToBool) != true)
				Microsoft.Maui.Controls.Application.Current?.Resources?.TryGetValue("StringToBool", out stringToBool);

			Microsoft.Maui.Controls.Label noteLabel = new()
			{
				FontSize = 12
			};
			noteLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("Note"));
			noteLabel.SetDynamicResource(Microsoft.Maui.Controls.Label.TextColorProperty, "Warning");
			noteLabel.SetBinding(Microsoft.Maui.Controls.VisualElement.IsVisibleProperty,
				new Microsoft.Maui.Controls.Binding("Note", converter: stringToBool as Microsoft.Maui.Controls.IValueConverter));
			details.Children.Add(noteLabel);

			Microsoft.Maui.Controls.Label distanceLabel = new()
			{
				FontSize = 12
			};
			distanceLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Microsoft.Maui.Controls.Binding("DistanceLabel"));
			distanceLabel.SetDynamicResource(Microsoft.Maui.Controls.Label.TextColorProperty, "TextSubtle");
			// The distance line's visibility comes straight from the item's HasDistance flag, with
			// no converter.
			distanceLabel.SetBinding(Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new Microsoft.Maui.Controls.Binding("HasDistance"));
			details.Children.Add(distanceLabel);

			grid.Children.Add(details);

			Microsoft.Maui.Controls.Button goButton = new()
			{
				Text = "Go",
				FontSize = 12,
				WidthRequest = 52,
				HeightRequest = 40,
				Padding = new Microsoft.Maui.Thickness(0),
				CornerRadius = 8
			};
			Microsoft.Maui.Controls.Grid.SetColumn(goButton, 2);
			goButton.SetDynamicResource(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "BrandTint");
			goButton.SetDynamicResource(Microsoft.Maui.Controls.Button.TextColorProperty, "Brand");
			// NavigateCommand is resolved through the same list context as the tap, so tapping the
			// card and pressing Go reach different commands with the same stop as parameter.
			goButton.SetBinding(Microsoft.Maui.Controls.Button.CommandProperty,
				new Microsoft.Maui.Controls.Binding("BindingContext.NavigateCommand", source: root.StopList));
			goButton.SetBinding(Microsoft.Maui.Controls.Button.CommandParameterProperty,
				new Microsoft.Maui.Controls.Binding("."));
			grid.Children.Add(goButton);

			frame.Content = grid;
			return frame;
		}
	}
}
