/*
 * Base class for the standard dispose pattern. Dispose runs the subclass cleanup once with
 * disposing true and suppresses the finalizer, while the finalizer calls it with false if Dispose
 * was never called. VerifyIsDisposed lets members reject use after disposal.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Services;

/// <summary>
/// https://learn.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose
/// </summary>
public abstract class DisposablePattern : IDisposable
{
    ~DisposablePattern()
    {
        Dispose(false);
    }

    public void VerifyIsDisposed()
    {
        if (IsDisposed)
        {
            throw new ObjectDisposedException("Use of Disposed object '" + GetType().Name + "'");
        }
    }

    protected bool IsDisposed { get; private set; }

    protected abstract void Dispose(bool disposing);

    /// <summary>
    /// IsDisposed is set only after Dispose(true) returns, so if that call throws, the object stays
    /// unmarked and a later Dispose runs the cleanup again.
    /// </summary>
    public void Dispose()
    {
        if (!IsDisposed)
        {
            GC.SuppressFinalize(this);
            Dispose(true);
            IsDisposed = true;
        }
    }

    /// <summary>
    /// Debug-only helpers keyed by hash code; because of the Conditional attribute, calls to them
    /// are left out of builds without DEBUG.
    /// </summary>
    private static class DisposeTracker
    {
        private static readonly ConcurrentDictionary<int, (string, string)> Map = new ConcurrentDictionary<int, (string, string)>();

        [Conditional("DEBUG")]
        public static void Register(IDisposable o)
        {
            Map[o.GetHashCode()] = (o.GetType().Name, Environment.StackTrace);
        }

        [Conditional("DEBUG")]
        public static void UnRegister(IDisposable o)
        {
            Map.TryRemove(o.GetHashCode(), out _);
        }

        [Conditional("DEBUG")]
        public static void Verify(IDisposable o)
        {
            Map.TryGetValue(o.GetHashCode(), out var x);
        }

        [Conditional("DEBUG")]
        public static void Break()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
