// Stand-in for MAUI Controls (Microsoft.Maui.Controls.Internals): name scopes, where x:Name and C#-built pages
// register their named elements so FindByName can find them.
namespace Microsoft.Maui.Controls.Internals;

public interface INameScope
{
    object? FindByName(string name);
    void RegisterName(string name, object scopedElement);
    void UnregisterName(string name);
}

public class NameScope : INameScope
{
    public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope));

    private readonly Dictionary<string, object> names = [];

    public static INameScope? GetNameScope(BindableObject bindable) => (INameScope?)bindable.GetValue(NameScopeProperty);
    public static void SetNameScope(BindableObject bindable, INameScope? value) => bindable.SetValue(NameScopeProperty, value);

    public object? FindByName(string name) => names.GetValueOrDefault(name);

    public void RegisterName(string name, object scopedElement)
    {
        if (!names.TryAdd(name, scopedElement))
            throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope.", nameof(name));
    }

    public void UnregisterName(string name) => names.Remove(name);
}
