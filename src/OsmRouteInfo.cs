/*
 * Holds a route URL with its start and end points.
 */
namespace Services;

public class OsmRouteInfo
{
    public string Url;
    public GeoPoint Start;
    public GeoPoint End;
}
