// Stand-in for MAUI: the headless platform's shared state. The device (stubs/Device) writes what its user
// typed (gps, offline, photo) and answers the dialogs that the app opens; the Essentials and dialog
// stand-ins read and write it. Not a MAUI type.
using Microsoft.Maui.Devices.Sensors;

namespace Maui.StandIn;

/// <summary>One question the app is waiting on: an alert, action sheet, prompt or popup.</summary>
public sealed class Dialog
{
    public required string Kind { get; init; }          // "alert", "sheet", "prompt", "popup", "toast"
    public string? Title { get; init; }
    public string? Message { get; init; }
    public IReadOnlyList<string> Buttons { get; init; } = [];   // answers offered, in order (accept first)
    public string? Placeholder { get; init; }            // prompt only
    public string? InitialValue { get; init; }           // prompt only
    public object? Content { get; init; }                // popup only: its view, shown like a page's content
    internal TaskCompletionSource<string?> Answer { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Closes the dialog with this answer (a button's text, a prompt's text, or null for cancel).</summary>
    public void Close(string? answer)
    {
        Headless.Remove(this);
        Answer.TrySetResult(answer);
    }
}

public static class Headless
{
    private static readonly List<Dialog> open = [];
    private static readonly List<string> reports = [];

    /// <summary>The last fix the device was given with `gps`; null until then.</summary>
    public static Location? Gps { get; set; }

    /// <summary>False after `offline`, true after `online`.</summary>
    public static bool Online { get; set; } = true;

    /// <summary>The file handed to the next MediaPicker call (`photo FILE`).</summary>
    public static string? Photo { get; set; }

    /// <summary>Dialogs waiting for an answer, oldest first.</summary>
    public static IReadOnlyList<Dialog> OpenDialogs { get { lock (open) return open.ToList(); } }

    /// <summary>Opens a dialog and waits until the device (or a test) closes it.</summary>
    public static Task<string?> Ask(Dialog dialog)
    {
        lock (open) open.Add(dialog);
        return dialog.Answer.Task;
    }

    internal static void Remove(Dialog dialog) { lock (open) open.Remove(dialog); }

    /// <summary>What the platform was asked to do outside the app (share, dial, open a map, save a file, toast).</summary>
    public static void Report(string what) { lock (reports) reports.Add(what); }

    /// <summary>Takes the reports made since the last call.</summary>
    public static IReadOnlyList<string> TakeReports()
    {
        lock (reports) { var r = reports.ToList(); reports.Clear(); return r; }
    }
}
