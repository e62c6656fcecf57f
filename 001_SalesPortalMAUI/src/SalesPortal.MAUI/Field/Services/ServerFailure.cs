using System.Net;

namespace SalesPortal.MAUI.Field;

/// <summary>Turns a failed server call into a sentence the person holding the phone can act on. A bad status, a bad gateway, or a request that simply took too long all come back as exceptions, and the text those exceptions carry is, for the common cases, a jumble of timeouts and socket errors.</summary>
public static class ServerFailure
{
    /// <summary>
    /// Arm order matters. 401 is matched first, then 5xx, then any other status, which shows the
    /// exception's own message. Failures with no status, such as lost connections, fall to the last
    /// arm. doing is placed mid-sentence, so pass a phrase that reads there.
    /// </summary>
    public static string Describe(Exception ex, string doing) =>
        ex switch
        {
            HttpRequestException { StatusCode: HttpStatusCode.Unauthorized } =>
                "You are signed out. Sign in again to continue.",

            HttpRequestException { StatusCode: HttpStatusCode s } when (int)s is >= 500 =>
                $"The server ran into a problem {doing}. Try again in a moment — if it keeps happening, tell your admin.",

            HttpRequestException { StatusCode: not null } =>
                ex.Message,

            TaskCanceledException =>
                $"The server took too long to answer {doing}. Try again in a moment.",

            _ =>
                $"The server is not responding right now ({doing}). Try again in a moment — if it keeps happening, tell your admin."
        };
}
