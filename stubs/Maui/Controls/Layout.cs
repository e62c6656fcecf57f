// Stand-in for MAUI Controls: layouts and containers (stacks, Grid with its definitions and attached cells,
// ContentView, Frame, Border, ScrollView, RefreshView). They hold their children; nothing is measured.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public enum LayoutAlignment { Start, Center, End, Fill }

public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
{
    public static LayoutOptions Start => new(LayoutAlignment.Start, false);
    public static LayoutOptions Center => new(LayoutAlignment.Center, false);
    public static LayoutOptions End => new(LayoutAlignment.End, false);
    public static LayoutOptions Fill => new(LayoutAlignment.Fill, false);
    public static LayoutOptions StartAndExpand => new(LayoutAlignment.Start, true);
    public static LayoutOptions CenterAndExpand => new(LayoutAlignment.Center, true);
    public static LayoutOptions EndAndExpand => new(LayoutAlignment.End, true);
    public static LayoutOptions FillAndExpand => new(LayoutAlignment.Fill, true);
}

[ContentProperty(nameof(Children))]
public abstract class Layout : View, IEnumerable<IView>
{
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout));
    public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout));

    private readonly ObservableCollection<IView> children;

    protected Layout() => children = ChildList<IView>();

    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty)!; set => SetValue(IsClippedToBoundsProperty, value); }

    public IList<IView> Children => children;
    public int Count => children.Count;

    public void Add(IView child) => children.Add(child);
    public void Insert(int index, IView child) => children.Insert(index, child);
    public bool Remove(IView child) => children.Remove(child);
    public void Clear() => children.Clear();

    public IEnumerator<IView> GetEnumerator() => children.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal override IEnumerable<Element> LogicalChildren() => children.OfType<Element>().Concat(base.LogicalChildren());
}

public enum StackOrientation { Vertical, Horizontal }

public abstract class StackBase : Layout
{
    public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackBase));

    public double Spacing { get => (double)GetValue(SpacingProperty)!; set => SetValue(SpacingProperty, value); }
}

public class VerticalStackLayout : StackBase { }

public class HorizontalStackLayout : StackBase { }

public class StackLayout : StackBase
{
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout));

    public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty)!; set => SetValue(OrientationProperty, value); }
}

public sealed class ColumnDefinition : BindableObject
{
    public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

    public ColumnDefinition() { }
    public ColumnDefinition(GridLength width) => Width = width;

    public GridLength Width { get => (GridLength)GetValue(WidthProperty)!; set => SetValue(WidthProperty, value); }
}

public sealed class RowDefinition : BindableObject
{
    public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

    public RowDefinition() { }
    public RowDefinition(GridLength height) => Height = height;

    public GridLength Height { get => (GridLength)GetValue(HeightProperty)!; set => SetValue(HeightProperty, value); }
}

public sealed class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition>
{
    public ColumnDefinitionCollection() { }
    public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions) { }
}

public sealed class RowDefinitionCollection : ObservableCollection<RowDefinition>
{
    public RowDefinitionCollection() { }
    public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions) { }
}

public class Grid : Layout
{
    /// <summary>
    /// A negative row or column is stored as given in this stub, while MAUI's Grid rejects such a
    /// value with an ArgumentException when it is set.
    /// </summary>
    public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
    public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
    /// <summary>
    /// A row or column span below 1 is likewise stored unchecked here, while MAUI rejects it with
    /// an ArgumentException when it is set.
    /// </summary>
    public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
    public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
    public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid));
    public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid));
    public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection),
        typeof(Grid), propertyChanged: static (b, o, n) => ((Grid)b).DefinitionsChanged(o, n), defaultValueCreator: static b => ((Grid)b).Watch(new ColumnDefinitionCollection()));
    public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection),
        typeof(Grid), propertyChanged: static (b, o, n) => ((Grid)b).DefinitionsChanged(o, n), defaultValueCreator: static b => ((Grid)b).Watch(new RowDefinitionCollection()));

    public double RowSpacing { get => (double)GetValue(RowSpacingProperty)!; set => SetValue(RowSpacingProperty, value); }
    public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty)!; set => SetValue(ColumnSpacingProperty, value); }
    public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty)!; set => SetValue(ColumnDefinitionsProperty, value); }
    public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty)!; set => SetValue(RowDefinitionsProperty, value); }

    public static int GetRow(BindableObject view) => (int)view.GetValue(RowProperty)!;
    public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
    public static int GetColumn(BindableObject view) => (int)view.GetValue(ColumnProperty)!;
    public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
    public static int GetRowSpan(BindableObject view) => (int)view.GetValue(RowSpanProperty)!;
    public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);
    public static int GetColumnSpan(BindableObject view) => (int)view.GetValue(ColumnSpanProperty)!;
    public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);

    // Column widths can be bound (a column that collapses), so the definitions share the grid's context.
    internal override void ContextChanged()
    {
        base.ContextChanged();
        foreach (var definition in ColumnDefinitions.Cast<BindableObject>().Concat(RowDefinitions))
            definition.InheritBindingContext(BindingContext);
    }

    private void DefinitionsChanged(object? oldValue, object? newValue)
    {
        if (oldValue is INotifyCollectionChanged old)
            old.CollectionChanged -= OnDefinitionsChanged;
        Watch((INotifyCollectionChanged?)newValue);
        foreach (BindableObject definition in (IEnumerable?)newValue ?? Array.Empty<BindableObject>())
            definition.InheritBindingContext(BindingContext);
    }

    private T Watch<T>(T definitions) where T : INotifyCollectionChanged?
    {
        if (definitions is not null)
            definitions.CollectionChanged += OnDefinitionsChanged;
        return definitions;
    }

    private void OnDefinitionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (BindableObject definition in e.NewItems ?? Array.Empty<BindableObject>())
            definition.InheritBindingContext(BindingContext);
    }
}

public static class GridExtensions
{
    /// <summary>Adds a view in the given cell.</summary>
    public static void Add(this Grid grid, IView view, int column = 0, int row = 0)
    {
        // A view that is not a BindableObject is added with no cell recorded in this stub, while
        // MAUI's Grid keeps the row and column of such a view itself.
        if (view is BindableObject bindable)
        {
            Grid.SetColumn(bindable, column);
            Grid.SetRow(bindable, row);
        }
        grid.Children.Add(view);
    }
}

/// <summary>Base of the single-content views; holds their padding.</summary>
public class TemplatedView : View
{
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(TemplatedView));
    public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(TemplatedView));

    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty)!; set => SetValue(IsClippedToBoundsProperty, value); }
}

[ContentProperty(nameof(Content))]
public class ContentView : TemplatedView
{
    public static readonly BindableProperty ContentProperty = Props.Child<ContentView>(nameof(Content), typeof(View));

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    internal override IEnumerable<Element> LogicalChildren() => Props.With(Content, base.LogicalChildren());
}

public class Frame : ContentView
{
    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame));
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
    public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

    public Color? BorderColor { get => (Color?)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public float CornerRadius { get => (float)GetValue(CornerRadiusProperty)!; set => SetValue(CornerRadiusProperty, value); }
    public bool HasShadow { get => (bool)GetValue(HasShadowProperty)!; set => SetValue(HasShadowProperty, value); }
}

[ContentProperty(nameof(Content))]
public class Border : View
{
    public static readonly BindableProperty ContentProperty = Props.Child<Border>(nameof(Content), typeof(View));
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Border));
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Border));
    public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Border), 1d);
    public static readonly BindableProperty StrokeShapeProperty = BindableProperty.Create(nameof(StrokeShape), typeof(Shape), typeof(Border));

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
    public Brush? Stroke { get => (Brush?)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty)!; set => SetValue(StrokeThicknessProperty, value); }
    public Shape? StrokeShape { get => (Shape?)GetValue(StrokeShapeProperty); set => SetValue(StrokeShapeProperty, value); }

    internal override IEnumerable<Element> LogicalChildren() => Props.With(Content, base.LogicalChildren());
}

[ContentProperty(nameof(Content))]
public class ScrollView : View
{
    public static readonly BindableProperty ContentProperty = Props.Child<ScrollView>(nameof(Content), typeof(View));
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView));
    public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView));
    public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView));

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty)!; set => SetValue(OrientationProperty, value); }
    public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty)!; set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
    public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty)!; set => SetValue(VerticalScrollBarVisibilityProperty, value); }

    internal override IEnumerable<Element> LogicalChildren() => Props.With(Content, base.LogicalChildren());
}

/// <summary>Pull-to-refresh: becoming refreshing runs the command, as a pull does on a phone.</summary>
public class RefreshView : ContentView
{
    public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView),
        false, BindingMode.TwoWay, propertyChanged: static (b, _, n) => ((RefreshView)b).OnIsRefreshingChanged((bool)n));
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView));
    public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView));

    public event EventHandler<EventArgs>? Refreshing;

    public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty)!; set => SetValue(IsRefreshingProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public Color? RefreshColor { get => (Color?)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }

    private void OnIsRefreshingChanged(bool refreshing)
    {
        if (!refreshing)
            return;
        Refreshing?.Invoke(this, EventArgs.Empty);
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }
}

/// <summary>Shared helpers for properties whose value is a child element.</summary>
internal static class Props
{
    /// <summary>A property whose value joins the owner's tree (Content, EmptyView...).</summary>
    public static BindableProperty Child<TOwner>(string name, Type type) where TOwner : Element =>
        BindableProperty.Create(name, type, typeof(TOwner), propertyChanged: static (b, o, n) =>
        {
            ((Element)b).Adopt(o, false);
            ((Element)b).Adopt(n);
        });

    public static IEnumerable<Element> With(object? child, IEnumerable<Element> rest) => child is Element element ? rest.Prepend(element) : rest;
}
