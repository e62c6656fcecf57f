using Microsoft.Maui.Controls.Internals;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// What the page's XAML (not in the repository) gave it: InitializeComponent, which lays the page out in C#
/// (BuildOrderEntryLayout), and the order lines list, registered under the name its line template looks up.
/// </summary>
public partial class OrderEntryPage
{
    private CollectionView LineList = null!;

    private void InitializeComponent()
    {
        Content = BuildOrderEntryLayout();
        var names = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, names);
        names.RegisterName("LineList", LineList);
    }

    private sealed partial class LineItemTemplate
    {
        internal OrderEntryPage root = null!;
    }
}
