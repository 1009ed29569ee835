/*
 * Exposes a resumed flag with a change event, and a read-only list of debug log strings.
 */
using System;
using System.Collections.Generic;

namespace Services
{
    public interface IAppLifecycleService
    {
        bool Resumed { get; }
        event Action ResumedChanged;

        IReadOnlyList<string> DebugLog { get; }
    }
}
