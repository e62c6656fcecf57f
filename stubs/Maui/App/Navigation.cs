// Stand-in for MAUI: INavigation and the navigation event args (Microsoft.Maui.Controls), with the page stacks
// behind them: a Shell's current section stack, a window's stack for a non-Shell root, and the modal stacks.
namespace Microsoft.Maui.Controls;

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }

    IReadOnlyList<Page> ModalStack { get; }

    Task PushAsync(Page page);

    Task<Page?> PopAsync();

    Task PopToRootAsync();

    Task PushModalAsync(Page page);

    Task<Page?> PopModalAsync();
}

public sealed class NavigatedToEventArgs(Page? previousPage) : EventArgs
{
    public Page? PreviousPage { get; } = previousPage;
}

public sealed class NavigatedFromEventArgs(Page? destinationPage) : EventArgs
{
    public Page? DestinationPage { get; } = destinationPage;
}

/// <summary>A root page with pages pushed over it and modal pages over those; the top one is on screen.</summary>
internal abstract class StackNavigation : INavigation
{
    internal readonly List<Page> Modals = [];

    internal abstract Page? Root { get; }

    /// <summary>Pages pushed over the root of the current stack.</summary>
    internal abstract List<Page> Pushed { get; }

    internal abstract Element PushParent { get; }

    internal abstract Element ModalParent { get; }

    /// <summary>True while the stack is shown, so page changes raise the lifecycle calls.</summary>
    internal abstract bool OnScreen { get; }

    internal Page? Top => Modals.Count > 0 ? Modals[^1] : Pushed.Count > 0 ? Pushed[^1] : Root;

    public IReadOnlyList<Page> NavigationStack => Root is { } root ? [root, .. Pushed] : [.. Pushed];

    public IReadOnlyList<Page> ModalStack => [.. Modals];

    public Task PushAsync(Page page)
    {
        Change(() =>
        {
            page.Parent = PushParent;
            Pushed.Add(page);
        });
        return Task.CompletedTask;
    }

    public Task<Page?> PopAsync()
    {
        if (Pushed.Count == 0) return Task.FromResult<Page?>(null);
        var page = Pushed[^1];
        Change(() => Pushed.RemoveAt(Pushed.Count - 1));
        return Task.FromResult<Page?>(page);
    }

    public Task PopToRootAsync()
    {
        Change(Pushed.Clear);
        return Task.CompletedTask;
    }

    public Task PushModalAsync(Page page)
    {
        Change(() =>
        {
            page.Parent = ModalParent;
            Modals.Add(page);
        });
        return Task.CompletedTask;
    }

    public Task<Page?> PopModalAsync()
    {
        if (Modals.Count == 0) return Task.FromResult<Page?>(null);
        var page = Modals[^1];
        Change(() => Modals.RemoveAt(Modals.Count - 1));
        return Task.FromResult<Page?>(page);
    }

    /// <summary>Makes a change to the stacks, then tells the page that left and the page now on top.</summary>
    internal void Change(Action change)
    {
        var from = OnScreen ? Top : null;
        change();
        if (OnScreen) Page.Switch(from, Top);
    }
}

/// <summary>The stack of a window whose page is not a Shell.</summary>
internal sealed class WindowNavigation(Window window) : StackNavigation
{
    private readonly List<Page> pushed = [];

    internal override Page? Root => window.Page;

    internal override List<Page> Pushed => pushed;

    internal override Element PushParent => window;

    internal override Element ModalParent => window;

    internal override bool OnScreen => window.IsActivated;
}

/// <summary>The stack of a page that is in no window yet.</summary>
internal sealed class DetachedNavigation(Page page) : StackNavigation
{
    private readonly List<Page> pushed = [];

    internal override Page? Root => page;

    internal override List<Page> Pushed => pushed;

    internal override Element PushParent => page;

    internal override Element ModalParent => page;

    internal override bool OnScreen => false;
}
