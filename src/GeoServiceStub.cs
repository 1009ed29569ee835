/*
 * Location service that returns the point given at construction after a 100 ms delay. Handlers
 * added to LocationUpdates are discarded, so no update ever reaches them.
 */
namespace Services;

public class GeoServiceStub : IGeoService
{
    public static readonly GeoPoint Minsk = new GeoPoint(
        27.5666999816894531, // Longitude
        53.900001525878906, // Latitude
        0, // Altitude
        DateTime.MinValue, // Data Time
        null, // Source
        0); // Accuracy

    private readonly GeoPoint _point;
    public event Action<GeoPoint> LocationUpdates
    {
        add
        {
                
        }
        remove
        {
                
        }
    }
    
    public GeoServiceStub(GeoPoint point)
    {
        _point = point;
    }

    public async Task<GeoPoint> GetCurrentLocationAsync()
    {
        await Task.Delay(100);
        return _point;
    }
}
