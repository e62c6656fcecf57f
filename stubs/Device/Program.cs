// The headless device, standing in for a phone: MAUI has no platform on this machine. It does what a phone does
// at launch (MauiProgram.CreateMauiApp(), the App from its services, the window, OnStart), then reads one
// command a line from standard input, runs it on the UI thread, waits until the app is quiet and prints the
// page on screen. See Commands.cs for the commands and Screen.cs for what the screen shows.
using System.Collections.Concurrent;
using System.Text;
using Maui.StandIn;
using SalesPortal.Device;

Console.OutputEncoding = Encoding.UTF8;
var crashes = new ConcurrentQueue<Exception>();
UiThread.Unhandled += crashes.Enqueue;   // a phone would crash; the device prints them and goes on
var echo = Console.IsInputRedirected;    // a scripted run shows each command above its screen

try
{
    await Phone.LaunchAsync(SalesPortal.MAUI.MauiProgram.CreateMauiApp());
}
catch (Exception ex)
{
    Console.WriteLine(Screen.Describe(ex));
    return 1;
}
if (!await ShowAsync(null)) return 1;

while (!Phone.HasQuit && (echo ? Console.ReadLine() : Prompt()) is { } line)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#')) continue;
    if (echo) Console.WriteLine($"> {line}");
    if (line == "quit") break;
    string? said;
    try
    {
        said = await Commands.RunAsync(line).WaitAsync(TimeSpan.FromSeconds(30));
    }
    catch (CommandException ex)
    {
        said = "?? " + ex.Message;
    }
    catch (TimeoutException)
    {
        said = "(the command is still running)";
    }
    catch (Exception ex)
    {
        said = Screen.Describe(ex);
    }
    if (!await ShowAsync(said)) return 1;
}
return 0;

static string? Prompt()
{
    Console.Write("> ");
    return Console.ReadLine();
}

// Waits for the app to settle, then prints what the command said, crashes, platform reports and the screen.
// False when the UI thread no longer answers: nothing more can be shown.
async Task<bool> ShowAsync(string? said)
{
    var idle = await UiThread.WaitIdleAsync(TimeSpan.FromSeconds(30));
    var lines = new List<string>();
    if (said is not null) lines.Add(said);
    while (crashes.TryDequeue(out var ex)) lines.Add(Screen.Describe(ex));
    lines.AddRange(Headless.TakeReports().Select(r => ">> " + r));
    if (!idle) lines.Add("(the app is still busy)");
    try
    {
        lines.Add(await UiThread.InvokeAsync(Screen.Render).WaitAsync(TimeSpan.FromSeconds(10)));
    }
    catch (TimeoutException)
    {
        lines.Add("!! the UI thread does not answer");
        Console.WriteLine(string.Join('\n', lines));
        return false;
    }
    catch (Exception ex)
    {
        lines.Add(Screen.Describe(ex));
    }
    Console.WriteLine(string.Join('\n', lines));
    Console.WriteLine();
    return true;
}
