namespace SalesPortal.Core.Geo;

/// <summary>
/// Pure geo maths, no DB, no framework. Haversine distance between two GPS
/// points and a bounding box for cheap server-side radius pre-filtering
/// (e.g. candidate targets near a GPS fix).
/// </summary>
public static class GeoMath
{
    /// <summary>
    /// Earth's mean radius (6,371,000 m).
    /// </summary>
    private const double EarthRadiusMetres = 6_371_000;

    /// <summary>Approx metres per degree of latitude (~111.32 km).</summary>
    private const double MetresPerDegreeLatitude = 111_320;

    /// <summary>
    /// Haversine distance between two points, in metres.
    /// </summary>
    public static double DistanceMetres(double lat1, double lng1, double lat2, double lng2)
    {
        static double Rad(double d) => d * Math.PI / 180.0;
        var dLat = Rad(lat2 - lat1);
        var dLon = Rad(lng2 - lng1);
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
              + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2))
              * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }

    /// <summary>
    /// Rough lat/lng degree deltas for a box around a point that contains
    /// the circle of <paramref name="radiusMetres"/>. Longitude degrees
    /// shrink with latitude, so the lng delta is scaled by cos(lat),
    /// clamped to be safe near the poles.
    /// <br/>
    /// This is a filter, not an exact circle: the box corners extend past
    /// the radius. Callers refine with <see cref="DistanceMetres"/>.
    /// </summary>
    public static (double LatDelta, double LngDelta) BoundingBoxDeltas(double latitude, double radiusMetres)
    {
        double latDelta = radiusMetres / MetresPerDegreeLatitude;
        double lngScale = Math.Max(Math.Cos(latitude * Math.PI / 180.0), 0.01);
        double lngDelta = radiusMetres / (MetresPerDegreeLatitude * lngScale);
        return (latDelta, lngDelta);
    }

    /// <summary>
    /// True when (toLat,toLng) is within <paramref name="radiusMetres"/> of
    /// (fromLat,fromLng). Returns false if any coordinate is null.
    /// </summary>
    public static bool IsWithin(
        double? fromLat, double? fromLng,
        double? toLat, double? toLng,
        double radiusMetres)
    {
        if (!fromLat.HasValue || !fromLng.HasValue ||
            !toLat.HasValue || !toLng.HasValue) return false;

        return DistanceMetres(fromLat.Value, fromLng.Value, toLat.Value, toLng.Value) <= radiusMetres;
    }
}
