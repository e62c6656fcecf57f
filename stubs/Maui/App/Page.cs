// Stand-in for MAUI: the app-model members of Page (Microsoft.Maui.Controls): lifecycle virtuals, Navigation,
// the back button, and the dialogs, which the headless device shows and its user answers (Maui.StandIn.Headless).
using Maui.StandIn;

namespace Microsoft.Maui.Controls;

public partial class Page
{
    private DetachedNavigation? detached;

    /// <summary>True between the page's OnAppearing and OnDisappearing.</summary>
    internal bool HasAppeared { get; private set; }

    /// <summary>The stack this page is on: its Shell's, its window's, or its own while it is in neither.</summary>
    public INavigation Navigation => FindNavigation();

    internal StackNavigation FindNavigation()
    {
        for (Element? e = this; e is not null; e = e.Parent)
        {
            if (e is Shell shell) return shell.Stack;
            if (e is Window window) return window.Stack;
        }
        return detached ??= new DetachedNavigation(this);
    }

    protected virtual void OnAppearing()
    {
    }

    protected virtual void OnDisappearing()
    {
    }

    protected virtual void OnNavigatedTo(NavigatedToEventArgs args)
    {
    }

    protected virtual void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
    }

    /// <summary>True when the page handled the back button itself.</summary>
    protected virtual bool OnBackButtonPressed() => false;

    public bool SendBackButtonPressed() => OnBackButtonPressed();

    internal virtual void SendAppearing()
    {
        if (HasAppeared) return;
        HasAppeared = true;
        OnAppearing();
    }

    internal virtual void SendDisappearing()
    {
        if (!HasAppeared) return;
        HasAppeared = false;
        OnDisappearing();
    }

    /// <summary>The page on screen changes: the old one disappears, the new one appears, then both hear of it.</summary>
    internal static void Switch(Page? from, Page? to)
    {
        if (ReferenceEquals(from, to)) return;
        from?.SendDisappearing();
        to?.SendAppearing();
        from?.OnNavigatedFrom(new NavigatedFromEventArgs(to));
        to?.OnNavigatedTo(new NavigatedToEventArgs(from));
    }

    public Task DisplayAlert(string? title, string? message, string cancel) => DisplayAlertAsync(title, message, cancel);

    public Task<bool> DisplayAlert(string? title, string? message, string? accept, string cancel) =>
        DisplayAlertAsync(title, message, accept, cancel);

    public Task DisplayAlertAsync(string? title, string? message, string cancel) =>
        Headless.Ask(new Dialog { Kind = "alert", Title = title, Message = message, Buttons = [cancel] });

    /// <summary>True when the user chose the accept button.</summary>
    public async Task<bool> DisplayAlertAsync(string? title, string? message, string? accept, string cancel)
    {
        string[] buttons = accept is null ? [cancel] : [accept, cancel];
        var answer = await Headless.Ask(new Dialog { Kind = "alert", Title = title, Message = message, Buttons = buttons });
        return accept is not null && answer == accept;
    }

    public Task<string> DisplayActionSheet(string? title, string? cancel, string? destruction, params string[] buttons) =>
        DisplayActionSheetAsync(title, cancel, destruction, buttons);

    /// <summary>The chosen button's text; the cancel text (or null) when dismissed.</summary>
    public async Task<string> DisplayActionSheetAsync(string? title, string? cancel, string? destruction, params string[] buttons)
    {
        var offered = buttons.Where(b => b is not null).ToList();
        if (destruction is not null) offered.Add(destruction);
        if (cancel is not null) offered.Add(cancel);
        var answer = await Headless.Ask(new Dialog { Kind = "sheet", Title = title, Buttons = offered });
        return (answer ?? cancel)!;
    }

    /// <summary>The text entered (cut to maxLength), or null when cancelled.</summary>
    public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
        string? placeholder = null, int maxLength = -1, Keyboard? keyboard = default, string initialValue = "")
    {
        var answer = await Headless.Ask(new Dialog
        {
            Kind = "prompt",
            Title = title,
            Message = message,
            Buttons = [accept, cancel],
            Placeholder = placeholder,
            InitialValue = initialValue,
        });
        if (answer is not null && maxLength >= 0 && answer.Length > maxLength) answer = answer[..maxLength];
        return answer!;
    }
}
