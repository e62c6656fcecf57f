// Stand-in for MAUI Controls: BindableProperty and BindableObject, the value store every element keeps its
// state in (defaults, change callbacks, PropertyChanged, bindings, the inherited BindingContext).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
public delegate object CoerceValueDelegate(BindableObject bindable, object value);
public delegate object CreateDefaultValueDelegate(BindableObject bindable);
public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

/// <summary>Names one value an object holds, with its type, default and the callbacks run when it changes.</summary>
public sealed class BindableProperty
{
    public static readonly object UnsetValue = new();

    private BindableProperty(string propertyName, Type returnType, Type declaringType, object? defaultValue,
        BindingMode defaultBindingMode, ValidateValueDelegate? validateValue, BindingPropertyChangedDelegate? propertyChanged,
        BindingPropertyChangingDelegate? propertyChanging, CoerceValueDelegate? coerceValue, CreateDefaultValueDelegate? defaultValueCreator)
    {
        // MAUI throws on a null name or type, and on a default value that is not of the return
        // type. This stub checks neither.
        PropertyName = propertyName;
        ReturnType = returnType;
        DeclaringType = declaringType;
        DefaultValue = defaultValue ?? (returnType.IsValueType && Nullable.GetUnderlyingType(returnType) is null ? Activator.CreateInstance(returnType) : null);
        DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
        ValidateValue = validateValue;
        PropertyChanged = propertyChanged;
        PropertyChanging = propertyChanging;
        CoerceValue = coerceValue;
        DefaultValueCreator = defaultValueCreator;
    }

    public string PropertyName { get; }
    public Type ReturnType { get; }
    public Type DeclaringType { get; }
    public object? DefaultValue { get; }
    public BindingMode DefaultBindingMode { get; }
    internal ValidateValueDelegate? ValidateValue { get; }
    internal BindingPropertyChangedDelegate? PropertyChanged { get; }
    internal BindingPropertyChangingDelegate? PropertyChanging { get; }
    internal CoerceValueDelegate? CoerceValue { get; }
    internal CreateDefaultValueDelegate? DefaultValueCreator { get; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate? validateValue = null,
        BindingPropertyChangedDelegate? propertyChanged = null, BindingPropertyChangingDelegate? propertyChanging = null,
        CoerceValueDelegate? coerceValue = null, CreateDefaultValueDelegate? defaultValueCreator = null) =>
        new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

    /// <summary>Same as <see cref="Create"/>; attached properties are read and written through static Get/Set pairs.</summary>
    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate? validateValue = null,
        BindingPropertyChangedDelegate? propertyChanged = null, BindingPropertyChangingDelegate? propertyChanging = null,
        CoerceValueDelegate? coerceValue = null, CreateDefaultValueDelegate? defaultValueCreator = null) =>
        new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

    public override string ToString() => $"{DeclaringType.Name}.{PropertyName}";
}

/// <summary>
/// An object whose values live in a store keyed by <see cref="BindableProperty"/>, so bindings, styles and
/// dynamic resources can set them and everything that listens hears about it.
/// </summary>
public partial class BindableObject : INotifyPropertyChanged
{
    public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
        typeof(BindableObject), propertyChanged: static (b, _, _) => b.BindingContextChangedCore());

    /// <summary>Where a stored value came from; a weaker source never overwrites a stronger one.</summary>
    internal enum ValueSource { Default, Inherited, Style, Local }

    private sealed class Slot
    {
        public object? Value;
        public ValueSource Source;
        public BindingExpression? Binding;
        public string? DynamicKey;
    }

    private readonly Dictionary<BindableProperty, Slot> slots = [];

    public event PropertyChangedEventHandler? PropertyChanged;
    public event PropertyChangingEventHandler? PropertyChanging;
    public event EventHandler? BindingContextChanged;

    public object? BindingContext
    {
        get => GetValue(BindingContextProperty);
        set => SetValue(BindingContextProperty, value);
    }

    public object? GetValue(BindableProperty property)
    {
        if (!slots.TryGetValue(property, out var slot))
        {
            if (property.DefaultValueCreator is null)
                return property.DefaultValue;
            slot = slots[property] = new Slot();
        }
        if (slot.Source != ValueSource.Default)
            return slot.Value;
        // A created default (a collection, say) is made once per object and kept.
        return property.DefaultValueCreator is null ? property.DefaultValue : slot.Value ??= property.DefaultValueCreator(this);
    }

    public void SetValue(BindableProperty property, object? value) => SetValueCore(property, value, ValueSource.Local);

    public bool IsSet(BindableProperty property) => slots.TryGetValue(property, out var slot) && slot.Source != ValueSource.Default;

    /// <summary>Forgets the value set here; BindingContext goes back to the one inherited from the parent.</summary>
    public void ClearValue(BindableProperty property)
    {
        if (!slots.TryGetValue(property, out var slot) || slot.Source == ValueSource.Default)
            return;
        var inherited = property == BindingContextProperty ? InheritedBindingContext() : null;
        slot.Source = ValueSource.Default;
        slot.DynamicKey = null;
        if (inherited is not null)
            SetValueCore(property, inherited, ValueSource.Inherited);
        else
            Store(property, slot, property.DefaultValueCreator?.Invoke(this) ?? property.DefaultValue, ValueSource.Default, writeBack: false);
    }

    public void SetBinding(BindableProperty targetProperty, BindingBase binding)
    {
        ArgumentNullException.ThrowIfNull(binding);
        RemoveBinding(targetProperty);
        var expression = new BindingExpression(this, targetProperty, binding);
        GetSlot(targetProperty).Binding = expression;
        expression.Apply();
    }

    public void RemoveBinding(BindableProperty property)
    {
        if (slots.TryGetValue(property, out var slot) && slot.Binding is { } old)
        {
            slot.Binding = null;
            old.Detach();
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected virtual void OnPropertyChanging([CallerMemberName] string? propertyName = null) =>
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

    protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>Hands a context down to an object that has none of its own (a child, a grid column, a web source).</summary>
    protected static void SetInheritedBindingContext(BindableObject bindable, object? value) => bindable.InheritBindingContext(value);

    internal void InheritBindingContext(object? value)
    {
        if (slots.TryGetValue(BindingContextProperty, out var slot) && slot.Binding is { } contextBinding)
        {
            contextBinding.Apply();     // a bound context reads the parent's context: read it again
            ContextUnchanged();
        }
        else if (!SetValueCore(BindingContextProperty, value, ValueSource.Inherited))
            ContextUnchanged();
    }

    /// <summary>The parent's context, for an object that has a parent.</summary>
    internal virtual object? InheritedBindingContext() => null;

    /// <summary>Called when the inherited context stayed the same; elements use it to refresh ancestor-relative bindings below.</summary>
    internal virtual void ContextUnchanged() { }

    /// <summary>Sets a value unless a stronger source already set it; returns whether the value changed.</summary>
    internal bool SetValueCore(BindableProperty property, object? value, ValueSource source, bool fromBinding = false, bool fromDynamicResource = false)
    {
        if (!ValueConverter.TryConvert(value, property.ReturnType, out var converted))
            throw new ArgumentException($"{value} ({value?.GetType().Name}) is not a valid value for {property}.", nameof(value));
        var slot = GetSlot(property);
        // Only four sources are ranked here. MAUI also gives triggers and visual states their own
        // places in this order.
        if (source < slot.Source)
            return false;
        if (source == ValueSource.Local && !fromDynamicResource)
            slot.DynamicKey = null;
        if (property.ValidateValue is { } validate && !validate(this, converted!))
            throw new ArgumentException($"{value} is not a valid value for {property}.", nameof(value));
        if (property.CoerceValue is { } coerce)
            converted = coerce(this, converted!);
        return Store(property, slot, converted, source, writeBack: !fromBinding);
    }

    private bool Store(BindableProperty property, Slot slot, object? value, ValueSource source, bool writeBack)
    {
        var old = slot.Source == ValueSource.Default && property.DefaultValueCreator is null ? property.DefaultValue : slot.Value;
        slot.Source = source;
        if (Equals(old, value))
        {
            slot.Value = value;
            return false;
        }
        property.PropertyChanging?.Invoke(this, old!, value!);
        OnPropertyChanging(property.PropertyName);
        slot.Value = value;
        OnPropertyChanged(property.PropertyName);
        // The source hears first, so change handlers (SelectedIndexChanged...) see the view model updated.
        if (writeBack)
            slot.Binding?.TargetChanged(value);
        property.PropertyChanged?.Invoke(this, old!, value!);
        return true;
    }

    private Slot GetSlot(BindableProperty property) =>
        slots.TryGetValue(property, out var slot) ? slot : slots[property] = new Slot { Value = property.DefaultValue };

    /// <summary>Runs when BindingContext changed: bindings read the new context first, then listeners hear of it.</summary>
    private void BindingContextChangedCore()
    {
        foreach (var (property, slot) in slots.ToList())
            if (property != BindingContextProperty && slot.Binding is { FollowsContext: true } binding)
                binding.Apply();
        OnBindingContextChanged();
        ContextChanged();
    }

    /// <summary>Elements hand the new context to their children here.</summary>
    internal virtual void ContextChanged() { }

    /// <summary>Reads again every binding whose source depends on where this object sits in the tree.</summary>
    internal void ReapplyTreeBindings()
    {
        foreach (var slot in slots.Values.ToList())
            if (slot.Binding is { DependsOnTree: true } binding)
                binding.Apply();
    }

    /// <summary>Stops every binding here from listening to its source (a list dropped this item view).</summary>
    internal void DetachBindings()
    {
        foreach (var slot in slots.Values)
            slot.Binding?.Detach();
    }

    internal void SetDynamicKey(BindableProperty property, string? key) => GetSlot(property).DynamicKey = key;

    internal IEnumerable<(BindableProperty Property, string Key)> DynamicKeys() =>
        slots.Where(s => s.Value.DynamicKey is not null).Select(s => (s.Key, s.Value.DynamicKey!)).ToList();

    /// <summary>Takes back values a style set, before another style is applied.</summary>
    internal void ClearStyleValues()
    {
        foreach (var (property, slot) in slots.ToList())
            if (slot.Source == ValueSource.Style)
                ClearValue(property);
    }
}
