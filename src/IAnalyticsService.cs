/*
 * Forwards each analytics event and exception to every wrapped service in array order. Adds
 * extension helpers that build an event's parameter dictionary from key/value pairs, or log an
 * event name at most once per process.
 */
namespace Services;

public class CompositeAnalyticsService : IAnalyticsService {
    private readonly IAnalyticsService[] _services;

    public CompositeAnalyticsService(params IAnalyticsService[] services) {
        _services = services;
    }

    public void LogEvent(string eventName, Dictionary<string, string> eventParams) {
        foreach (var service in _services) {
            service.LogEvent(eventName, eventParams);
        }
    }
    public void LogException(Exception ex, bool isFatal) {
        foreach (var service in _services) {
            service.LogException(ex, isFatal);
        }
    }
}

public static class IAnalyticsServiceUtils {
    public static void Track(this IAnalyticsService self, string eventName, params (string key, string value)[] args) {
        Dictionary<string, string> dict = null;
        // With no pairs the event is sent with null parameters, not an empty dictionary. A
        // repeated key keeps its last value.
        if (args.Length > 0) {
            dict = [];
            foreach (var (key, value) in args) {
                dict[key] = value;
            }
        }
        self.LogEvent(eventName, dict);
    }

    /// <summary>
    /// Static, so it is shared by every IAnalyticsService: a name tracked once through one service
    /// is skipped on all others.
    /// </summary>
    private static readonly HashSet<string> _trackOnceCollection = [];
    
    public static void TrackOnce(this IAnalyticsService self, string eventName) {
        if (_trackOnceCollection.Add(eventName)) {
            self.LogEvent(eventName, null);
        }
    }
}
