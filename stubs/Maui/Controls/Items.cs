// Stand-in for MAUI Controls: templates and item lists (DataTemplate, CollectionView, BindableLayout). Lists
// realise a view per item from the template, with the item as its BindingContext, and realise them again
// when ItemsSource changes or raises CollectionChanged, so the device can show and tap them.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public class DataTemplate
{
    public DataTemplate() { }

    public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;

    public DataTemplate(Type type)
    {
        Type = type;
        LoadTemplate = () => Activator.CreateInstance(type)!;
    }

    public Func<object>? LoadTemplate { get; set; }

    /// <summary>The type a <c>{DataTemplate pages:X}</c> names (Shell creates those pages through the service provider).</summary>
    internal Type? Type { get; }

    public object CreateContent() => LoadTemplate?.Invoke() ?? throw new InvalidOperationException("The template has nothing to load.");

    /// <summary>The view for one item: the template's content (or a label with the item's text) bound to the item.</summary>
    internal static View ViewFor(DataTemplate? template, object? item)
    {
        var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
        view.BindingContext = item;
        return view;
    }

    /// <summary>
    /// Brings a list's item views in line with its items: added and removed items one by one (a view model
    /// filling a collection item by item), anything else by making them all again.
    /// </summary>
    internal static void Sync<T>(IList<T> views, IEnumerable? items, DataTemplate? template, NotifyCollectionChangedEventArgs? change) where T : class
    {
        if (change is { Action: NotifyCollectionChangedAction.Add, NewItems: { } added } && change.NewStartingIndex is var at && at >= 0 && at <= views.Count)
        {
            for (var i = 0; i < added.Count; i++)
                views.Insert(at + i, (ViewFor(template, added[i]) as T)!);
            return;
        }
        if (change is { Action: NotifyCollectionChangedAction.Remove, OldItems: { } removed } && change.OldStartingIndex is var from && from >= 0 && from + removed.Count <= views.Count)
        {
            for (var i = 0; i < removed.Count; i++)
            {
                var view = views[from];
                views.RemoveAt(from);
                Discard(view);
            }
            return;
        }
        var old = views.ToList();
        views.Clear();
        old.ForEach(Discard);
        foreach (var item in items ?? Array.Empty<object>())
            views.Add((ViewFor(template, item) as T)!);
    }

    // A dropped item view stops listening to its item and the page's view model.
    private static void Discard(object view)
    {
        if (view is Element element)
            foreach (var e in element.SelfAndDescendants())
                e.DetachBindings();
    }
}

public enum SelectionMode { None, Single, Multiple }
public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
public enum ItemsLayoutOrientation { Vertical, Horizontal }

public interface IItemsLayout { }

public abstract class ItemsLayout(ItemsLayoutOrientation orientation) : BindableObject, IItemsLayout
{
    public ItemsLayoutOrientation Orientation { get; init; } = orientation;
}

public class LinearItemsLayout(ItemsLayoutOrientation orientation) : ItemsLayout(orientation)
{
    public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
    public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);

    /// <summary>For XAML, which names the orientation as an attribute.</summary>
    public LinearItemsLayout() : this(ItemsLayoutOrientation.Vertical) { }

    /// <summary>
    /// A plain property here, so it cannot be bound or styled, unlike MAUI, where ItemSpacing is a
    /// bindable property.
    /// </summary>
    public double ItemSpacing { get; set; }
}

/// <summary>A list that realises one view per item of ItemsSource from ItemTemplate; EmptyView shows when there are none.</summary>
public abstract class ItemsView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView),
        propertyChanged: static (b, o, n) => ((ItemsView)b).OnItemsSourceChanged(o, n));
    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView),
        propertyChanged: static (b, _, _) => ((ItemsView)b).Realize());
    public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView),
        propertyChanged: static (b, _, n) => ((ItemsView)b).OnEmptyViewChanged(n));
    public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Create(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), typeof(ItemsView));

    private readonly ObservableCollection<View> realized;
    private View? emptyView;

    protected ItemsView() => realized = ChildList<View>();

    public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate? ItemTemplate { get => (DataTemplate?)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public object? EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
    public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty)!; set => SetValue(ItemSizingStrategyProperty, value); }

    /// <summary>The item views, in ItemsSource order.</summary>
    internal IReadOnlyList<View> RealizedItems => realized;

    /// <summary>What shows: the item views, or the empty view when there are no items.</summary>
    internal IEnumerable<Element> ShownChildren() => realized.Count > 0 || emptyView is null ? realized : [emptyView];

    // The empty view stays in the tree while hidden so it keeps following the list's context.
    internal override IEnumerable<Element> LogicalChildren() =>
        realized.Concat(emptyView is null ? [] : [emptyView]).Concat(base.LogicalChildren());

    private void OnItemsSourceChanged(object? oldValue, object? newValue)
    {
        if (oldValue is INotifyCollectionChanged old)
            old.CollectionChanged -= OnCollectionChanged;
        if (newValue is INotifyCollectionChanged source)
            source.CollectionChanged += OnCollectionChanged;
        Realize();
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Realize(e);

    private void Realize(NotifyCollectionChangedEventArgs? change = null) => DataTemplate.Sync(realized, ItemsSource, ItemTemplate, change);

    private void OnEmptyViewChanged(object? value)
    {
        Adopt(emptyView, false);
        emptyView = value as View ?? (value is null ? null : new Label { Text = value.ToString() });
        Adopt(emptyView);
    }
}

public class StructuredItemsView : ItemsView
{
    public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView),
        LinearItemsLayout.Vertical);

    public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty)!; set => SetValue(ItemsLayoutProperty, value); }
}

/// <summary>
/// Has no SelectedItems, unlike MAUI, which keeps the selection for Multiple mode there.
/// </summary>
public class SelectableItemsView : StructuredItemsView
{
    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView));
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null,
        BindingMode.TwoWay, propertyChanged: static (b, o, n) => ((SelectableItemsView)b).OnSelectedItemChanged(o, n));
    public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView));
    public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView));

    public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;

    public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty)!; set => SetValue(SelectionModeProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public ICommand? SelectionChangedCommand { get => (ICommand?)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
    public object? SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

    private void OnSelectedItemChanged(object? oldValue, object? newValue)
    {
        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldValue is null ? [] : [oldValue], newValue is null ? [] : [newValue]));
        if (SelectionChangedCommand?.CanExecute(SelectionChangedCommandParameter) == true)
            SelectionChangedCommand.Execute(SelectionChangedCommandParameter);
    }
}

public class CollectionView : SelectableItemsView { }

/// <summary>Only named as a style's target type by the app.</summary>
public class ListView : View { }

public sealed class SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection) : EventArgs
{
    public IReadOnlyList<object> PreviousSelection { get; } = previousSelection;
    public IReadOnlyList<object> CurrentSelection { get; } = currentSelection;
}

/// <summary>Fills a layout's Children with one view per item, as ItemsView does for itself.</summary>
public static class BindableLayout
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout),
        propertyChanged: static (b, o, n) => Watch(b, o, n));
    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout),
        propertyChanged: static (b, _, _) => Realize(b, sourceChanged: false));

    private static readonly ConditionalWeakTable<BindableObject, NotifyCollectionChangedEventHandler> Handlers = [];

    public static IEnumerable? GetItemsSource(BindableObject b) => (IEnumerable?)b.GetValue(ItemsSourceProperty);
    public static void SetItemsSource(BindableObject b, IEnumerable? value) => b.SetValue(ItemsSourceProperty, value);
    public static DataTemplate? GetItemTemplate(BindableObject b) => (DataTemplate?)b.GetValue(ItemTemplateProperty);
    public static void SetItemTemplate(BindableObject b, DataTemplate? value) => b.SetValue(ItemTemplateProperty, value);

    private static void Watch(BindableObject layout, object? oldValue, object? newValue)
    {
        if (oldValue is INotifyCollectionChanged old && Handlers.TryGetValue(layout, out var handler))
            old.CollectionChanged -= handler;
        if (newValue is INotifyCollectionChanged source)
            source.CollectionChanged += Handlers.GetValue(layout, static l => (_, e) => Realize(l, e));
        Realize(layout);
    }

    // Without an ItemsSource a template alone leaves the layout's own children alone.
    private static void Realize(BindableObject bindable, NotifyCollectionChangedEventArgs? change = null, bool sourceChanged = true)
    {
        if (bindable is Layout layout && (sourceChanged || GetItemsSource(layout) is not null))
            DataTemplate.Sync(layout.Children, GetItemsSource(layout), GetItemTemplate(layout), change);
    }
}
