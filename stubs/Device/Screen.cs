// The headless device, standing in for a phone's screen: the page on screen as text, one line per visible
// element in order, list items numbered, open dialogs last. Read on the UI thread (Screen.Render).
using System.Globalization;
using System.Text;
using Maui.StandIn;
using Microsoft.Maui.Controls;

namespace SalesPortal.Device;

internal static class Screen
{
    /// <summary>The screen: route and title, the page's visible elements, then any open dialog.</summary>
    public static string Render()
    {
        var lines = new List<string> { Phone.Title is { Length: > 0 } title ? $"=== {Phone.Location} · {title} ===" : $"=== {Phone.Location} ===" };
        if (Phone.CurrentPage is { } page) Write(page, lines);
        foreach (var dialog in Headless.OpenDialogs)
        {
            lines.Add(DialogLine(dialog));
            if (dialog.Content is Element content) Write(content, lines);
        }
        return string.Join('\n', lines);
    }

    /// <summary>One line for an exception that escaped the app.</summary>
    public static string Describe(Exception ex)
    {
        if (ex is AggregateException { InnerExceptions.Count: 1 } one) ex = one.InnerExceptions[0];
        var text = new StringBuilder($"!! {ex.GetType().Name}: {ex.Message}");
        // Where it was thrown and where the call began in the app's own code; the framework's frames only where there are none.
        var frames = (ex.StackTrace ?? "").Split('\n').Select(f => f.Trim()).Where(f => f.StartsWith("at ")).ToList();
        var own = frames.Where(f => !f.StartsWith("at System.") && !f.StartsWith("at Microsoft.") && !f.StartsWith("at CommunityToolkit.") && !f.StartsWith("at Maui.StandIn.")).ToList();
        if (own.Count == 0) own = frames.Take(1).ToList();
        if (own.Count > 0) text.Append($" ({string.Join(" ... ", own.Count > 1 ? [own[0], own[^1]] : own)})");
        for (var inner = ex.InnerException; inner is not null; inner = inner.InnerException)
            text.Append($" <- {inner.GetType().Name}: {inner.Message}");
        return text.ToString();
    }

    /// <summary>The roots the user can touch: the page on screen and the content of open popups.</summary>
    public static IEnumerable<Element> Roots() =>
        new Element?[] { Phone.CurrentPage }.Concat(Headless.OpenDialogs.Select(d => d.Content as Element)).OfType<Element>();

    /// <summary>The visible children of an element, in order (a list's item views or its empty view).</summary>
    public static IEnumerable<VisualElement> Shown(Element element) => element.VisualChildren().Where(v => v.IsVisible);

    /// <summary>Everything visible below the roots, parents before children, in screen order.</summary>
    public static IEnumerable<VisualElement> Flatten(Element root)
    {
        foreach (var child in Shown(root))
        {
            yield return child;
            foreach (var below in Flatten(child)) yield return below;
        }
    }

    /// <summary>The plain texts a view shows (labels, button texts, switch labels), for finding it by text.</summary>
    public static List<string> Texts(VisualElement view)
    {
        var texts = new List<string>();
        foreach (var v in new[] { view }.Concat(Flatten(view)))
        {
            var text = v switch
            {
                Label label when !IsToggleLabel(label) => TextOf(label),
                Button button => button.Text,
                Switch or CheckBox => LabelBeside(v),
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(text)) texts.Add(text.Trim());
        }
        return texts;
    }

    public static string? TextOf(Label label) => label.Text is { Length: > 0 } text ? text : label.FormattedText?.ToString();

    /// <summary>
    /// The text of the label next to a switch or check box: the view before it, else the one after, being a label
    /// or holding one (a title with its explanation beside the switch).
    /// </summary>
    public static string? LabelBeside(VisualElement toggle) => Beside(toggle) is { } label ? TextOf(label)?.Trim() : null;

    private static Label? Beside(VisualElement toggle)
    {
        if (toggle.Parent is not { } parent) return null;
        var siblings = Shown(parent).ToList();
        var at = siblings.IndexOf(toggle);
        foreach (var i in new[] { at - 1, at + 1 })
        {
            if (at < 0 || i < 0 || i >= siblings.Count || siblings[i] is Switch or CheckBox or ItemsView) continue;
            var label = new[] { siblings[i] }.Concat(Flatten(siblings[i])).OfType<Label>().FirstOrDefault(l => !string.IsNullOrWhiteSpace(TextOf(l)));
            if (label is not null) return label;
        }
        return null;
    }

    private static bool IsToggleLabel(Label label) =>
        label.Parent is { } parent && Shown(parent).Any(v => v is Switch or CheckBox && Beside(v) == label);

    private static void Write(Element element, List<string> lines)
    {
        foreach (var child in Shown(element))
        {
            if (child is ItemsView list && list.RealizedItems().Count > 0)
                WriteItems(list, lines);
            else if (Line(child) is { } line)
            {
                if (line.Length > 0) lines.Add(line);
            }
            else
                Write(child, lines);
        }
    }

    // Each item on one line: its template's texts joined.
    private static void WriteItems(ItemsView list, List<string> lines)
    {
        var number = 0;
        foreach (var item in list.RealizedItems())
        {
            number++;
            if (!item.IsVisible) continue;
            var parts = new List<string>();
            if (Line(item) is { } line) parts.Add(line);
            else Write(item, parts);
            var selected = list is SelectableItemsView { SelectedItem: { } chosen } && Equals(chosen, item.BindingContext) ? " (selected)" : "";
            lines.Add($"  {number}. {string.Join(" · ", parts.Where(p => p.Length > 0))}{selected}");
        }
    }

    /// <summary>A control's line ("" for one that shows nothing in text), or null for a container to walk into.</summary>
    private static string? Line(VisualElement view) => view switch
    {
        Label label => IsToggleLabel(label) ? "" : TextOf(label)?.Trim() ?? "",
        Button button => $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"),
        InputView input => $"<{(input.Placeholder is { Length: > 0 } p ? p + ": " : "")}{Typed(input)}>"
            + (!input.IsEnabled || input.IsReadOnly ? " (read-only)" : ""),
        Picker picker => $"Picker {picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-")}",
        Switch toggle => $"({(toggle.IsToggled ? "x" : " ")}) {LabelBeside(toggle)}".TrimEnd(),
        CheckBox box => $"({(box.IsChecked ? "x" : " ")}) {LabelBeside(box)}".TrimEnd(),
        DatePicker date => $"<date: {date.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "-"}>",
        ActivityIndicator busy => busy.IsRunning ? "(busy)" : "",
        WebView web => WebLine(web),
        Image { Source: { } source } => ImageLine(source),
        Image or BoxView => "",
        _ => null,
    };

    /// <summary>Nothing is rendered: the page's HTML is put in webview.html in the app data folder, to be read there.</summary>
    private static string WebLine(WebView web)
    {
        if (web.Source is not HtmlWebViewSource { Html: { Length: > 0 } html }) return "(web view)";
        var path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "webview.html");
        File.WriteAllText(path, html);
        return $"(web view: {html.Length} characters of HTML in {path})";
    }

    /// <summary>Nothing is drawn: an image with a source says what it is, a picture in memory its size (a QR code).</summary>
    private static string ImageLine(ImageSource source)
    {
        if (source is not StreamImageSource { Stream: { } open }) return $"(image: {source})";
        using var stream = open(CancellationToken.None).GetAwaiter().GetResult();
        return $"(image: {stream.Length:N0} bytes)";
    }

    private static string Typed(InputView input) =>
        input is Entry { IsPassword: true } ? new string('•', input.Text?.Length ?? 0) : input.Text?.ReplaceLineEndings(" ") ?? "";

    private static string DialogLine(Dialog dialog)
    {
        var text = new StringBuilder("== ");
        text.Append(string.Join(": ", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrEmpty(t))));
        if (dialog.Kind == "prompt") text.Append($" <{(dialog.Placeholder is { Length: > 0 } p ? p + ": " : "")}{dialog.InitialValue}>");
        foreach (var button in dialog.Buttons) text.Append($" [{button}]");
        return text.ToString();
    }
}
