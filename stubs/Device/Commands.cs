// The headless device, standing in for a phone's touch screen, back button, flyout and sensors: the commands
// its user types. Screen work runs on the UI thread; nothing on screen matching is a CommandException.
using System.Globalization;
using System.Text.RegularExpressions;
using Maui.StandIn;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;

namespace SalesPortal.Device;

/// <summary>A command the device cannot carry out (unknown, or nothing on screen matches): one line for the user.</summary>
internal sealed class CommandException(string message) : Exception(message);

internal static partial class Commands
{
    private const string Usage =
        "tap TEXT [N] | type FIELD[#N] TEXT | pick FIELD[#N] ITEM | answer [TEXT] | go ROUTE | back | menu [ITEM] | gps LAT LON | offline | online | photo FILE | quit";

    private const StringComparison AnyCase = StringComparison.OrdinalIgnoreCase;

    /// <summary>Runs one command line; returns what the device has to say above the screen, if anything.</summary>
    public static async Task<string?> RunAsync(string line)
    {
        var space = line.IndexOf(' ');
        var verb = space < 0 ? line : line[..space];
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();
        switch (verb.ToLowerInvariant())
        {
            case "tap": return await UiThread.InvokeAsync<string?>(() => Tap(Need(rest, "tap TEXT [N]")));
            case "type": return await UiThread.InvokeAsync<string?>(() => Type(Need(rest, "type FIELD TEXT")));
            case "pick": return await UiThread.InvokeAsync<string?>(() => Pick(Need(rest, "pick FIELD ITEM")));
            case "answer": return await UiThread.InvokeAsync<string?>(() => Answer(rest));
            case "go": return await Go(Need(rest, "go ROUTE"));
            case "back": return await Phone.BackAsync() ? null : "(nothing took the back button: a phone would leave the app)";
            case "menu": return await Menu(rest);
            case "gps":
                var at = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (at.Length != 2 || !double.TryParse(at[0], CultureInfo.InvariantCulture, out var lat)
                    || !double.TryParse(at[1], CultureInfo.InvariantCulture, out var lon))
                    throw new CommandException("usage: gps LAT LON (e.g. gps 12.9716 77.5946)");
                // Every fix set here reports an accuracy of 10 (metres, as Location.Accuracy
                // counts it). A phone's Geolocation gives an accuracy that changes with each
                // reading.
                Headless.Gps = new Location(lat, lon) { Accuracy = 10 };
                return $"(gps: {lat.ToString(CultureInfo.InvariantCulture)}, {lon.ToString(CultureInfo.InvariantCulture)})";
            case "offline": Headless.Online = false; return "(offline)";
            case "online": Headless.Online = true; return "(online)";
            case "photo":
                if (!File.Exists(Need(rest, "photo FILE"))) throw new CommandException($"no file {rest}");
                // The file is fixed before any photo is asked for. A phone's MediaPicker opens the
                // camera or gallery for the user to choose.
                Headless.Photo = Path.GetFullPath(rest);
                return $"(the next photo taken or picked is {Headless.Photo})";
            default: throw new CommandException($"unknown command '{verb}'; commands: {Usage}");
        }
    }

    private static string Need(string rest, string usage) => rest.Length > 0 ? rest : throw new CommandException("usage: " + usage);

    /// <summary>The Nth tappable view whose text matches, innermost first (a button inside a tappable row).</summary>
    private static string? Tap(string rest)
    {
        var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var nth = 1;
        if (words.Length > 1 && int.TryParse(words[^1], out var n) && n > 0)
        {
            nth = n;
            rest = string.Join(' ', words[..^1]);
        }
        var candidates = Everything().Where(Tappable).Select(v => (View: v, Texts: Screen.Texts(v))).ToList();
        var matches = Best(candidates, c => c.Texts.Contains(rest), c => string.Join(' ', c.Texts).Contains(rest, AnyCase));
        matches = matches.Where(m => !matches.Any(o => o.View != m.View && IsBelow(o.View, m.View))).ToList();
        if (matches.Count < nth)
            throw new CommandException(matches.Count == 0 ? $"nothing to tap shows '{rest}'" : $"only {matches.Count} tappable '{rest}' on screen");
        var view = matches[nth - 1].View;
        // A disabled view makes the command fail with a message. A phone would take the touch and
        // do nothing.
        if (!view.IsEnabled) throw new CommandException($"'{rest}' is disabled");
        switch (view)
        {
            case Button button: button.SendClicked(); break;
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
            case CheckBox box: box.IsChecked = !box.IsChecked; break;
            case View tapped when HasTap(tapped): tapped.Tap(); break;
            default: ((SelectableItemsView)view.Parent!).Select(view.BindingContext); break;
        }
        return null;
    }

    private static bool Tappable(VisualElement view) =>
        view is Button or Switch or CheckBox
        || view is View v && HasTap(v)
        || view.Parent is SelectableItemsView { SelectionMode: not SelectionMode.None } list && list.RealizedItems().Contains(view);

    private static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    private static bool IsBelow(Element inner, Element outer)
    {
        for (var e = inner.Parent; e is not null; e = e.Parent)
            if (e == outer) return true;
        return false;
    }

    private static string? Type(string rest)
    {
        var (view, text) = Field(rest, v => v is InputView or DatePicker, (_, _) => true)
            ?? throw new CommandException($"no field to type in matches '{rest}'");
        if (!view.IsEnabled || view is InputView { IsReadOnly: true }) throw new CommandException("that field is read-only");
        if (view is DatePicker date)
            date.Date = DateTime.TryParse(text, CultureInfo.InvariantCulture, out var day) ? day : throw new CommandException($"not a date: {text}");
        else
            ((InputView)view).Text = text;
        return null;
    }

    private static string? Pick(string rest)
    {
        var found = Field(rest, v => v is Picker, (v, item) => ItemIndex((Picker)v, item) >= 0);
        if (found is null)
        {
            var picker = Field(rest, v => v is Picker, (_, _) => true)?.View as Picker
                ?? throw new CommandException($"no picker matches '{rest}'");
            throw new CommandException($"{picker.Title ?? "the picker"} offers: {string.Join(" | ", picker.Items)}");
        }
        var (view, text) = found.Value;
        if (!view.IsEnabled) throw new CommandException("that picker is disabled");
        ((Picker)view).SelectedIndex = ItemIndex((Picker)view, text);
        return null;
    }

    private static int ItemIndex(Picker picker, string text)
    {
        var items = picker.Items.ToList();
        var at = items.FindIndex(i => i.Equals(text, AnyCase));
        return at >= 0 || text.Length == 0 ? at : items.FindIndex(i => i.Contains(text, AnyCase));
    }

    /// <summary>
    /// Splits "FIELD TEXT" at the field: named by its placeholder or picker title, its x:Name, or a label shown
    /// before it (since the previous field); exact names first, then contained in a placeholder, then starting a
    /// label, then in a label, longest field name first. "FIELD#N" is the Nth field the name fits, for rows that
    /// repeat a placeholder.
    /// </summary>
    private static (VisualElement View, string Text)? Field(string rest, Func<VisualElement, bool> kind, Func<VisualElement, string, bool> fits)
    {
        var fields = new List<(VisualElement View, string? Own, List<string> Keys)>();
        var labels = new List<string>();
        foreach (var v in Everything())
        {
            if (v is Label label && Screen.TextOf(label) is { Length: > 0 } text)
                labels.Add(text.Trim());
            if (v is not (InputView or Picker or DatePicker)) continue;
            var own = v switch { InputView i => i.Placeholder, Picker p => p.Title, _ => "date" };
            if (kind(v)) fields.Add((v, own, own is { Length: > 0 } ? [.. labels, own] : [.. labels]));
            labels.Clear();
        }
        var splits = Splits(rest).ToList();
        foreach (var pass in new[] { 0, 1, 2, 3 })
        {
            foreach (var (field, tail) in splits)
            {
                var numbered = Numbered().Match(field);
                var (name, nth) = numbered.Success ? (numbered.Groups[1].Value, int.Parse(numbered.Groups[2].Value)) : (field, 1);
                var seen = 0;
                var named = Screen.Roots().Select(r => r.FindByName(name)).FirstOrDefault(n => n is not null);
                foreach (var (view, own, keys) in fields)
                {
                    var hit = pass switch
                    {
                        0 => view == named || keys.Any(k => k.Equals(name, AnyCase)),
                        1 => own?.Contains(name, AnyCase) == true,
                        2 => keys.Any(k => k.StartsWith(name, AnyCase)),
                        _ => keys.Any(k => k.Contains(name, AnyCase)),
                    };
                    if (hit && fits(view, tail) && ++seen == nth) return (view, tail);
                }
            }
        }
        return null;
    }

    /// <summary>Ways to read "FIELD TEXT": a quoted field, else each count of leading words, most first.</summary>
    private static IEnumerable<(string Field, string Tail)> Splits(string rest)
    {
        if (rest.StartsWith('"') && rest.IndexOf('"', 1) is var close and > 0)
        {
            yield return (rest[1..close], rest[(close + 1)..].Trim());
            yield break;
        }
        var ends = Word().Matches(rest).Select(m => m.Index + m.Length).ToList();
        for (var k = ends.Count - 1; k >= 0; k--)
            yield return (rest[..ends[k]], rest[ends[k]..].TrimStart());
    }

    [GeneratedRegex(@"\S+")]
    private static partial Regex Word();

    [GeneratedRegex(@"^(.+)#(\d+)$")]
    private static partial Regex Numbered();

    /// <summary>Closes the first dialog offering the answer as a button; else a prompt takes it as its text.</summary>
    private static string? Answer(string rest)
    {
        var dialogs = Headless.OpenDialogs;
        if (dialogs.Count == 0) throw new CommandException("no dialog is open");
        if (rest.Length == 0)
        {
            dialogs[0].Close(null);
            return null;
        }
        foreach (var contained in new[] { false, true })
        {
            foreach (var dialog in dialogs)
            {
                var button = dialog.Buttons.FirstOrDefault(b => contained ? b.Contains(rest, AnyCase) : b.Equals(rest, AnyCase));
                if (button is null) continue;
                if (dialog.Kind != "prompt") dialog.Close(button);
                else dialog.Close(button == dialog.Buttons[^1] && dialog.Buttons.Count > 1 ? null : dialog.InitialValue ?? "");
                return null;
            }
            if (!contained && dialogs.FirstOrDefault(d => d.Kind == "prompt") is { } prompt)
            {
                prompt.Close(rest);
                return null;
            }
        }
        throw new CommandException($"no open dialog offers '{rest}'");
    }

    private static Task<string?> Go(string route) => UiThread.InvokeAsync<string?>(async () =>
    {
        if (Application.Current?.MainPage is not Shell shell) throw new CommandException("the app shows no Shell to go through");
        try
        {
            await shell.GoToAsync(route);
        }
        catch (ArgumentException ex)
        {
            throw new CommandException(ex.Message);
        }
        return null;
    });

    /// <summary>`menu` lists the flyout; `menu ITEM` opens an entry of it.</summary>
    private static Task<string?> Menu(string rest) => UiThread.InvokeAsync<string?>(async () =>
    {
        var entries = Phone.Menu();
        if (entries.Count == 0) throw new CommandException("no flyout menu here");
        if (rest.Length == 0) return "menu:\n" + string.Join('\n', entries.Select(e => "  - " + e.Text));
        var entry = Best(entries, e => e.Text == rest, e => e.Text.Contains(rest, AnyCase)).FirstOrDefault()
            ?? throw new CommandException($"the menu has no '{rest}'");
        await entry.Open();
        return null;
    });

    /// <summary>Everything visible the user can touch, in screen order.</summary>
    private static IEnumerable<VisualElement> Everything() =>
        Screen.Roots().SelectMany(r => (r is VisualElement v ? [v] : Array.Empty<VisualElement>()).Concat(Screen.Flatten(r)));

    /// <summary>The items meeting the first test any item meets.</summary>
    private static List<T> Best<T>(IEnumerable<T> all, params Func<T, bool>[] tests)
    {
        var list = all.ToList();
        foreach (var test in tests)
        {
            var met = list.Where(test).ToList();
            if (met.Count > 0) return met;
        }
        return [];
    }
}
