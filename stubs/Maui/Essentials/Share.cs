// Stand-in for MAUI Essentials: Share, ShareFileRequest and ShareFile (Microsoft.Maui.ApplicationModel.DataTransfer).
// The headless device has no share sheet: it reports what it was asked to share.
using System.Globalization;
using Maui.StandIn;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public class ShareFile(string fullPath) : FileBase(fullPath);

public class ShareFileRequest
{
    public string? Title { get; set; }

    public ShareFile? File { get; set; }
}

public static class Share
{
    public static Task RequestAsync(ShareFileRequest request)
    {
        ArgumentNullException.ThrowIfNull(request.File);
        Headless.Report(string.Create(CultureInfo.InvariantCulture,
            $"share: {request.Title} {request.File.FullPath}"));
        return Task.CompletedTask;
    }
}
