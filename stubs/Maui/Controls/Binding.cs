// Stand-in for MAUI Controls: bindings (Binding, typed lambda bindings, MultiBinding, RelativeBindingSource),
// converters and the SetBinding extensions. A binding reads its source along a property path, listens to
// INotifyPropertyChanged on every object of the path, and writes back for two-way properties.
using System.Globalization;

namespace Microsoft.Maui.Controls;

public interface IValueConverter
{
    object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
    object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
}

public interface IMultiValueConverter
{
    object? Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture);
    object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture);
}

public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

/// <summary>A source found from the bound object's place in the tree rather than given outright.</summary>
public sealed class RelativeBindingSource(RelativeBindingSourceMode mode, Type? ancestorType = null, int ancestorLevel = 1)
{
    public static RelativeBindingSource Self { get; } = new(RelativeBindingSourceMode.Self);
    public RelativeBindingSourceMode Mode { get; } = mode;
    public Type? AncestorType { get; } = ancestorType;
    public int AncestorLevel { get; } = ancestorLevel;
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string? StringFormat { get; set; }
    public object? FallbackValue { get; set; }
    public object? TargetNullValue { get; set; }

    /// <summary>A binding read by a getter such as <c>static (VM vm) => vm.Title</c>.</summary>
    public static BindingBase Create<TSource, TProperty>(Func<TSource, TProperty> getter, BindingMode mode = BindingMode.Default,
        IValueConverter? converter = null, object? converterParameter = null, string? stringFormat = null, object? source = null,
        object? fallbackValue = null, object? targetNullValue = null) =>
        new TypedBinding<TSource, TProperty>(getter)
        {
            Mode = mode, Converter = converter, ConverterParameter = converterParameter, StringFormat = stringFormat,
            Source = source, FallbackValue = fallbackValue, TargetNullValue = targetNullValue,
        };

    /// <summary>One watcher per source this binding reads (a MultiBinding has several).</summary>
    internal abstract IEnumerable<SourceProbe> Probes(BindableObject? target, BindableProperty property, Action changed);

    /// <summary>Turns what the probes read into the value the target gets.</summary>
    internal abstract object? Produce(IReadOnlyList<SourceProbe> probes, Type targetType);

    /// <summary>Turns a target value into what the source property takes (two-way bindings).</summary>
    internal virtual object? Back(object? value, Type sourceType) => value;

    /// <summary>Reads this binding once against an item (a picker's display text).</summary>
    internal object? EvaluateOn(object? item)
    {
        var probes = Probes(null, BindableObject.BindingContextProperty, static () => { }).ToList();
        foreach (var probe in probes)
            probe.AttachTo(item);
        var value = Produce(probes, typeof(string));
        foreach (var probe in probes)
            probe.Detach();
        return value;
    }

    /// <summary>Converter, then TargetNullValue, then StringFormat, as a single-source binding applies them.</summary>
    private protected object? Convert(IValueConverter? converter, object? parameter, object? value, Type targetType)
    {
        if (converter is not null)
            value = converter.Convert(value, targetType, parameter, CultureInfo.CurrentUICulture);
        if (value is null && TargetNullValue is not null)
            value = TargetNullValue;
        return StringFormat is not null && (targetType == typeof(string) || targetType == typeof(object))
            ? string.Format(CultureInfo.CurrentCulture, StringFormat, value)
            : value;
    }

    private protected object? Read(SourceProbe probe, IValueConverter? converter, object? parameter, Type targetType) =>
        probe.TryRead(out var value) ? Convert(converter, parameter, value, targetType) : FallbackValue ?? BindableProperty.UnsetValue;

    private protected static object? Back(IValueConverter? converter, object? parameter, object? value, Type sourceType) =>
        converter is null ? value : converter.ConvertBack(value, sourceType, parameter, CultureInfo.CurrentUICulture);
}

public sealed class Binding : BindingBase
{
    public const string SelfPath = ".";

    public Binding() { }

    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter? converter = null,
        object? converterParameter = null, string? stringFormat = null, object? source = null)
    {
        // This stub stores the path unchecked, unlike MAUI, whose constructor throws for a null or
        // blank path.
        Path = path;
        Mode = mode;
        Converter = converter;
        ConverterParameter = converterParameter;
        StringFormat = stringFormat;
        Source = source;
    }

    public string Path { get; set; } = SelfPath;
    public object? Source { get; set; }
    public IValueConverter? Converter { get; set; }
    public object? ConverterParameter { get; set; }

    internal override IEnumerable<SourceProbe> Probes(BindableObject? target, BindableProperty property, Action changed) =>
        [new SourceProbe(target, property, Source, new PathWatch(PathWatch.Split(Path), anyChange: false, changed), null)];

    internal override object? Produce(IReadOnlyList<SourceProbe> probes, Type targetType) => Read(probes[0], Converter, ConverterParameter, targetType);

    internal override object? Back(object? value, Type sourceType) => Back(Converter, ConverterParameter, value, sourceType);
}

/// <summary>A binding read by a compiled getter; its path (for listening and writing back) is read from the getter's IL.</summary>
internal sealed class TypedBinding<TSource, TProperty>(Func<TSource, TProperty> getter) : BindingBase
{
    private readonly (string[] Parts, bool Pure) path = GetterPath.Of(getter);

    public object? Source { get; init; }
    public IValueConverter? Converter { get; init; }
    public object? ConverterParameter { get; init; }

    internal override IEnumerable<SourceProbe> Probes(BindableObject? target, BindableProperty property, Action changed) =>
        [new SourceProbe(target, property, Source, new PathWatch(path.Parts, anyChange: !path.Pure || path.Parts.Length == 0, changed, writable: path.Pure), TryGet)];

    internal override object? Produce(IReadOnlyList<SourceProbe> probes, Type targetType) => Read(probes[0], Converter, ConverterParameter, targetType);

    internal override object? Back(object? value, Type sourceType) => Back(Converter, ConverterParameter, value, sourceType);

    private bool TryGet(object? source, out object? value)
    {
        value = null;
        if (source is not TSource typed)
            return false;
        try
        {
            value = getter(typed);
            return true;
        }
        catch (NullReferenceException)
        {
            return false;   // vm => vm.Selected.Name while Selected is null: not there yet
        }
    }
}

[ContentProperty(nameof(Bindings))]
public sealed class MultiBinding : BindingBase
{
    public IList<BindingBase> Bindings { get; set; } = [];
    public IMultiValueConverter? Converter { get; set; }
    public object? ConverterParameter { get; set; }

    internal override IEnumerable<SourceProbe> Probes(BindableObject? target, BindableProperty property, Action changed) =>
        Bindings.SelectMany(b => b.Probes(target, property, changed)).ToList();

    internal override object? Produce(IReadOnlyList<SourceProbe> probes, Type targetType)
    {
        var values = Bindings.Select((b, i) => b.Produce([probes[i]], typeof(object)) is var v && v == BindableProperty.UnsetValue ? null : v).ToArray();
        if (Converter is not null)
            return Converter.Convert(values, targetType, ConverterParameter, CultureInfo.CurrentUICulture);
        return StringFormat is null ? FallbackValue ?? BindableProperty.UnsetValue : string.Format(CultureInfo.CurrentCulture, StringFormat, values);
    }
}

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
        BindingMode mode = BindingMode.Default, IValueConverter? converter = null, string? stringFormat = null) =>
        self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

    public static void SetBinding<TSource, TProperty>(this BindableObject self, BindableProperty targetProperty,
        Func<TSource, TProperty> getter, BindingMode mode = BindingMode.Default, IValueConverter? converter = null,
        object? converterParameter = null, string? stringFormat = null, object? source = null, object? fallbackValue = null,
        object? targetNullValue = null) =>
        self.SetBinding(targetProperty, BindingBase.Create(getter, mode, converter, converterParameter, stringFormat, source, fallbackValue, targetNullValue));
}
