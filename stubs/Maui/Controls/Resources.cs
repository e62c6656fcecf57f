// Stand-in for MAUI Controls: ResourceDictionary (with merged dictionaries), Style and Setter, and the lookup
// behind StaticResource and DynamicResource: up the element tree, then the application's resources.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
{
    private readonly Dictionary<string, object> values = [];
    private readonly ObservableCollection<ResourceDictionary> merged = [];
    private int mergedInto;
    private bool searched;

    public ResourceDictionary() => merged.CollectionChanged += OnMergedChanged;

    /// <summary>Searched after this dictionary's own keys, the last added first (ThemeService swaps palettes here).</summary>
    public ICollection<ResourceDictionary> MergedDictionaries => merged;

    public int Count => values.Count;
    public ICollection<string> Keys => values.Keys;
    public ICollection<object> Values => values.Values;

    public object this[string key]
    {
        get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
        set
        {
            values[key] = value;
            Changed();
        }
    }

    public void Add(string key, object value)
    {
        values.Add(key, value);
        Changed();
    }

    public bool Remove(string key)
    {
        var removed = values.Remove(key);
        if (removed)
            Changed();
        return removed;
    }

    public void Clear()
    {
        values.Clear();
        Changed();
    }

    public bool ContainsKey(string key) => TryGetValue(key, out _);

    public bool TryGetValue(string key, [MaybeNullWhen(false)] out object value)
    {
        searched = true;
        if (values.TryGetValue(key, out value))
            return true;
        for (var i = merged.Count - 1; i >= 0; i--)
            if (merged[i].TryGetValue(key, out value))
                return true;
        return false;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // A dictionary still being filled and not merged or searched anywhere cannot change what elements show.
    private void Changed()
    {
        if (searched || mergedInto > 0)
            DynamicResources.RefreshAll();
    }

    private void OnMergedChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (ResourceDictionary added in e.NewItems ?? Array.Empty<ResourceDictionary>())
            added.mergedInto++;
        foreach (ResourceDictionary removed in e.OldItems ?? Array.Empty<ResourceDictionary>())
            removed.mergedInto--;
        Changed();
    }
}

/// <summary>Values set on every element the style is given to, unless the element sets them itself.</summary>
[ContentProperty(nameof(Setters))]
public sealed class Style(Type targetType)
{
    public Type TargetType { get; } = targetType;
    public IList<Setter> Setters { get; } = [];
    public Style? BasedOn { get; set; }

    internal void Apply(BindableObject target)
    {
        BasedOn?.Apply(target);
        foreach (var setter in Setters)
            if (setter.Property is { } property)
                target.SetValueCore(property, setter.Value, BindableObject.ValueSource.Style);
    }
}

public sealed class Setter
{
    public BindableProperty? Property { get; set; }
    public object? Value { get; set; }
}

/// <summary>Finds a resource by key the way StaticResource and DynamicResource do.</summary>
internal static class ResourceLookup
{
    public static bool TryFind(Element? element, string key, [NotNullWhen(true)] out object? value)
    {
        for (var e = element; e is not null; e = e.Parent)
            if (e is VisualElement { HasResources: true } visual && visual.Resources.TryGetValue(key, out value))
                return true;
        value = null;
        return Application.Current?.Resources is { } resources && resources.TryGetValue(key, out value);
    }
}

/// <summary>The elements holding dynamic resources, refreshed whenever a dictionary in use changes.</summary>
internal static class DynamicResources
{
    private static readonly List<WeakReference<Element>> Users = [];
    private static readonly ConditionalWeakTable<Element, object> Tracked = [];

    public static void Track(Element element)
    {
        lock (Users)
            if (Tracked.TryAdd(element, Users))
                Users.Add(new WeakReference<Element>(element));
    }

    public static void RefreshAll()
    {
        List<Element> alive = [];
        lock (Users)
        {
            Users.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var user in Users)
                if (user.TryGetTarget(out var element))
                    alive.Add(element);
        }
        foreach (var element in alive)
            element.RefreshDynamicResources();
    }
}
