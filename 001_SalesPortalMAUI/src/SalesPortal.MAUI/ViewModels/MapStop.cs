using CommunityToolkit.Mvvm.ComponentModel;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One ringed, labelled dot on the map – a stop, or a destination to push.
/// Notifying because what we know about a point arrives after it has been
/// drawn (the distance from us, its place in the list).
/// </summary>
public partial class MapStop : ObservableObject
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string Subtitle { get; init; }

    /// <summary>
    /// Free text on the point itself – a push's note to the rider, so the
    /// message goes with the place rather than being drawn somewhere else.
    /// </summary>
    public string? Note { get; init; }
    public double Latitude { get; init; }
    public double Longitude { get; init; }
    public bool Done { get; init; }     // drawn greyed when it is no longer worth making

    /// <summary>
    /// What the page acts on when the rider picks this pin – a stop row or a
    /// push. An opaque <see cref="object"/> so this type does not need to
    /// know the shape of each kind of work.
    /// </summary>
    public object? Payload { get; init; }

    /// <summary>
    /// Distance from the rider's location, in metres; <c>null</c> while unknown.
    /// </summary>
    [ObservableProperty] private double? _metresFromMe;

    /// <summary>
    /// MetresFromMe drives both DistanceLabel and HasDistance, so the view only redraws them if
    /// their changes are raised here as well.
    /// </summary>
    partial void OnMetresFromMeChanged(double? value)
    {
        OnPropertyChanged(nameof(DistanceLabel));
        OnPropertyChanged("HasDistance");
    }

    public bool HasDistance => MetresFromMe is not null;

    /// <summary>
    /// Under 1000 m shows whole metres, otherwise kilometres to one decimal. For example, 850.4
    /// shows "850 m away" and 1234 shows "1.2 km away". It is empty while the distance is unknown.
    /// </summary>
    public string DistanceLabel
        => MetresFromMe is null ? "" : MetresFromMe < 1000 ? $"{MetresFromMe:F0} m away" : $"{MetresFromMe / 1000:F1} km away";

    /// <summary>
    /// The little numbered dot the map draws – this pin's place in whichever
    /// list the active tab is showing. A value of <c>-1</c> is drawn as
    /// "no number".
    /// </summary>
    [ObservableProperty] private int _position;
}
