// Stand-in for MAUI: what a phone's touch screen does to the controls, for the headless device and tests.
// Not MAUI API: walking the visible tree, tapping a gesture, pulling to refresh, picking a list item.
using Microsoft.Maui.Controls;

namespace Maui.StandIn;

public static class Tree
{
    /// <summary>The views shown inside an element, in order: a layout's children, a page's or frame's content,
    /// a list's item views (or its empty view when it has no items). Hidden ones are included: check IsVisible.</summary>
    public static IEnumerable<VisualElement> VisualChildren(this Element element) =>
        (element is ItemsView items ? items.ShownChildren() : element.LogicalChildren()).OfType<VisualElement>();

    /// <summary>The views a list made for its items, in ItemsSource order; each has its item as BindingContext.</summary>
    public static IReadOnlyList<View> RealizedItems(this ItemsView items) => items.RealizedItems;

    /// <summary>A tap on a view: runs each tap gesture's command and raises Tapped.</summary>
    public static void Tap(this View view)
    {
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            tap.SendTapped(view);
    }

    /// <summary>Picks an item of a list as a finger would: SelectedItem, SelectionChanged and the selection command.</summary>
    public static void Select(this SelectableItemsView list, object? item)
    {
        if (list.SelectionMode != SelectionMode.None)
            list.SelectedItem = item;
    }

    /// <summary>A pull-to-refresh: the view turns refreshing, which runs its command.</summary>
    public static void Pull(this RefreshView view) => view.IsRefreshing = true;

    /// <summary>The scripts the app asked the web view to run, oldest first.</summary>
    public static IReadOnlyList<string> EvaluatedScripts(this WebView view) => view.Scripts;
}
