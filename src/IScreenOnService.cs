/*
 * Declares a screen-on state with a change event, and a settable keep-screen-on flag.
 */
using System;

namespace Services
{
    public interface IScreenOnService
    {
        bool IsScreenOn { get; }
        event Action Changed;

        bool KeepScreenOn { get; set; }
    }
}
