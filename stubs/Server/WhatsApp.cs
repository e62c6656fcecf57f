// Stand-in for the SalesPortal REST API's WhatsApp sender: nothing goes out; each message is printed on
// the server's console (and kept, so a test can read the code it carries).
namespace SalesPortal.Server;

/// <summary>Where the server's WhatsApp messages go instead of WhatsApp.</summary>
public sealed class WhatsAppOutbox
{
    public sealed record Message(string PhoneNumber, string Text);

    private readonly List<Message> sent = [];

    /// <summary>Everything sent so far, oldest first.</summary>
    public IReadOnlyList<Message> Sent { get { lock (sent) return [.. sent]; } }

    public void Send(string phoneNumber, string text)
    {
        lock (sent) sent.Add(new(phoneNumber, text));
        Console.WriteLine($"[WhatsApp stand-in] to {phoneNumber}: {text}");
    }
}
