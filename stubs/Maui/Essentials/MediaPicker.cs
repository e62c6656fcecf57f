// Stand-in for MAUI Essentials: MediaPicker (Microsoft.Maui.Media). The camera and the gallery both hand over
// the file the device was given with `photo FILE` (Headless.Photo), once; with none the user backed out (null).
using Maui.StandIn;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Media;

public interface IMediaPicker
{
    bool IsCaptureSupported { get; }
    Task<FileResult?> CapturePhotoAsync();
    Task<FileResult?> PickPhotoAsync();
}

public static class MediaPicker
{
    public static IMediaPicker Default { get; } = new DevicePicker();

    private sealed class DevicePicker : IMediaPicker
    {
        public bool IsCaptureSupported => true;

        public Task<FileResult?> CapturePhotoAsync() => Task.FromResult(TakePhoto());

        public Task<FileResult?> PickPhotoAsync() => Task.FromResult(TakePhoto());

        private static FileResult? TakePhoto()
        {
            var path = Headless.Photo;
            Headless.Photo = null;
            return path is null ? null : new FileResult(Path.GetFullPath(path));
        }
    }
}
