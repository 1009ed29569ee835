/*
 * Extension helpers on the data mapper that read typed values out of loosely typed containers and
 * register converters between JSON nodes and .NET values. Every Get and GetList reader goes
 * through TryMap and turns a failure into default(T) or skips the item. The Register helpers wrap
 * user delegates or these readers in closures passed to DataMapper.Register, so each conversion
 * resolves nested types through the mapper it receives at call time.
 */
using System.Text.Json.Nodes;

namespace Services;

public static partial class DataMapperExtensions
{
    /// <summary>
    /// A failed mapping and a mapped default value such as 0 or null give the same result, so
    /// callers that must tell them apart use TryMap directly.
    /// </summary>
    public static T Get<T>(this IDataMapper mapper, object value)
    {
        return mapper.TryMap<T>(value, out T result) ? result : default;
    }

    /// <summary>
    /// A missing key and a failed mapping both yield default(T).
    /// </summary>
    public static T Get<T>(this IDataMapper mapper,
        Dictionary<string, object> dict, string key)
    {
        if (dict.TryGetValue(key, out object? value) &&
            mapper.TryMap<T>(value, out T result))
        {
            return result;
        }

        return default;
    }

    public static T Get<T>(this IDataMapper mapper,
        List<object> list, int index)
    {
        // An index at or past Count yields default(T), as does a failed mapping.
        if (index < list.Count)
        {
            object value = list[index];
            if (mapper.TryMap<T>(value, out T result))
            {
                return result;
            }
        }

        return default;
    }

    /// <summary>
    /// Lazy: mapping runs while the result is enumerated, and failed items are dropped, so if the
    /// second of three items fails the result has two items and the third input sits at index 1.
    /// </summary>
    public static IEnumerable<T> GetList<T>(this IDataMapper mapper,
        List<object> list)
    {
        foreach (var item in list)
        {
            if (mapper.TryMap<T>(item, out var res))
            {
                yield return res;
            }
        }
    }

    public static IEnumerable<TResult> GetList<TSource, TResult>(this IDataMapper mapper,
        List<TSource> list)
    {
        foreach (var item in list)
        {
            if (mapper.TryMap<TResult>(item, out var res))
            {
                yield return res;
            }
        }
    }

    [Obsolete]
    public static void RegisterDictStrObj<TResult>(this DataMapper mapper,
        Func<IDataMapper, Dictionary<string, object>, TResult> func)
    {
        mapper.Register(func);
    }

    /// <summary>
    /// The delegate receives a context that pairs the mapper of the current call with the
    /// dictionary, so it can read fields with Get&lt;T&gt;(key).
    /// </summary>
    public static void RegisterDictStrObj<TResult>(this DataMapper mapper,
        Func<DictStrObjCtx, TResult> func)
    {
        mapper.Register<Dictionary<string, object>, TResult>(
            (m, d) => func(new DictStrObjCtx(m, d)));
    }

    public static void RegisterListObjToArr<TResult>(this DataMapper mapper)
    {
        // Items that fail to map are dropped, so the array can be shorter than the list.
        mapper.Register<List<object>, TResult[]>((m, it) => GetList<TResult>(m, it).ToArray());
    }

    [Obsolete]
    public static void RegisterListToList<TSource, TResult>(this DataMapper mapper)
    {
        mapper.Register<List<TSource>, List<TResult>>(
            (m, it) => GetList<TSource, TResult>(m, it).ToList());
    }

    [Obsolete]
    public static void RegisterDictToDict<TSource, TResult>(this DataMapper mapper)
    {
        // Values that fail to map are kept as default(TResult), so every key survives.
        mapper.Register<Dictionary<string, TSource>, Dictionary<string, TResult>>(
            (m, it) => it.ToDictionary(p => p.Key, p => m.Get<TResult>(p.Value)));
    }

    public static void RegisterJsonEnum<TEnum>(this DataMapper mapper,
        TEnum defaultValue)
        where TEnum : struct
    {
        // Text that does not parse as a TEnum member falls back to defaultValue instead of
        // failing; the reverse direction writes the member name, so values round-trip by name.
        mapper.Register<JsonValue, TEnum>((m, it) =>
        {
            return Enum.TryParse((string)it, out TEnum result) ? result : defaultValue;
        });
        mapper.Register<TEnum, JsonValue>((m, it) => JsonValue.Create(it.ToString()));
    }

    public static void RegisterJsonList<T>(this DataMapper mapper)
    {
        // Elements that fail to map become default(T) rather than being dropped, so the list keeps
        // the array's length and order.
        mapper.Register<JsonArray, List<T>>((m, it) =>
        {
            var res = new List<T>();
            foreach (var node in it)
            {
                res.Add(m.Get<T>(node));
            }

            return res;
        });

        // Both List<T> and T[] are registered against JsonArray and JsonNode, so a request for
        // either target type finds a converter.
        mapper.Register<List<T>, JsonArray>(ToJsonArray);
        mapper.Register<List<T>, JsonNode>(ToJsonArray);
        mapper.Register<T[], JsonArray>(ToJsonArray);
        mapper.Register<T[], JsonNode>(ToJsonArray);
    }

    public static void RegisterJsonObject<T>(this DataMapper mapper,
        Func<JsonObjectHelper, T> fromJson,
        Func<IDataMapper, T, JsonObject> toJson)
    {
        mapper.Register<JsonObject, T>((m, o) => fromJson(new JsonObjectHelper(m, o)));

        // With a null toJson only the JSON-to-T direction is registered.
        if (toJson != null)
        {
            mapper.Register(toJson);
            mapper.Register<T, JsonNode>(toJson);
        }
    }

    /// <summary>
    /// A null list gives null; an element that fails to map becomes a null entry, so the array
    /// keeps the list's count.
    /// </summary>
    internal static JsonArray? ToJsonArray<T>(IDataMapper m, IReadOnlyList<T?>? list)
    {
        if (list == null)
        {
            return null;
        }

        var res = new JsonArray();
        foreach (var it in list)
        {
            var j = m.Get<JsonNode>(it);
            res.Add(j);
        }

        return res;
    }


    [Obsolete]
    public readonly struct DictStrObjCtx
    {
        public readonly IDataMapper Mapper;
        public readonly Dictionary<string, object> Data;

        public DictStrObjCtx(IDataMapper mapper, Dictionary<string, object> data)
        {
            Mapper = mapper;
            Data = data;
        }

        public T Get<T>(string key)
        {
            return Mapper.Get<T>(Data, key);
        }
    }

    public readonly struct JsonObjectHelper
    {
        public readonly IDataMapper Mapper;
        public readonly JsonObject Data;

        public JsonObjectHelper(IDataMapper mapper, JsonObject data)
        {
            Mapper = mapper;
            Data = data;
        }

        /// <summary>
        /// Sorted with the default string comparer, not in document order, and rebuilt on each
        /// access.
        /// </summary>
        public IReadOnlyList<string> Keys => Data.Select(it => it.Key).Order().ToList();

        public bool HasField(string key)
        {
            return Data.ContainsKey(key);
        }

        public T GetField<T>(string key)
        {
            return Mapper.Get<T>(Data[key]);
        }

        /// <summary>
        /// Returns false when the key is absent or the value cannot be mapped; a key holding JSON
        /// null still reaches TryMap.
        /// </summary>
        public bool TryGetField<T>(string key, out T result)
        {
            if (HasField(key))
            {
                return Mapper.TryMap(Data[key], out result);
            }

            result = default;
            return false;
        }
    }

}
