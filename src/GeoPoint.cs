/*
 * Immutable geographic position in degrees, with optional altitude, time, source and accuracy; X
 * maps to longitude and Y to latitude, matching the longitude-first argument order of the
 * constructors.
 */
namespace Services;

public class GeoPoint
{
    public readonly double Latitude;

    public readonly double Longitude;

    public readonly double Altitude;

    public readonly DateTime Time;

    public readonly string? Source;

    public readonly double Accuracy;

    public double X => Longitude;
    public double Y => Latitude;

    /// <summary>
    /// Only this constructor checks latitude, throwing for values outside -90 to 90; altitude and
    /// accuracy become NaN and Time stays at its default.
    /// </summary>
    public GeoPoint(double longitude, double latitude)
    {
        Longitude = longitude;
        Latitude = latitude;
        if (latitude > 90 || latitude < -90)
        {
            throw new NotImplementedException();
        }

        Altitude = double.NaN;
        Accuracy = double.NaN;
    }

    public GeoPoint(double longitude,
        double latitude,
        double altitude,
        DateTime time)
    {
        Longitude = longitude;
        Latitude = latitude;
        Altitude = altitude;
        Time = time;
        Accuracy = double.NaN;
    }

    public GeoPoint(
        double longitude,
        double latitude,
        double altitude,
        DateTime time,
        string? source,
        double accuracy)
    {
        Longitude = longitude;
        Latitude = latitude;
        Altitude = altitude;
        Time = time;
        Source = source;
        Accuracy = accuracy;
    }

    /// <summary>
    /// Uses 0 rather than NaN for altitude and accuracy.
    /// </summary>
    public static readonly GeoPoint Empty = new GeoPoint(0, 0, 0, DateTime.MinValue, null, 0);


    public override string ToString() =>
        $"GeoPoint(lon:{Longitude}, lan:{Latitude}, alt:{Altitude}, time:{Time.ToString("yyyy-MM-dd-HH:mm:ss.fff")}, " +
        $"src:{Source}, acc:{Accuracy})";

    public void Deconstruct(out double x, out double y)
    {
        x = Longitude;
        y = Latitude;
    }

    /// <summary>
    /// Linear blend in degrees: amount 0 gives this point's coordinates, 1 gives other's and 0.5
    /// the midpoint. The result carries only longitude and latitude, so its altitude and accuracy
    /// are NaN.
    /// </summary>
    public GeoPoint Lerp(GeoPoint other, double amount)
    {
        var am1 = 1.0 - amount;
        return new GeoPoint(
            Longitude * am1 + other.Longitude * amount,
            Latitude * am1 + other.Latitude * amount);
    }
}
