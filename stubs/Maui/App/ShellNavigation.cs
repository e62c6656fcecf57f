// Stand-in for MAUI: Shell.GoToAsync (Microsoft.Maui.Controls). `//route` shows the Shell content with that route
// and clears its stack; `route` (or `a/b`) pushes registered routes; `..` pops; the query string and the
// parameter dictionary go to the page shown and its BindingContext.
using Maui.StandIn;

namespace Microsoft.Maui.Controls;

public partial class Shell
{
    public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true, null);

    public Task GoToAsync(ShellNavigationState state, bool animate) => GoToAsync(state, animate, null);

    public Task GoToAsync(ShellNavigationState state, IDictionary<string, object> parameters) =>
        GoToAsync(state, true, parameters);

    /// <summary>Navigates on the UI thread; fails with ArgumentException for a route the Shell cannot place.</summary>
    public Task GoToAsync(ShellNavigationState state, bool animate, IDictionary<string, object>? parameters) =>
        UiThread.InvokeAsync(() => Navigate(state.Text, parameters));

    private void Navigate(string location, IDictionary<string, object>? parameters)
    {
        var (path, query) = ShellQuery.Split(location);
        foreach (var (key, value) in parameters ?? new Dictionary<string, object>()) query[key] = value;

        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (path.StartsWith("//", StringComparison.Ordinal))
        {
            GoAbsolute(segments, query, location);
            return;
        }

        var pops = segments.TakeWhile(s => s == "..").Count();
        var rest = segments[pops..];
        if (!TryCreatePages(rest, out var pages))
        {
            // A route naming a Shell element rather than a registered page switches to it, as `//route` would.
            if (pops == 0 && rest.Length > 0) GoAbsolute(rest, query, location);
            else throw Unplaceable(location);
            return;
        }

        Stack.Change(() =>
        {
            for (var i = 0; i < pops; i++)
            {
                if (Stack.Modals.Count > 0) Stack.Modals.RemoveAt(Stack.Modals.Count - 1);
                else if (Stack.Pushed.Count > 0) Stack.Pushed.RemoveAt(Stack.Pushed.Count - 1);
            }
            Push(pages);
            if (Stack.Top is { } top) ShellQuery.Apply(top, query);
        });
    }

    private void GoAbsolute(string[] segments, Dictionary<string, object> query, string location)
    {
        var (content, used) = Find(segments);
        if (content is null || !TryCreatePages(segments[used..], out var pages)) throw Unplaceable(location);
        content.GetOrCreatePage();  // a page that cannot be made fails the navigation before anything moves

        Stack.Change(() =>
        {
            Stack.Modals.Clear();
            Select(content);
            Stack.Pushed.Clear();
            Push(pages);
            if (Stack.Top is { } top) ShellQuery.Apply(top, query);
        });
    }

    private void Push(List<Page> pages)
    {
        foreach (var page in pages)
        {
            page.Parent = Stack.PushParent;
            Stack.Pushed.Add(page);
        }
    }

    /// <summary>
    /// Finds the content a route starts at: the first segment names an item, section or content anywhere in
    /// the Shell; the following segments may name the section and content below it.
    /// </summary>
    private (ShellContent? Content, int Used) Find(string[] segments)
    {
        if (segments.Length == 0) return (null, 0);
        var first = segments[0];
        foreach (var item in Items.Where(i => i is not MenuShellItem))
        {
            if (item.Route == first) return Below(item, segments, 1);
            foreach (var section in item.Items)
            {
                if (section.Route == first) return Below(section, segments, 1);
                foreach (var content in section.Items)
                {
                    if (content.Route == first) return (content, 1);
                }
            }
        }
        return (null, 0);
    }

    private static (ShellContent? Content, int Used) Below(ShellItem item, string[] segments, int used)
    {
        var section = used < segments.Length ? item.Items.FirstOrDefault(s => s.Route == segments[used]) : null;
        if (section is not null) used++;
        section ??= item.CurrentItem;
        return section is null ? (null, 0) : Below(section, segments, used);
    }

    private static (ShellContent? Content, int Used) Below(ShellSection section, string[] segments, int used)
    {
        var content = used < segments.Length ? section.Items.FirstOrDefault(c => c.Route == segments[used]) : null;
        if (content is not null) used++;
        content ??= section.CurrentItem;
        return (content, used);
    }

    /// <summary>New pages for registered routes, taking the longest registered route at each step (`quotes/detail`).</summary>
    private static bool TryCreatePages(string[] segments, out List<Page> pages)
    {
        var routes = new List<string>();
        for (var i = 0; i < segments.Length;)
        {
            var end = segments.Length;
            while (end > i && !Routing.IsRegistered(string.Join('/', segments[i..end]))) end--;
            if (end == i)
            {
                pages = [];
                return false;
            }
            routes.Add(string.Join('/', segments[i..end]));
            i = end;
        }
        pages = routes.Select(Routing.CreatePage).ToList();
        return true;
    }

    private static ArgumentException Unplaceable(string location) =>
        new($"unable to figure out route for: {location}", "uri");
}
