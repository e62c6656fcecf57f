namespace SalesPortal.Core.Geo;

public record PlaceAnchor(string Name, string Town, double Latitude, double Longitude);

/// <summary>
/// Names a map point by what is already known about it: the nearest GPS
/// anchor (a known place with a name and town) from the supplied list.
///
/// No external geocoding call; it reuses the Haversine in <see cref="GeoMath"/>.
/// </summary>
public static class PlaceNaming
{
    /// <summary>Within this distance a point reads as "At &lt;place&gt;".</summary>
    private const double AtMetres = 150;

    /// <summary>Within this distance it reads as "Near &lt;place&gt;", else it names the town.</summary>
    private const double NearMetres = 2000;

    /// <summary>
    /// Beyond the "near" distance, a point is still named after the nearest
    /// anchor's town when it lies within this distance of that anchor.
    /// </summary>
    private const double TownMetres = 20000;

    /// <returns>
    /// A short label, or <c>null</c> when there is nothing reasonable to say
    /// about the point, in which case the caller shows the coordinates.
    /// </returns>
    public static string? Describe(double latitude, double longitude, IReadOnlyList<PlaceAnchor> anchors)
    {
        if (anchors.Count == 0) return null;

        PlaceAnchor? nearest = null;
        var nearestDistance = double.MaxValue;
        foreach (var anchor in anchors)
        {
            var metres = GeoMath.DistanceMetres(latitude, longitude, anchor.Latitude, anchor.Longitude);
            if (metres < nearestDistance)
            {
                nearest = anchor;
                nearestDistance = metres;
            }
        }
        if (nearest is null) return null;

        var town = string.IsNullOrWhiteSpace(nearest.Town) ? null : nearest.Town.Trim();
        // "Name, Town" once, so the same place is not labelled twice over.
        var named = town is null ? nearest.Name : $"{nearest.Name}, {town}";

        return nearestDistance switch
        {
            <= AtMetres => $"At {named}",
            <= NearMetres => $"Near {named}",
            <= TownMetres when town is not null => town,
            _ => null,
        };
    }
}
