/*
 * Gives IScreenOnService a scope helper that turns keep-screen-on on at once and off again when
 * the returned handle is disposed.
 */
using System;

namespace Services
{
    public static class ScreenOnServiceExt
    {
        public static IDisposable UsingKeepScreenOn(this IScreenOnService service)
        {
            service.KeepScreenOn = true;

            // The caller owns the handle and should dispose it, for example in a using block.
            return new KeepScreenOnFalse(service);
        }

        private class KeepScreenOnFalse : IDisposable
        {
            private readonly IScreenOnService _service;
            public KeepScreenOnFalse(IScreenOnService service)
            {
                _service = service;
            }

            public void Dispose()
            {
                // Sets false rather than restoring the earlier value, so with nested scopes the
                // first disposal ends keep-screen-on for all of them.
                _service.KeepScreenOn = false;
            }
        }
    }
}
