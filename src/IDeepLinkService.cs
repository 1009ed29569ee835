/*
 * Exposes a read-only collection of DeeplinkItem values and a Changed event without arguments.
 */
using System;
using System.Collections.Generic;

namespace Services
{
    public interface IDeeplinkService
    {
        IReadOnlyCollection<DeeplinkItem> Links { get; }

        event Action Changed;
    }
}
