using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// The halves of the day template (<c>DayTemplate</c>, generated in AdminStaffActivityPage.DayTemplate.cs) that the generator's output does not carry:
/// the page it belongs to, and the row template it hands each day's activities to.
/// </summary>
public partial class AdminStaffActivityPage
{
    private sealed partial class DayTemplate
    {
        /// <summary>
        /// null! only silences the nullable warning; the field stays null until whoever creates the
        /// template assigns it.
        /// </summary>
        internal AdminStaffActivityPage root = null!;
    }

    /// <summary>One activity: time, what kind, what happened, where, and the amount when there is one.</summary>
    private sealed class ActivityRowTemplate
    {
        internal AdminStaffActivityPage root = null!;

        /// <summary>
        /// Builds one row: a 44-wide time column, a stretching middle column with title, detail and
        /// position stacked, and the amount at the right.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var time = new Label { FontSize = 12, WidthRequest = 44 };
            time.SetBinding(Label.TextProperty, new Binding(nameof(ActivityRow.TimeLabel)));
            time.SetDynamicResource(Label.TextColorProperty, "TextSubtle");

            var title = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, new Binding(nameof(ActivityRow.Title)));
            // The title takes its colour from the row's KindColor, so each kind of activity reads
            // in its own colour.
            title.SetBinding(Label.TextColorProperty, new Binding(nameof(ActivityRow.KindColor)));

            var detail = new Label { FontSize = 12 };
            detail.SetBinding(Label.TextProperty, new Binding(nameof(ActivityRow.Detail)));
            detail.SetDynamicResource(Label.TextColorProperty, "TextMuted");

            var position = new Label { FontSize = 11 };
            position.SetBinding(Label.TextProperty, new Binding(nameof(ActivityRow.PositionLabel)));
            position.SetDynamicResource(Label.TextColorProperty, "Warning");

            var amount = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold };
            amount.SetBinding(Label.TextProperty, new Binding(nameof(ActivityRow.AmountLabel)));
            amount.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            var row = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                ColumnSpacing = 8,
                Padding = new Thickness(12, 8),
            };
            row.Add(time, 0, 0);
            row.Add(new VerticalStackLayout { Spacing = 1, Children = { title, detail, position } }, 1, 0);
            row.Add(amount, 2, 0);
            return row;
        }
    }
}
