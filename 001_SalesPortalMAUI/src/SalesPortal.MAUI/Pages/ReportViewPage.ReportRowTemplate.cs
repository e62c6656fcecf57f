/*
 * Builds, in code, the visual tree for one report list row, with every value bound to the row's
 * ReportRowVm. The returned stack holds a section header label and a card. The header shows only
 * when IsSectionHeader is true and the card only when IsRow is true, so one template serves both
 * kinds of entry. Colours come from dynamic resources, so they follow resource changes at run
 * time. FindConverter supplies the converter that hides an empty subtitle, looking in page
 * resources before application resources.
 */
namespace SalesPortal.MAUI.Pages;

using SalesPortal.MAUI.ViewModels;

public partial class ReportViewPage : ContentPage
{
    private sealed partial class ReportRowTemplate
    {
        internal object LoadDataTemplate()
        {
            var sectionHeader = new Label
            {
                Margin = new Thickness(12, 18, 12, 4),
                FontSize = 13,
                FontAttributes = FontAttributes.Bold
            };
            sectionHeader.SetBinding(Label.TextProperty, new Binding(nameof(ReportRowVm.Title)));
            // Header visibility follows IsSectionHeader on its own, so a view model with both
            // IsSectionHeader and IsRow false renders nothing visible.
            sectionHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportRowVm.IsSectionHeader)));
            // SetDynamicResource rather than a fixed colour lets a swapped resource entry recolour
            // rows that already exist.
            sectionHeader.SetDynamicResource(Label.TextColorProperty, "TextMuted");

            var titleLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportRowVm.Title)));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            var amountLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(amountLabel, 1);
            amountLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportRowVm.Amount)));
            amountLabel.SetDynamicResource(Label.TextColorProperty, "Success");

            // The Star column gives the title all leftover width, and the Auto column sizes to the
            // amount text, pushing it to the right edge.
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto))
            };
            headerGrid.Children.Add(titleLabel);
            headerGrid.Children.Add(amountLabel);

            var subtitleLabel = new Label
            {
                FontSize = 12
            };
            subtitleLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportRowVm.Subtitle)));
            subtitleLabel.SetDynamicResource(Label.TextColorProperty, "TextMuted");
            // Visibility reuses the Subtitle path through the "StringToBool" converter, which is
            // looked up once, when the template is built.
            subtitleLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(ReportRowVm.Subtitle), converter: FindConverter("StringToBool")));

            var detailLabel = new Label
            {
                FontSize = 12
            };
            detailLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportRowVm.DetailLine)));
            detailLabel.SetDynamicResource(Label.TextColorProperty, "TextBody");
            // The detail line is shown from HasDetail, not from whether DetailLine holds text.
            detailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportRowVm.HasDetail)));

            var cardContent = new VerticalStackLayout
            {
                Spacing = 4
            };
            cardContent.Children.Add(headerGrid);
            cardContent.Children.Add(subtitleLabel);
            cardContent.Children.Add(detailLabel);

            var card = new Frame
            {
                Margin = new Thickness(12, 8, 12, 0),
                Padding = new Thickness(14),
                CornerRadius = 12f,
                HasShadow = false,
                Content = cardContent
            };
            // Card visibility is bound apart from the header's, so data rows need IsRow set to
            // appear.
            card.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportRowVm.IsRow)));
            card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            card.SetDynamicResource(Frame.BorderColorProperty, "Border");

            var rowLayout = new VerticalStackLayout();
            rowLayout.Children.Add(sectionHeader);
            rowLayout.Children.Add(card);
            return rowLayout;
        }

        /// <summary>
        /// Checks root's resources first when root is a VisualElement, then the current
        /// application's resources, and returns null when neither holds the key. If the page holds
        /// the key but its value is not an IValueConverter, the result is null and application
        /// resources are not consulted.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (root is VisualElement page && page.Resources.TryGetValue(key, out var local))
                return local as IValueConverter;
            if (Application.Current is not null && Application.Current.Resources.TryGetValue(key, out var shared))
                return shared as IValueConverter;
            return null;
        }
    }
}
