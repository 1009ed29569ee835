/*
 * Declares an async one-shot location query and an event that delivers GeoPoint updates.
 */
using System;
using System.Threading.Tasks;

namespace Services
{
    public interface IGeoService
    {
        Task<GeoPoint> GetCurrentLocationAsync();

        event Action<GeoPoint> LocationUpdates;
    }
}
