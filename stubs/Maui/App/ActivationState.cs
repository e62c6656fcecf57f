// Stand-in for MAUI: IActivationState (Microsoft.Maui), what a platform hands Application.CreateWindow. The
// headless device passes null, as the app's CreateWindow needs nothing from it.
namespace Microsoft.Maui;

public interface IActivationState
{
}
