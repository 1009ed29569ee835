/*
 * Nested classes that mirror a routing response by field name: routes hold legs, legs hold steps,
 * and the intersections and maneuver of each step carry a GeoPoint location.
 */
namespace Services;

public class RootRouteDto
{
    public string code;
    public Object waypoints;
    public RouteDto[] routes;

    public class IntersectionDto
    {
        public GeoPoint location;
    }
    public class ManeuverDto
    {
        public GeoPoint location;
    }
    public class StepDto
    {
        public IntersectionDto[] intersections;
        public ManeuverDto maneuver;
    }

    public class LegDto
    {
        public StepDto[] steps;
    }
    public class RouteDto
    {
        public LegDto[] legs;
    }
}
