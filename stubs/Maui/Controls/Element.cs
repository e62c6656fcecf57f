// Stand-in for MAUI Controls: the element tree (Element, NavigableElement, VisualElement, View), names
// (FindByName through NameScope), dynamic resources and behaviors. Elements hand their BindingContext down to
// children that have none of their own.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>Names the property XAML element content goes into (Content, Children...).</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ContentPropertyAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public partial class Element : BindableObject
{
    private Element? parent;

    /// <summary>The element this one sits in. Setting it hands down the parent's context and resources.</summary>
    public Element? Parent
    {
        get => parent;
        set
        {
            if (parent == value)
                return;
            parent = value;
            InheritBindingContext(value?.BindingContext);   // also re-reads bindings that look up the tree
            foreach (var element in SelfAndDescendants())
                element.RefreshDynamicResources();
            OnParentSet();
        }
    }

    public string? StyleId { get; set; }
    public string? AutomationId { get; set; }

    /// <summary>Finds a named element in the nearest name scope up the tree.</summary>
    public object? FindByName(string name)
    {
        for (Element? element = this; element is not null; element = element.Parent)
            if (NameScope.GetNameScope(element) is { } scope)
                return scope.FindByName(name);
        return null;
    }

    /// <summary>Keeps the property equal to the resource under <paramref name="key"/>, found up the tree or in the application's resources, also after the dictionaries change.</summary>
    public void SetDynamicResource(BindableProperty property, string key)
    {
        SetDynamicKey(property, key);
        DynamicResources.Track(this);
        RefreshDynamicResource(property, key);
    }

    public void RemoveDynamicResource(BindableProperty property) => SetDynamicKey(property, null);

    protected virtual void OnParentSet() { }

    protected virtual void OnHandlerChanged() { }

    /// <summary>Children in the tree: they inherit this element's context and the device walks them.</summary>
    internal virtual IEnumerable<Element> LogicalChildren() => [];

    /// <summary>This element and everything below it, taken as a list first (re-reading may change the tree).</summary>
    internal List<Element> SelfAndDescendants()
    {
        var all = new List<Element> { this };
        for (var i = 0; i < all.Count; i++)
            all.AddRange(all[i].LogicalChildren());
        return all;
    }

    internal override object? InheritedBindingContext() => Parent?.BindingContext;

    internal override void ContextChanged()
    {
        foreach (var child in LogicalChildren())
            child.InheritBindingContext(BindingContext);
    }

    internal override void ContextUnchanged()
    {
        foreach (var element in SelfAndDescendants())
            element.ReapplyTreeBindings();
    }

    internal void RefreshDynamicResources()
    {
        foreach (var (property, key) in DynamicKeys())
            RefreshDynamicResource(property, key);
    }

    private void RefreshDynamicResource(BindableProperty property, string key)
    {
        if (ResourceLookup.TryFind(this, key, out var value) && ValueConverter.TryConvert(value, property.ReturnType, out var converted))
            SetValueCore(property, converted, ValueSource.Local, fromDynamicResource: true);
    }

    /// <summary>Makes <paramref name="child"/> part of this element's tree (or takes it out when <paramref name="adopt"/> is false).</summary>
    internal void Adopt(object? child, bool adopt = true)
    {
        if (child is Element element)
            element.Parent = adopt ? this : element.Parent == this ? null : element.Parent;
    }

    /// <summary>A list whose items become (or stop being) children of this element.</summary>
    internal ObservableCollection<T> ChildList<T>() => new OwnedList<T>(item => Adopt(item), item => Adopt(item, false));
}

public class NavigableElement : Element { }

public partial class VisualElement : NavigableElement, IView
{
    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));
    public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
    public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
        propertyChanged: static (b, _, n) => { b.ClearStyleValues(); ((Style?)n)?.Apply(b); });

    private ResourceDictionary? resources;
    private ObservableCollection<Behavior>? behaviors;

    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty)!; set => SetValue(IsVisibleProperty, value); }

    /// <summary>False when set so, or when the control's command cannot run now.</summary>
    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty)! && IsEnabledCore; set => SetValue(IsEnabledProperty, value); }

    public Color? BackgroundColor { get => (Color?)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    public double WidthRequest { get => (double)GetValue(WidthRequestProperty)!; set => SetValue(WidthRequestProperty, value); }
    public double HeightRequest { get => (double)GetValue(HeightRequestProperty)!; set => SetValue(HeightRequestProperty, value); }
    public Style? Style { get => (Style?)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

    /// <summary>Never laid out headless: -1, as before a first layout pass.</summary>
    public double Width => -1;
    public double Height => -1;

    /// <summary>No platform view headless.</summary>
    public IViewHandler? Handler { get; set; }

    public ResourceDictionary Resources
    {
        get => resources ??= new ResourceDictionary();
        set
        {
            resources = value;
            DynamicResources.RefreshAll();
        }
    }

    internal bool HasResources => resources is not null;

    public IList<Behavior> Behaviors => behaviors ??= new OwnedList<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this));

    protected virtual bool IsEnabledCore => true;

    /// <summary>Tells listeners IsEnabled may read differently (a command's CanExecute changed).</summary>
    private protected void RefreshIsEnabled() => OnPropertyChanged(nameof(IsEnabled));
}

public class View : VisualElement
{
    public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
    public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
    public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

    private ObservableCollection<IGestureRecognizer>? gestures;

    public Thickness Margin { get => (Thickness)GetValue(MarginProperty)!; set => SetValue(MarginProperty, value); }
    public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty)!; set => SetValue(HorizontalOptionsProperty, value); }
    public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty)!; set => SetValue(VerticalOptionsProperty, value); }

    public IList<IGestureRecognizer> GestureRecognizers => gestures ??= ChildList<IGestureRecognizer>();

    internal override IEnumerable<Element> LogicalChildren() => gestures?.OfType<Element>() ?? [];
}

/// <summary>Something a view holds that it can attach to itself, like an entry's input filter.</summary>
public abstract class Behavior : BindableObject
{
    protected virtual void OnAttachedTo(BindableObject bindable) { }
    protected virtual void OnDetachingFrom(BindableObject bindable) { }
    internal virtual void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
    internal virtual void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
}

public abstract class Behavior<T> : Behavior where T : BindableObject
{
    protected virtual void OnAttachedTo(T bindable) { }
    protected virtual void OnDetachingFrom(T bindable) { }

    internal override void AttachTo(BindableObject bindable)
    {
        base.AttachTo(bindable);
        OnAttachedTo((T)bindable);
    }

    internal override void DetachFrom(BindableObject bindable)
    {
        OnDetachingFrom((T)bindable);
        base.DetachFrom(bindable);
    }
}

/// <summary>A collection that tells its owner when items come and go (children, gestures, behaviors, spans).</summary>
internal sealed class OwnedList<T>(Action<T> added, Action<T> removed) : ObservableCollection<T>
{
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        added(item);
    }

    protected override void SetItem(int index, T item)
    {
        var old = this[index];
        base.SetItem(index, item);
        removed(old);
        added(item);
    }

    protected override void RemoveItem(int index)
    {
        var old = this[index];
        base.RemoveItem(index);
        removed(old);
    }

    protected override void ClearItems()
    {
        var old = this.ToList();
        base.ClearItems();
        old.ForEach(removed);
    }
}
