// Stand-in for MAUI: Routing, QueryPropertyAttribute and IQueryAttributable (Microsoft.Maui.Controls): the
// routes pages are pushed by, and how a route's query and parameters reach the page and its BindingContext.
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Maui.StandIn;

namespace Microsoft.Maui.Controls;

public static class Routing
{
    private static readonly Dictionary<string, Type> routes = new(StringComparer.Ordinal);
    private static readonly ConditionalWeakTable<Page, string> pageRoutes = [];

    /// <summary>Lets GoToAsync push a new <paramref name="type"/> page for <paramref name="route"/> (which may hold '/').</summary>
    public static void RegisterRoute(string route, Type type)
    {
        if (string.IsNullOrWhiteSpace(route)) throw new ArgumentException("A route cannot be empty.", nameof(route));
        if (!typeof(Page).IsAssignableFrom(type)) throw new ArgumentException($"{type.Name} is not a page.", nameof(type));
        lock (routes) routes[route.Trim('/')] = type;
    }

    internal static bool IsRegistered(string route)
    {
        lock (routes) return routes.ContainsKey(route);
    }

    /// <summary>A fresh page for a registered route, made through the app's services.</summary>
    internal static Page CreatePage(string route)
    {
        Type type;
        lock (routes) type = routes[route];
        var page = (Page)AppServices.Create(type);
        pageRoutes.AddOrUpdate(page, route);
        return page;
    }

    /// <summary>The route a page was pushed by, or its type's name when it was pushed as a page.</summary>
    internal static string RouteOf(Page page) => pageRoutes.TryGetValue(page, out var route) ? route : page.GetType().Name;
}

/// <summary>Sets <see cref="Name"/> from the navigation parameter <see cref="QueryId"/>.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class QueryPropertyAttribute(string name, string queryId) : Attribute
{
    public string Name { get; } = name;

    public string QueryId { get; } = queryId;
}

public interface IQueryAttributable
{
    void ApplyQueryAttributes(IDictionary<string, object> query);
}

/// <summary>Reads a route's query string and hands navigation parameters to pages and view models.</summary>
internal static class ShellQuery
{
    /// <summary>Splits `path?k=v&amp;k2=v2` into the path and its URL-decoded parameters.</summary>
    public static (string Path, Dictionary<string, object> Query) Split(string location)
    {
        var query = new Dictionary<string, object>(StringComparer.Ordinal);
        var mark = location.IndexOf('?');
        if (mark < 0) return (location, query);
        foreach (var pair in location[(mark + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = pair.IndexOf('=');
            var key = Uri.UnescapeDataString(eq < 0 ? pair : pair[..eq]);
            query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair[(eq + 1)..]);
        }
        return (location[..mark], query);
    }

    /// <summary>Applies the parameters to the page, then to its BindingContext, as Shell does.</summary>
    public static void Apply(Page page, IDictionary<string, object> query)
    {
        if (query.Count == 0) return;
        ApplyTo(page, query);
        if (page.BindingContext is { } context && !ReferenceEquals(context, page)) ApplyTo(context, query);
    }

    private static void ApplyTo(object target, IDictionary<string, object> query)
    {
        foreach (var attribute in target.GetType().GetCustomAttributes<QueryPropertyAttribute>(true))
        {
            if (!query.TryGetValue(attribute.QueryId, out var value)) continue;
            var property = target.GetType().GetProperty(attribute.Name,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException($"{target.GetType().Name} has no property {attribute.Name}.");
            property.SetValue(target, Convert(value, property.PropertyType));
        }
        if (target is IQueryAttributable attributable) attributable.ApplyQueryAttributes(new Dictionary<string, object>(query));
    }

    /// <summary>Objects pass as they are; strings from a query are parsed into the property's type.</summary>
    private static object? Convert(object? value, Type type)
    {
        if (value is null || type.IsInstanceOfType(value)) return value;
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (value is string text)
        {
            if (text.Length == 0 && (target != type || !type.IsValueType)) return null;
            return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
        }
        if (target.IsEnum) return Enum.ToObject(target, value);
        return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
    }
}
