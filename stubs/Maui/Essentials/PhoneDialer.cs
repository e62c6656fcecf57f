// Stand-in for MAUI Essentials: PhoneDialer (Microsoft.Maui.ApplicationModel.Communication). The headless device
// has no dialler: it reports the number it was asked to call.
using Maui.StandIn;

namespace Microsoft.Maui.ApplicationModel.Communication;

public interface IPhoneDialer
{
    void Open(string number);
}

public static class PhoneDialer
{
    public static IPhoneDialer Default { get; } = new ReportingDialer();

    private sealed class ReportingDialer : IPhoneDialer
    {
        public void Open(string number)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(number);
            Headless.Report($"dial: {number}");
        }
    }
}
