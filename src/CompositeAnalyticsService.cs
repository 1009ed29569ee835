/*
 * Declares an analytics contract that logs named events with string parameters, and exceptions
 * marked fatal or not.
 */
using System;
using System.Collections.Generic;

namespace Services
{
    public interface IAnalyticsService
    {
        void LogEvent(string eventName, Dictionary<string, string> eventParams);

        void LogException(Exception ex, bool isFatal);
    }
}
