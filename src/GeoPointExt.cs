/*
 * Distance and offset helpers for GeoPoint, built on the haversine great-circle formula over a
 * sphere with a 6371 km radius.
 */
namespace Services;

public static class GeoPointExt
{
    public static double GetDistanceInKm(this GeoPoint self, GeoPoint other)
    {
        return distance(self.Latitude, other.Latitude, self.Longitude, other.Longitude);
    }

    /// <summary>
    /// Starts from a 0.001 degree step, measures its length in meters and rescales the step by
    /// meter/measured, four times over. At the equator 0.001 degree of longitude is about 111.2 m,
    /// so 500 m gives a step near 0.0045 degree. A measured length of zero, as at a pole, stops
    /// with the current step.
    /// </summary>
    public static GeoPoint AddEast(this GeoPoint o, double meter)
    {
        double deltaLon = 0.001;
        var p2 = new GeoPoint(o.Longitude + deltaLon, o.Latitude);
        for (int it = 0; it < 4; it++)
        {
            var m = GetDistanceInKm(o, p2) * 1000;
            if (m == 0)
            {
                break;
            }
            deltaLon = (meter * Math.Abs(deltaLon)) / m;
            p2 = new GeoPoint(o.Longitude + deltaLon, o.Latitude);
        }
        return p2;
    }

    /// <summary>
    /// Same refinement along latitude; a result past 90 degrees makes the GeoPoint constructor
    /// throw.
    /// </summary>
    public static GeoPoint AddNorth(this GeoPoint o, double meter)
    {
        double deltaLat = 0.001;
        var p2 = new GeoPoint(o.Longitude, o.Latitude + deltaLat);
        for (int it = 0; it < 4; it++)
        {
            var m = GetDistanceInKm(o, p2) * 1000;
            if (m == 0)
            {
                break;
            }
            deltaLat = (meter * Math.Abs(deltaLat)) / m;
            p2 = new GeoPoint(o.Longitude, o.Latitude + deltaLat);
        }
        return p2;
    }

    private static double toRadians(double angleInDegrees)
    {
        return (angleInDegrees * Math.PI) / 180; 
    }
    
    /// <summary>
    /// Takes the two latitudes first, then the two longitudes, not one point after the other; the
    /// result is in kilometers.
    /// </summary>
    private static double distance(double lat1, double lat2, double lon1, double lon2)
    {
        lon1 = toRadians(lon1); 
        lon2 = toRadians(lon2); 
        lat1 = toRadians(lat1); 
        lat2 = toRadians(lat2); 
  
        // Haversine Formula 
        double dlon = lon2 - lon1;   
        double dlat = lat2 - lat1; 
        double a = Math.Pow(Math.Sin(dlat / 2), 2)  
                   + Math.Cos(lat1) * Math.Cos(lat2) 
                   * Math.Pow(Math.Sin(dlon / 2),2); 
              
        double c = 2 * Math.Asin(Math.Sqrt(a));
  
        // Radius of earth in  
        // kilometers. Use 3956  
        // for miles 
        double r = 6371; 
  
        // calculate the result 
        return (c * r); 
    }
}
