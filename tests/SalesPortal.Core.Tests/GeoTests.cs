/*
 * Checks the geographic helpers against worked coordinates: GeoMath gives great-circle distance in
 * metres and a radius test, and PlaceNaming labels a point by the nearest anchor in a list, or
 * returns nothing.
 */
using SalesPortal.Core.Geo;

namespace SalesPortal.Core.Tests;

public class GeoTests
{
    [Fact]
    public void Distance_and_radius_check_use_great_circle_metres()
    {
        // Mumbai CST to Pune station, about 118.6 km by air.
        var metres = GeoMath.DistanceMetres(18.9398, 72.8355, 18.5286, 73.8743);
        Assert.InRange(metres, 118_000, 119_200);

        // A point 0.001° of latitude away is about 111 m.
        Assert.True(GeoMath.IsWithin(19.0, 72.8, 19.001, 72.8, 150));
        Assert.False(GeoMath.IsWithin(19.0, 72.8, 19.001, 72.8, 100));
        // A missing latitude makes the radius check false rather than throwing.
        Assert.False(GeoMath.IsWithin(null, 72.8, 19.0, 72.8, 1_000));
    }

    [Fact]
    public void Describe_names_a_point_by_its_nearest_anchor_and_distance_band()
    {
        var anchors = new List<PlaceAnchor>
        {
            new("Dadar Market", "Mumbai", 19.0190, 72.8420),
            new("Shivaji Park", "Mumbai", 19.0270, 72.8380),
        };

        Assert.Equal("At Dadar Market, Mumbai", PlaceNaming.Describe(19.0195, 72.8420, anchors));
        Assert.Equal("Near Dadar Market, Mumbai", PlaceNaming.Describe(19.0100, 72.8420, anchors));
        // 19.1000 is about 8 km from Shivaji Park, the nearer anchor, so only the city is named;
        // 19.5000 is over 50 km away and gets no name.
        Assert.Equal("Mumbai", PlaceNaming.Describe(19.1000, 72.8420, anchors));
        Assert.Null(PlaceNaming.Describe(19.5000, 72.8420, anchors));
        Assert.Null(PlaceNaming.Describe(19.0190, 72.8420, []));
    }
}
