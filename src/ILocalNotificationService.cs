/*
 * Defines value types for deep links, scheduled local notifications and reactions to
 * notifications, plus a JSON codec for them. LocalNotificationRequest and NotificationReaction
 * copy their payloads on construction and compare by value, payload contents included.
 * NotificationDataMapper builds one DataMapper at type initialization with converters for these
 * types, their lists, string dictionaries, enums and timestamps. Decode, DecodeList and Encode go
 * through that shared instance and turn failures into a default, empty or null result. The Test
 * methods round-trip sample data through a freshly built mapper and throw if the result differs.
 */
namespace Services;

public class DeeplinkItem
{
    public readonly string Url;
    public readonly DateTimeOffset Timestamp;
        
    public DeeplinkItem(string url, DateTimeOffset timestamp)
    {
        Url = url;
        Timestamp = timestamp;
    }

    /// <summary>
    /// Converts the timestamp to the machine's local offset, so the text varies by time zone while
    /// Timestamp itself stays unchanged.
    /// </summary>
    public override string ToString() => $"{GetType().Name}({Timestamp.ToLocalTime()}, {Url})";
}
    
/// <summary>
/// Immutable description of one local notification. Equality covers every field and the whole
/// payload, so two requests whose payloads hold the same pairs in a different order are equal.
/// </summary>
public sealed class LocalNotificationRequest : IEquatable<LocalNotificationRequest>
{
    public readonly string Id;
    public readonly string Title;
    public readonly string Body;
    public readonly DateTimeOffset Time;
    public readonly IReadOnlyDictionary<string, string> Payload;

    public LocalNotificationRequest(string id, string title, string body, DateTimeOffset time, params (string key, string value)[] payload)
    {
        Id = id;
        Title = title;
        Body = body;
        Time = time;
        // Copies the pairs into a new dictionary, so later changes to the caller's array don't
        // reach Payload. ToDictionary throws if a key repeats, e.g. ("k","a") and ("k","b").
        Payload = payload.ToDictionary();
    }

    /// <summary>
    /// Rebuilds the payload as tuples to reuse the params constructor. The copy differs only in
    /// Time and the original stays untouched.
    /// </summary>
    public LocalNotificationRequest WithDate(DateTimeOffset time) {
        return new LocalNotificationRequest(Id, Title, Body, time, Payload.Select(it => (it.Key, it.Value)).ToArray());
    }

    /// <summary>
    /// Local-time stamp with hyphens instead of colons in the time part, e.g. 2008-07-06 05-04-03
    /// when the local offset is zero.
    /// </summary>
    public string Debug => Time.ToLocalTime().ToString("yyyy-MM-dd HH-mm-ss");
    
    public override string ToString() => $"{GetType().Name}({Id}, {Title}, {Body}, {Time}, {string.Join(", ", Payload.Select(it => $"[{it.Key}] => {it.Value}"))})";

    public override bool Equals(object obj) => Equals(obj as LocalNotificationRequest);
    public bool Equals(LocalNotificationRequest other) {
        if (other is null) {
            return false;
        }
        // DateTimeOffset.Equals compares instants, not offsets, so 05:04 at +00:00 equals 07:04 at
        // +02:00. The JSON codec relies on this because it decodes every time at offset zero.
        if (Id != other.Id || Title != other.Title || Body != other.Body || !Time.Equals(other.Time)) {
            return false;
        }
        // Equal counts plus every key of this payload being found with the same value in the other
        // means the two payloads hold exactly the same pairs.
        if (Payload.Count != other.Payload.Count) {
            return false;
        }
        foreach (var (key, value) in Payload) {
            if (!other.Payload.TryGetValue(key, out var other_value)) {
                return false;
            }
            if (value != other_value) {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Hashes only the payload's count, which equal requests always share. Requests that differ
    /// only in payload values collide but stay consistent with Equals.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id, Title, Body, Time, Payload.Count);
    /// <summary>
    /// Goes through the default comparer, so two nulls compare equal and one null compares unequal
    /// without calling Equals on null.
    /// </summary>
    public static bool operator ==(LocalNotificationRequest left, LocalNotificationRequest right) => EqualityComparer<LocalNotificationRequest>.Default.Equals(left, right);
    public static bool operator !=(LocalNotificationRequest left, LocalNotificationRequest right) => !(left == right);
}

public class NotificationDataMapper {
    private static readonly Logger Log = ServicesLoggerBuilder.Get();
    /// <summary>
    /// Both the shared instance and each test call this, so a converter added here takes effect in
    /// both.
    /// </summary>
    private static DataMapper BuildSystemJsonDataMapper() {
        var dataMapper = new DataMapper();

        dataMapper.RegisterBuiltin();
        dataMapper.RegisterInterface<System.Text.Json.Nodes.JsonValue>();

        // fromJson must read the same keys that toJson writes. The payload is read back as an
        // array of string pairs, which the last converter in this method builds from a JSON
        // object.
        dataMapper.RegisterJsonObject<LocalNotificationRequest>(
            fromJson: m => new LocalNotificationRequest(
                id: m.GetField<string>("id"),
                title: m.GetField<string>("title"),
                body: m.GetField<string>("body"),
                time: m.GetField<DateTimeOffset>("time"),
                payload: m.GetField<(string, string)[]>("payload")
            ),
            toJson: (m, v) => new System.Text.Json.Nodes.JsonObject {
                ["id"] = v.Id,
                ["title"] = v.Title,
                ["body"] = v.Body,
                ["time"] = m.Get<System.Text.Json.Nodes.JsonValue>(v.Time),
                ["payload"] = m.Get<System.Text.Json.Nodes.JsonObject>(v.Payload),
            }
        );

        // Unlike the request, the reaction's payload is read back as Dictionary<string, string>,
        // using the dictionary converter registered below.
        dataMapper.RegisterJsonObject<NotificationReaction>(
            fromJson: m => new NotificationReaction(
                source: m.GetField<NotificationSourceEnum>("source"),
                reaction: m.GetField<ReactionEnum>("reaction"),
                title: m.GetField<string>("title"),
                body: m.GetField<string>("body"),
                timestamp: m.GetField<DateTimeOffset>("timestamp"),
                payload: m.GetField<Dictionary<string, string>>("payload")
            ),
            toJson: (m, v) => new System.Text.Json.Nodes.JsonObject {
                ["source"] = m.Get<System.Text.Json.Nodes.JsonValue>(v.Source),
                ["reaction"] = m.Get<System.Text.Json.Nodes.JsonValue>(v.Reaction),
                ["title"] = v.Title,
                ["body"] = v.Body,
                ["timestamp"] = m.Get<System.Text.Json.Nodes.JsonValue>(v.Timestamp),
                ["payload"] = m.Get<System.Text.Json.Nodes.JsonObject>(v.Payload),
            }
        );

        // Timestamps travel as a decimal string of UTC ticks and come back with a zero offset. A
        // value created at +02:00 therefore returns as the same instant at +00:00, and Equals
        // still holds because it compares instants.
        dataMapper.Register<System.Text.Json.Nodes.JsonValue, DateTimeOffset>((m, it) => new DateTimeOffset(long.Parse((string)it), TimeSpan.Zero));
        dataMapper.Register<DateTimeOffset, System.Text.Json.Nodes.JsonValue>((m, it) => System.Text.Json.Nodes.JsonValue.Create(it.UtcTicks.ToString()));
        dataMapper.Register<System.Text.Json.Nodes.JsonValue, string>((m, it) => (string)it);
        dataMapper.RegisterJsonEnum(NotificationSourceEnum.None);
        dataMapper.RegisterJsonEnum(ReactionEnum.None);
        // List converters for both types; DecodeList and Test_3/Test_4 work with List<T> of them.
        dataMapper.RegisterJsonList<LocalNotificationRequest>();
        dataMapper.RegisterJsonList<NotificationReaction>();

        // Payload values are written as JSON strings and each is read back through the mapper as a
        // string, keeping the object's property names as keys.
        dataMapper.RegisterJsonObject<Dictionary<string, string>>(
            fromJson: m => m.Data.ToDictionary(it => it.Key,
                it => m.Mapper.Get<string>(it.Value)),
            toJson: (m, o) => {
                var ret = new System.Text.Json.Nodes.JsonObject();
                foreach (var (k, v) in o) {
                    ret[k] = v;
                }
                return ret;
            }
        );
        // Turns a payload object into key/value pairs in property order, matching the params
        // parameter of LocalNotificationRequest's constructor.
        dataMapper.Register<System.Text.Json.Nodes.JsonObject, (string, string)[]>((m, v) => v.Select(it => (it.Key, m.Get<string>(it.Value))).ToArray());

        return dataMapper;
    }

    /// <summary>
    /// Built once, when the type is first used, and shared by Decode and Encode.
    /// </summary>
    private static readonly DataMapper _notificationDataMapper = BuildSystemJsonDataMapper();

    /// <summary>
    /// A null or undecodable string yields a new empty list instead of null, so callers can iterate
    /// without a check.
    /// </summary>
    public static List<T> DecodeList<T>(string json) {
        return Decode<List<T>>(json) ?? [];
    }
    
    /// <summary>
    /// Null input, invalid JSON and JSON the mapper can't convert all return default(T), which is
    /// null for reference types. Parse and mapping exceptions are logged, not rethrown.
    /// </summary>
    public static T Decode<T>(string json) {
        try {
            if (json != null) {
                var jsonObj = System.Text.Json.Nodes.JsonNode.Parse(json);
                if (_notificationDataMapper.TryMap<T>(jsonObj, out var ret)) {
                    return ret;
                }
            }
        } catch (Exception ex) {
            Log.Error(ex);
        }
        return default;
    }
    
    /// <summary>
    /// Returns null when the mapper can't convert the item. A failure while serializing is written
    /// to the console rather than the log.
    /// </summary>
    public static string Encode<T>(T item) {
        if (_notificationDataMapper.TryMap<System.Text.Json.Nodes.JsonNode>(item, out var jsonObj)) {
            try {
                return jsonObj.ToJsonString();
            } catch (Exception ex) {
                Console.WriteLine(ex);
            }
        }
        return null;
    }

    /// <summary>
    /// Runs the four round-trip checks in order; the first mismatch throws and skips the rest.
    /// </summary>
    public static void TestAll() {
        Test_1();
        Test_2();
        Test_3();
        Test_4();
    }

    public static void Test_1() {
        var dataMapper = BuildSystemJsonDataMapper();
        var data = new NotificationReaction(
            source: NotificationSourceEnum.Remote,
            reaction: ReactionEnum.OpenedByUser,
            title: "title_2",
            body: "body_3",
            timestamp: new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
            payload: new Dictionary<string, string> {
                ["payload_key_4"] = "payload_value_5",
                ["payload_key_6"] = "payload_value_7",
            }
        );
        // Encodes, serializes to text, parses back and decodes, so the check covers the string
        // form and not only the node tree.
        var str = dataMapper.Get<System.Text.Json.Nodes.JsonNode>(data).ToJsonString();
        var ret1 = System.Text.Json.Nodes.JsonNode.Parse(str);
        var ret2 = dataMapper.Get<NotificationReaction>(ret1);
        if (!data.Equals(ret2)) {
            throw new();
        }
        Console.WriteLine("==== TEST ==== str1:" + str);
    }

    public static void Test_2() {
        var dataMapper = BuildSystemJsonDataMapper();
        var data = new LocalNotificationRequest(
            id: "id_1",
            title: "title_2",
            body: "body_3",
            time: new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
            payload: [
                ("payload_key_4", "payload_value_5"),
                ("payload_key_6", "payload_value_7"),
            ]
        );
        var str = dataMapper.Get<System.Text.Json.Nodes.JsonNode>(data).ToJsonString();
        var ret1 = System.Text.Json.Nodes.JsonNode.Parse(str);
        var ret2 = dataMapper.Get<LocalNotificationRequest>(ret1);
        if (!data.Equals(ret2)) {
            throw new();
        }
        Console.WriteLine("==== TEST ==== str1:" + str);
    }

    public static void Test_3() {
        var dataMapper = BuildSystemJsonDataMapper();
        var data = new List<LocalNotificationRequest>() {
            new LocalNotificationRequest(
                id: "id_1",
                title: "title_2",
                body: "body_3",
                time: new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
                payload: [
                    ("payload_key_4", "payload_value_5"),
                    ("payload_key_6", "payload_value_7"),
                ]
            ),
            new LocalNotificationRequest(
                id: "id_11",
                title: "title_12",
                body: "body_13",
                time: new DateTimeOffset(2018, 7, 16, 15, 14, 13, TimeSpan.Zero),
                payload: [
                    ("payload_key_14", "payload_value_15"),
                    ("payload_key_16", "payload_value_17"),
                ]
            ),
        };
        var str = dataMapper.Get<System.Text.Json.Nodes.JsonNode>(data).ToJsonString();
        var ret1 = System.Text.Json.Nodes.JsonNode.Parse(str);
        var ret2 = dataMapper.Get<List<LocalNotificationRequest>>(ret1);
        // SequenceEqual compares position by position with each request's Equals, so a reordered
        // list fails.
        if (!data.SequenceEqual(ret2)) {
            throw new();
        }
        Console.WriteLine("==== TEST ==== str1:" + str);
    }

    public static void Test_4() {
        var dataMapper = BuildSystemJsonDataMapper();
        var data = new List<NotificationReaction>() {
            new NotificationReaction(
                source: NotificationSourceEnum.Remote,
                reaction: ReactionEnum.OpenedByUser,
                title: "title_2",
                body: "body_3",
                timestamp: new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
                payload: new Dictionary<string, string> {
                    ["payload_key_4"] = "payload_value_5",
                    ["payload_key_6"] = "payload_value_7",
                }
            ),
            new NotificationReaction(
                source: NotificationSourceEnum.Remote,
                reaction: ReactionEnum.OpenedByUser,
                title: "title_12",
                body: "body_13",
                timestamp: new DateTimeOffset(2018, 7, 16, 15, 14, 13, TimeSpan.Zero),
                payload: new Dictionary<string, string> {
                    ["payload_key_14"] = "payload_value_15",
                    ["payload_key_16"] = "payload_value_17",
                }
            ),
        };
        var str = dataMapper.Get<System.Text.Json.Nodes.JsonNode>(data).ToJsonString();
        var ret1 = System.Text.Json.Nodes.JsonNode.Parse(str);
        var ret2 = dataMapper.Get<List<NotificationReaction>>(ret1);
        if (!data.SequenceEqual(ret2)) {
            throw new();
        }
        Console.WriteLine("==== TEST ==== str1:" + str);
    }
}

/// <summary>
/// Record of how a notification was handled. Like LocalNotificationRequest, it copies its payload
/// in the constructor and compares by value.
/// </summary>
public sealed class NotificationReaction : IEquatable<NotificationReaction>
{
    public readonly NotificationSourceEnum Source;
    public readonly ReactionEnum Reaction;
    public readonly string Title;
    public readonly string Body;
    public readonly DateTimeOffset Timestamp;
    public readonly IReadOnlyDictionary<string, string> Payload;

    public NotificationReaction(NotificationSourceEnum source, ReactionEnum reaction, string title, string body, DateTimeOffset timestamp, IReadOnlyDictionary<string, string> payload)
    {
        Source = source;
        Reaction = reaction;
        Title = title;
        Body = body;
        Timestamp = timestamp;
        Payload = payload.ToDictionary();
    }

    public string Debug => Timestamp.ToLocalTime().ToString("yyyy-MM-dd HH-mm-ss");
    
    public override string ToString() => $"{GetType().Name}({Source}, {Reaction}, {Title}, {Body}, {Timestamp}, {string.Join(", ", Payload.Select(it => $"[{it.Key}] => {it.Value}"))})";

    /// <summary>
    /// Returns null when the key is absent.
    /// </summary>
    public string GetPayload(string key) {
        string ret = null;
        Payload?.TryGetValue(key, out ret);
        return ret;
    }

    /// <summary>
    /// Timestamp is the moment the reaction is created, not the request's scheduled Time, and the
    /// request's Id is not carried over.
    /// </summary>
    public static NotificationReaction From(ReactionEnum reaction, LocalNotificationRequest request) {
        return new NotificationReaction(
            source: NotificationSourceEnum.Local,
            reaction: reaction,
            title: request.Title,
            body: request.Body,
            timestamp: DateTimeOffset.Now,
            payload: request.Payload
        );
    }

    /// <summary>
    /// Keeps the original Timestamp; only Reaction changes.
    /// </summary>
    public NotificationReaction ChangeReaction(ReactionEnum reaction) {
        return new NotificationReaction(
            source: Source,
            reaction: reaction,
            title: Title,
            body: Body,
            timestamp: Timestamp,
            payload: Payload
        );
    }

    /// <summary>
    /// Restamps with the current time and keeps everything else.
    /// </summary>
    public NotificationReaction ChangeTimestamp() {
        return new NotificationReaction(
            source: Source,
            reaction: Reaction,
            title: Title,
            body: Body,
            timestamp: DateTimeOffset.Now,
            payload: Payload
        );
    }

    public override bool Equals(object obj) => Equals(obj as NotificationReaction);
    public bool Equals(NotificationReaction other) {
        if (other is null) {
            return false;
        }
        if (Source != other.Source || Reaction != other.Reaction || Title != other.Title || Body != other.Body || !Timestamp.Equals(other.Timestamp)) {
            return false;
        }
        if (Payload.Count != other.Payload.Count) {
            return false;
        }
        foreach (var (key, value) in Payload) {
            if (!other.Payload.TryGetValue(key, out var other_value)) {
                return false;
            }
            if (value != other_value) {
                return false;
            }
        }
        return true;
    }
    public override int GetHashCode() => HashCode.Combine(Source, Reaction, Title, Body, Timestamp, Payload.Count);
    public static bool operator ==(NotificationReaction left, NotificationReaction right) => EqualityComparer<NotificationReaction>.Default.Equals(left, right);
    public static bool operator !=(NotificationReaction left, NotificationReaction right) => !(left == right);
}
