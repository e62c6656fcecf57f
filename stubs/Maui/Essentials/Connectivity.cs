// Stand-in for MAUI Essentials: Connectivity (Microsoft.Maui.Networking). The headless device is on the
// internet until it is told `offline` (Headless.Online).
using Maui.StandIn;

namespace Microsoft.Maui.Networking;

public enum NetworkAccess { Unknown, None, Internet }

public interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }
}

public static class Connectivity
{
    public static IConnectivity Current { get; } = new DeviceConnectivity();

    private sealed class DeviceConnectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess => Headless.Online ? NetworkAccess.Internet : NetworkAccess.None;
    }
}
