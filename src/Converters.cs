/*
 * Converts a value into a requested type using converters keyed by the pair of source runtime type
 * and result type. A null source uses the key with a null source type. TryMap tries the exact pair
 * first. If that fails, it tries each registered interface the source implements and caches the
 * matching converter under the concrete pair. RegisterBuiltin installs defaults for bool, int,
 * float, double and string. DataMapperThrowable turns a failed lookup into an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Services;
public class DataMapper : IDataMapper
{
    public void Register<TSource, TResult>(Func<IDataMapper, TSource, TResult> func)
    {
        _converters[(typeof(TSource), typeof(TResult))] = (m, src) =>
        {
            if (src is TSource ts)
                return func(m, ts)!;
            throw new NotSupportedException();
        };
    }

    public void RegisterNull<TResult>(Func<IDataMapper, TResult> func)
    {
        _converters[(null, typeof(TResult))] = (m, _) => func(m)!;
    }

    public void RegisterInterface<T>()
    {
        _interfaces.Add(typeof(T));
    }

    public virtual bool TryMap<TResult>(object? source, out TResult? result)
    {
        // For example, TryMap<int>("42") uses the key (string, int) and gives 42.
        // TryMap<int>(null) uses (null, int) and gives 0. TryMap<int>(3.7) truncates to 3.
        var key = (source?.GetType(), typeof(TResult));
        if (_converters.TryGetValue(key, out var func))
        {
            result = (TResult?)func(this, source);
            return true;
        }

        if (key.Item1 is not null)
        {
            // If the source implements several registered interfaces, the first one found while
            // enumerating the set is used.
            foreach (var itf in _interfaces)
            {
                if (itf.IsAssignableFrom(key.Item1))
                {
                    if (_converters.TryGetValue((itf, key.Item2!), out func))
                    {
                        // Caches the match so later calls with the same concrete type skip the
                        // interface scan.
                        _converters[key] = func;
                        result = (TResult?)func(this, source);
                        return true;
                    }
                }
            }
        }

        result = default;
        return false;
    }

    public void RegisterBuiltin()
    {
        RegisterNull(m => false);
        // Any string other than "true", ignoring case, maps to false; a string that does not parse
        // as an int maps to 0.
        Register<string, bool>((m, it) => string.Equals(it, "true", StringComparison.OrdinalIgnoreCase));
        Register<bool, bool>((_, it) => it);

        RegisterNull(m => 0);
        Register<string, int>((m, it) => int.TryParse(it, out var v) ? v : 0);
        Register<double, int>((m, it) => (int)it);
        Register<int, int>((m, it) => it);

        RegisterNull(m => 0f);
        Register<float, float>((m, it) => it);
        Register<double, float>((m, it) => (float)it);

        RegisterNull(m => 0.0);
        Register<double, double>((m, it) => it);

        RegisterNull(m => (string?)null);
        Register<string, string>((m, it) => it);
        Register<double, string>((m, it) => it.ToString(CultureInfo.InvariantCulture));
    }

    private readonly Dictionary<(Type?, Type), Func<IDataMapper, object?, object?>> _converters = new();
    private readonly HashSet<Type> _interfaces = new();
}

public class DataMapperThrowable : DataMapper
{
    /// <summary>
    /// Never returns false: a failed lookup throws, naming both the source type and the target
    /// type.
    /// </summary>
    public override bool TryMap<TResult>(object? source, out TResult? result) where TResult : default
    {
        if (base.TryMap(source, out result))
            return true;
        throw new Exception(
            $"cannot convert '{source?.GetType()?.Name ?? "<null>"}' -> '{typeof(TResult).Name}'");
    }
}
