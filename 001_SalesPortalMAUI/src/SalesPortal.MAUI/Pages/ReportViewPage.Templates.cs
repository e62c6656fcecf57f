namespace SalesPortal.MAUI.Pages;

/// <summary>
/// The report's two item templates: the row template generated from the page's XAML (ReportViewPage.ReportRowTemplate.cs,
/// which lacks the page it belongs to) and the summary figure, which no copy holds.
/// </summary>
public partial class ReportViewPage
{
    private sealed partial class ReportRowTemplate
    {
        /// <summary>
        /// Declared non-null but starts as null. Whoever creates the template must assign it before
        /// anything reads it.
        /// </summary>
        internal ReportViewPage root = null!;
    }

    /// <summary>One headline figure of the report: its value over a small caption.</summary>
    private static object CreateSummaryItem()
    {
        var value = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        // Both paths are relative to one ReportSummary item. Renaming Value or Label there changes
        // these names too, through nameof.
        value.SetBinding(Label.TextProperty, nameof(Core.Interfaces.ReportSummary.Value));
        value.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");

        var caption = new Label { FontSize = 11 };
        caption.SetBinding(Label.TextProperty, nameof(Core.Interfaces.ReportSummary.Label));
        caption.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");

        // The value sits above its caption.
        return new VerticalStackLayout { Children = { value, caption } };
    }
}
