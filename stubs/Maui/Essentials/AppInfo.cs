// Stand-in for MAUI Essentials: AppInfo (Microsoft.Maui.ApplicationModel), with the headless build's fixed
// version.
namespace Microsoft.Maui.ApplicationModel;

public interface IAppInfo
{
    string VersionString { get; }
    string BuildString { get; }
}

public static class AppInfo
{
    public static IAppInfo Current { get; } = new HeadlessApp();

    private sealed class HeadlessApp : IAppInfo
    {
        public string VersionString => "1.0.0";
        public string BuildString => "1";
    }
}
