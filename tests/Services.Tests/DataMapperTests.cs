/*
 * Tests DataMapper and DataMapperThrowable. They cover RegisterBuiltin conversions between text,
 * numbers and bools, null handling in TryMap, interface fallback, and lists and dictionaries. They
 * then cover the JSON registrations for JsonNode values, enums, DateTimeOffset and records built
 * through a field helper. The number tests run under non-invariant cultures to show that parsing
 * of number text does not follow the current culture.
 */
using System.Globalization;
using System.Text.Json.Nodes;

namespace Services.Tests;

public class DataMapperTests
{
    private interface IShape { }
    private class Square : IShape { }

    [Fact]
    public void BuiltinConvertsValuesAndNull()
    {
        var mapper = new DataMapper();
        mapper.RegisterBuiltin();
        // Upper-case "TRUE" is accepted, but "1" gives false rather than true.
        Assert.True(mapper.Get<bool>("TRUE"));
        Assert.False(mapper.Get<bool>("1"));
        Assert.True(mapper.Get<bool>(true));
        Assert.Equal(42, mapper.Get<int>("42"));
        // Unparsable text gives 0 instead of failing, and a double is truncated toward zero: -2.9
        // becomes -2.
        Assert.Equal(0, mapper.Get<int>("abc"));
        Assert.Equal(-2, mapper.Get<int>(-2.9));
        Assert.Equal(7, mapper.Get<int>(7));
        Assert.Equal(1.5f, mapper.Get<float>(1.5));
        Assert.Equal(2.5f, mapper.Get<float>(2.5f));
        Assert.Equal(0.25, mapper.Get<double>(0.25));
        Assert.Equal("x", mapper.Get<string>("x"));
        Assert.Equal("1.5", mapper.Get<string>(1.5));

        // TryMap of null succeeds with the target's default, 0 for int and null for string, while
        // Int32 to Guid, which RegisterBuiltin does not cover, returns false.
        Assert.True(mapper.TryMap<int>(null, out var zero));
        Assert.Equal(0, zero);
        Assert.True(mapper.TryMap<string>(null, out var text));
        Assert.Null(text);
        Assert.False(mapper.TryMap<Guid>(1, out _));
    }

    [Fact]
    public void InterfaceFallbackAndThrowableError()
    {
        var mapper = new DataMapperThrowable();
        mapper.Register<IShape, string>((m, it) => "shape");
        // A converter registered for IShape is not used for a Square until
        // RegisterInterface<IShape> makes the mapper try that interface for implementing types.
        Assert.Throws<Exception>(() => mapper.Get<string>(new Square()));
        mapper.RegisterInterface<IShape>();
        Assert.Equal("shape", mapper.Get<string>(new Square()));

        // Where TryMap would return false, DataMapperThrowable throws with both type names in the
        // message.
        var ex = Assert.Throws<Exception>(() => mapper.Get<Guid>(1));
        Assert.Equal("cannot convert 'Int32' -> 'Guid'", ex.Message);
    }

    [Fact]
    public void ListsAndDictionaries()
    {
        var mapper = new DataMapper();
        mapper.RegisterBuiltin();
        mapper.RegisterListObjToArr<int>();
        // Guid.Empty cannot become an int and is dropped rather than mapped to 0, and 2.5
        // truncates to 2, so the list maps to [1, 2].
        var list = new List<object> { "1", Guid.Empty, 2.5 };
        Assert.Equal([1, 2], mapper.GetList<int>(list));
        Assert.Equal([1, 2], mapper.Get<int[]>(list));
        // Indexed Get reads the source list, not the mapped one: index 2 holds 2.5, giving 2, and
        // index 3 is past the end, giving 0.
        Assert.Equal(2, mapper.Get<int>(list, 2));
        Assert.Equal(0, mapper.Get<int>(list, 3));

        // The factory gets a context over the dictionary; ctx.Get<int>("count") turns the string
        // "3" into 3, so the array has three slots.
        mapper.RegisterDictStrObj(ctx => new Square[ctx.Get<int>("count")]);
        var dict = new Dictionary<string, object> { ["count"] = "3" };
        Assert.Equal(3, mapper.Get<Square[]>(dict).Length);
        Assert.Equal(3, mapper.Get<int>(dict, "count"));
        Assert.Equal(0, mapper.Get<int>(dict, "missing"));
    }
}

public class JsonMapperTests
{
    private enum Color { None, Red }
    private record Point(int X, float Y, Color Color, DateTimeOffset Time, List<string> Tags);

    /// <summary>
    /// RegisterJsonEnum takes Color.None, which the enum assertions show is returned for any name
    /// that does not match.
    /// </summary>
    private static DataMapper Build()
    {
        var mapper = new DataMapper();
        mapper.RegisterJsonBuiltin();
        mapper.RegisterJsonDateTimeOffset();
        mapper.RegisterJsonEnum(Color.None);
        return mapper;
    }

    [Fact]
    public void BuiltinConvertsJsonValues()
    {
        var mapper = Build();
        Assert.Equal(["a", "b"], mapper.Get<List<string>>(JsonNode.Parse("[\"a\", \"b\"]")));
        Assert.Equal("[\"a\",\"b\"]", mapper.Get<JsonNode>(new[] { "a", "b" }).ToJsonString());
        // A JSON number converts to its text, and a JSON string of digits converts to int.
        Assert.Equal("7", mapper.Get<string>(JsonNode.Parse("7")));
        Assert.Equal(7, mapper.Get<int>(JsonNode.Parse("\"7\"")));
        Assert.Equal("7", mapper.Get<JsonNode>(7).ToJsonString());
        Assert.Equal(Color.Red, mapper.Get<Color>(JsonNode.Parse("\"Red\"")));
        // Names match case-sensitively, so "red" falls back to Color.None.
        Assert.Equal(Color.None, mapper.Get<Color>(JsonNode.Parse("\"red\"")));
        Assert.Equal("\"Red\"", mapper.Get<JsonValue>(Color.Red).ToJsonString());
    }

    [Theory]
    [InlineData("de-DE")]
    [InlineData("he-IL")]
    public void NumberTextIsCultureFree(string name)
    {
        // Restored in the finally block so a failing assertion does not leave the changed culture
        // for later tests on this thread.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(name);
        try
        {
            var mapper = Build();
            Assert.Equal(2.5f, mapper.Get<float>(JsonNode.Parse("\"2.5\"")));
            Assert.Equal(2.5f, mapper.Get<float>(JsonNode.Parse("2.5")));
            Assert.Equal(-5, mapper.Get<int>(JsonNode.Parse("\"-5\"")));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void JsonObjectRoundTripsThroughHelper()
    {
        var mapper = Build();
        string[] keys = null;
        mapper.RegisterJsonObject<Point>(
            fromJson: h =>
            {
                // Captured so the test can check that the helper lists keys as color, tags, time,
                // x, y, not in the order toJson wrote them.
                keys = h.Keys.ToArray();
                Assert.False(h.TryGetField<int>("missing", out _));
                Assert.False(h.HasField("missing"));
                // y is read with TryGetField, so a missing field would give -1 instead of failing;
                // the other fields use GetField.
                return new Point(h.GetField<int>("x"), h.TryGetField<float>("y", out var y) ? y : -1,
                    h.GetField<Color>("color"), h.GetField<DateTimeOffset>("time"), h.GetField<List<string>>("tags"));
            },
            toJson: (m, p) => new JsonObject
            {
                ["x"] = p.X, ["y"] = p.Y, ["color"] = m.Get<JsonValue>(p.Color),
                ["time"] = m.Get<JsonNode>(p.Time), ["tags"] = m.Get<JsonNode>(p.Tags),
            });
        var point = new Point(3, 1.5f, Color.Red, new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(3)), ["t"]);

        // Serialising to text and parsing again means fromJson sees only what survives as JSON.
        var json = mapper.Get<JsonNode>(point).ToJsonString();
        var back = mapper.Get<Point>(JsonNode.Parse(json));
        Assert.Equal(["color", "tags", "time", "x", "y"], keys);
        Assert.Equal((point.X, point.Y, point.Color, point.Tags[0]), (back.X, back.Y, back.Color, back.Tags[0]));
        // The time compares equal as an instant, but the +3 hour offset is not preserved and comes
        // back as zero.
        Assert.Equal(point.Time, back.Time);
        Assert.Equal(TimeSpan.Zero, back.Time.Offset);
    }
}
