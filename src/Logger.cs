namespace Services;

/// <summary>
/// Writes each message to the console as one line that starts with its level.
/// </summary>
public class Logger
{
    public void Debug(string message) => Write(LogLevel.Debug, message);

    public void Error(Exception ex) => Write(LogLevel.Error, ex);

    private static void Write(LogLevel level, object message) => Console.WriteLine($"[{level}] {message}");
}

public static class ServicesLoggerBuilder
{
    public static Logger Get() => new Logger();
}
