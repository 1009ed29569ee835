/*
 * Enumerates log severity, starting with Debug at zero and rising to Error at three.
 */
namespace Services
{
    public enum LogLevel
    {
        Debug = 0,
        Info,
        Warning,
        Error
    }
}
