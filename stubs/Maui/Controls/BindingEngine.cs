// Stand-in for MAUI Controls: the binding engine behind SetBinding. Not MAUI API (all internal): finds a
// binding's source, walks and watches its property path, pushes values to the target and writes them back.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;

namespace Microsoft.Maui.Controls;

/// <summary>One binding set on one property of one object.</summary>
internal sealed class BindingExpression
{
    private readonly BindableObject target;
    private readonly BindableProperty property;
    private readonly BindingBase binding;
    private readonly List<SourceProbe> probes;
    private bool applied;
    private bool writing;

    public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
    {
        this.target = target;
        this.property = property;
        this.binding = binding;
        probes = binding.Probes(target, property, SourceChanged).ToList();
    }

    private BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

    /// <summary>Reads the target's BindingContext (or an ancestor's), so it must be read again when that changes.</summary>
    public bool FollowsContext => probes.Any(p => p.FollowsContext);

    /// <summary>Depends on the target's ancestors, so it must be read again when the tree above it changes.</summary>
    public bool DependsOnTree => probes.Any(p => p.DependsOnTree);

    public void Apply()
    {
        foreach (var probe in probes)
            probe.Attach();
        if (Mode == BindingMode.OneWayToSource)
            TargetChanged(target.GetValue(property));
        else if (Mode != BindingMode.OneTime || !applied)
            Push();
        applied = true;
    }

    public void Detach()
    {
        foreach (var probe in probes)
            probe.Detach();
    }

    /// <summary>The target property was set (typed into, toggled, picked): hand the value to the source.</summary>
    public void TargetChanged(object? value)
    {
        if (Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource) || probes.Count != 1)
            return;
        writing = true;
        try
        {
            probes[0].TryWrite(type => binding.Back(value, type));
        }
        finally
        {
            writing = false;
        }
    }

    private void SourceChanged()
    {
        // While writing back, the source's own change notice must not overwrite what is being typed.
        if (!writing && Mode is not (BindingMode.OneTime or BindingMode.OneWayToSource))
            Push();
    }

    private void Push()
    {
        var value = binding.Produce(probes, property.ReturnType);
        if (value == BindableProperty.UnsetValue || !ValueConverter.TryConvert(value, property.ReturnType, out value))
            value = property.DefaultValueCreator is null ? property.DefaultValue : target.GetValue(property);
        target.SetValueCore(property, value, BindableObject.ValueSource.Local, fromBinding: true);
    }
}

/// <summary>Finds a binding's source object and watches the path on it.</summary>
internal sealed class SourceProbe(BindableObject? target, BindableProperty property, object? declaredSource, PathWatch watch,
    SourceProbe.Getter? getter)
{
    internal delegate bool Getter(object? source, out object? value);

    private object? source;
    private bool found;

    public bool FollowsContext => declaredSource is null or RelativeBindingSource;
    public bool DependsOnTree => declaredSource is RelativeBindingSource || (declaredSource is null && property == BindableObject.BindingContextProperty);

    public void Attach() => AttachCore(Resolve(out var resolved), resolved);

    public void AttachTo(object? explicitSource) => AttachCore(true, explicitSource);

    public void Detach() => watch.Attach(null);

    public bool TryRead(out object? value)
    {
        value = null;
        if (!found || source is null)
            return false;
        return getter is null ? watch.TryRead(source, out value) : getter(source, out value);
    }

    public bool TryWrite(Func<Type, object?> valueFor) => found && source is not null && watch.TryWrite(source, valueFor);

    private void AttachCore(bool isFound, object? resolved)
    {
        found = isFound;
        source = resolved;
        watch.Attach(isFound ? resolved : null);
    }

    private bool Resolve(out object? resolved)
    {
        resolved = null;
        switch (declaredSource)
        {
            case null:
                resolved = property == BindableObject.BindingContextProperty ? (target as Element)?.Parent?.BindingContext : target?.BindingContext;
                return true;
            case RelativeBindingSource { Mode: RelativeBindingSourceMode.Self }:
                resolved = target;
                return true;
            case RelativeBindingSource relative:
                var level = relative.AncestorLevel;
                for (var element = (target as Element)?.Parent; element is not null; element = element.Parent)
                {
                    var candidate = relative.Mode == RelativeBindingSourceMode.FindAncestor ? element : element.BindingContext;
                    if (relative.AncestorType?.IsInstanceOfType(candidate) == true && --level <= 0)
                    {
                        resolved = candidate;
                        return true;
                    }
                }
                return false;
            default:
                resolved = declaredSource;
                return true;
        }
    }
}

/// <summary>
/// Walks a property path ("Order.Customer.Name", or none for the source itself) and subscribes to
/// PropertyChanged of every object on it, re-walking when any link changes.
/// </summary>
internal sealed class PathWatch(string[] parts, bool anyChange, Action changed, bool writable = true)
{
    private static readonly ConcurrentDictionary<(Type, string), PropertyInfo?> Properties = new();
    private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions = [];
    private object? root;

    /// <summary>
    /// Each part is looked up as a plain property name, so an indexer step such as Items[0] finds
    /// no property and the walk stops there, unlike MAUI, whose binding paths accept indexers.
    /// </summary>
    public static string[] Split(string? path) =>
        string.IsNullOrWhiteSpace(path) || path.Trim() == Binding.SelfPath ? [] : path.Split('.', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    public void Attach(object? newRoot)
    {
        foreach (var (source, handler) in subscriptions)
            source.PropertyChanged -= handler;
        subscriptions.Clear();
        root = newRoot;
        var current = newRoot;
        for (var i = 0; current is not null; i++)
        {
            var name = i < parts.Length ? parts[i] : null;
            var any = anyChange && i == 0;
            if (current is INotifyPropertyChanged notifier && (name is not null || any))
            {
                PropertyChangedEventHandler handler = (_, e) =>
                {
                    if (any || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    {
                        Attach(root);
                        changed();
                    }
                };
                notifier.PropertyChanged += handler;
                subscriptions.Add((notifier, handler));
            }
            if (name is null || !TryStep(current, name, out current))
                break;
        }
    }

    public bool TryRead(object source, out object? value)
    {
        value = source;
        foreach (var part in parts)
            if (value is null || !TryStep(value, part, out value))
                return false;
        return true;
    }

    public bool TryWrite(object source, Func<Type, object?> valueFor)
    {
        if (!writable || parts.Length == 0)
            return false;
        object? owner = source;
        foreach (var part in parts[..^1])
            if (owner is null || !TryStep(owner, part, out owner))
                return false;
        if (owner is null || Find(owner.GetType(), parts[^1]) is not { CanWrite: true } property
            || !ValueConverter.TryConvert(valueFor(property.PropertyType), property.PropertyType, out var value))
            return false;
        if (!Equals(property.GetValue(owner), value))
            property.SetValue(owner, value);
        return true;
    }

    private static bool TryStep(object owner, string name, out object? value)
    {
        value = null;
        if (Find(owner.GetType(), name) is not { CanRead: true } property)
            return false;
        value = property.GetValue(owner);
        return true;
    }

    // Walks up the hierarchy itself so a property hidden with `new` resolves to the most derived one.
    private static PropertyInfo? Find(Type type, string name) => Properties.GetOrAdd((type, name), static key =>
    {
        for (var t = key.Item1; t is not null; t = t.BaseType)
            if (t.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } p && p.GetIndexParameters().Length == 0)
                return p;
        return null;
    });
}

/// <summary>
/// Reads which property getters a compiled lambda such as <c>vm => vm.Order?.Customer</c> calls, in order, from
/// its IL. The path is "pure" (can be written back) when the lambda does nothing but walk getters.
/// </summary>
internal static class GetterPath
{
    private static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes)
        .GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (OpCode)f.GetValue(null)!).ToDictionary(o => o.Value);

    // Loading the argument, null-conditional plumbing and returning: nothing that changes the value.
    private static readonly HashSet<OpCode> Plumbing =
    [
        OpCodes.Nop, OpCodes.Ldarg_0, OpCodes.Ldarg_1, OpCodes.Ldarg_S, OpCodes.Ldarg, OpCodes.Dup, OpCodes.Pop, OpCodes.Ldnull,
        OpCodes.Ret, OpCodes.Br, OpCodes.Br_S, OpCodes.Brtrue, OpCodes.Brtrue_S, OpCodes.Brfalse, OpCodes.Brfalse_S,
        OpCodes.Ldloca, OpCodes.Ldloca_S, OpCodes.Ldloc, OpCodes.Ldloc_S, OpCodes.Ldloc_0, OpCodes.Ldloc_1, OpCodes.Ldloc_2,
        OpCodes.Ldloc_3, OpCodes.Stloc, OpCodes.Stloc_S, OpCodes.Stloc_0, OpCodes.Stloc_1, OpCodes.Stloc_2, OpCodes.Stloc_3,
        OpCodes.Initobj, OpCodes.Box,
    ];

    public static (string[] Parts, bool Pure) Of(Delegate getter)
    {
        var method = getter.Method;
        var il = method.GetMethodBody()?.GetILAsByteArray();
        if (il is null)
            return ([], false);
        var names = new List<string>();
        var pure = true;
        for (var i = 0; i < il.Length;)
        {
            var code = il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i];
            i += il[i] == 0xFE ? 2 : 1;
            if (!OpCodesByValue.TryGetValue(code, out var op))
                return (names.ToArray(), false);
            if (op == OpCodes.Call || op == OpCodes.Callvirt || op == OpCodes.Newobj)
            {
                var callee = Resolve(method, BitConverter.ToInt32(il, i));
                var onNullable = callee?.DeclaringType is { } declaring && Nullable.GetUnderlyingType(declaring) is not null;
                if (callee is MethodInfo { IsSpecialName: true, IsStatic: false } m && m.Name.StartsWith("get_") && m.GetParameters().Length == 0 && !onNullable)
                    names.Add(m.Name[4..]);
                else if (!onNullable)
                    pure = false;
            }
            else if (!Plumbing.Contains(op))
                pure = false;
            i += op.OperandType switch
            {
                OperandType.InlineNone => 0,
                OperandType.ShortInlineBrTarget or OperandType.ShortInlineI or OperandType.ShortInlineVar => 1,
                OperandType.InlineVar => 2,
                OperandType.InlineI8 or OperandType.InlineR => 8,
                OperandType.InlineSwitch => 4 + 4 * BitConverter.ToInt32(il, i),
                _ => 4,
            };
        }
        return (names.ToArray(), pure);
    }

    private static MethodBase? Resolve(MethodInfo method, int token)
    {
        try
        {
            return method.Module.ResolveMethod(token, method.DeclaringType?.GetGenericArguments(), method.IsGenericMethod ? method.GetGenericArguments() : null);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}

/// <summary>Converts a value to a property's type the way bindings and XAML-set values need: numbers, text, enums, implicit operators.</summary>
internal static class ValueConverter
{
    public static bool TryConvert(object? value, Type type, out object? result)
    {
        result = value;
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (value is null || value == BindableProperty.UnsetValue)
        {
            result = type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            return true;
        }
        if (type.IsInstanceOfType(value))
            return true;
        if (target != type && value is string { Length: 0 })
        {
            result = null;
            return true;
        }
        try
        {
            if (target == typeof(string))
                result = System.Convert.ToString(value, CultureInfo.CurrentCulture);
            else if (target.IsEnum)
                result = value is string text ? Enum.Parse(target, text, ignoreCase: true) : Enum.ToObject(target, value);
            else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                result = System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            else if (Implicit(value, target) is { } converted)
                result = converted;
            else if (TypeDescriptor.GetConverter(target) is { } converter && converter.CanConvertFrom(value.GetType()))
                result = converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            else
                return false;
            return result is not null || !target.IsValueType;
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException or NotSupportedException)
        {
            result = null;
            return false;
        }
    }

    // Thickness from a number, Brush from a Color, ImageSource from a file name...
    private static object? Implicit(object value, Type target)
    {
        foreach (var op in target.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)))
        {
            if (op.Name != "op_Implicit" || op.ReturnType != target || op.GetParameters() is not [var parameter])
                continue;
            if (parameter.ParameterType.IsInstanceOfType(value))
                return op.Invoke(null, [value]);
            if (value is IConvertible && parameter.ParameterType.IsPrimitive)
                return op.Invoke(null, [System.Convert.ChangeType(value, parameter.ParameterType, CultureInfo.CurrentCulture)]);
        }
        return null;
    }
}
