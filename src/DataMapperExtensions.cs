/*
 * Registers the stock converters between JSON values and string, float, int and DateTimeOffset,
 * plus string lists, on a DataMapper. Each type is covered in both directions: read from JsonValue
 * or JsonNode, and written back to JsonNode.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Services;

public static partial class DataMapperExtensions
{
    public static void RegisterJsonBuiltin(this DataMapper mapper)
    {
        RegisterJsonList<string>(mapper);

        mapper.RegisterInterface<JsonValue>();
        mapper.RegisterInterface<JsonNode>();

        mapper.Register<JsonValue, string>((IDataMapper m, JsonValue it) =>
        {
            switch (it.GetValueKind())
            {
                case JsonValueKind.String:
                    return (string)it;

                // A number is returned as its JSON text, e.g. 2.5 becomes "2.5".
                case JsonValueKind.Number:
                    return it.ToString();

                default:
                    return (string)it;
            }
        });
        mapper.Register<string, JsonNode>((m, it) => it);

        mapper.Register<JsonValue, float>((m, it) =>
        {
            switch (it.GetValueKind())
            {
                // A quoted number such as "2.5" is read with the invariant culture, as JSON text
                // is culture-free.
                case JsonValueKind.String:
                    return float.Parse((string)it, CultureInfo.InvariantCulture);

                case JsonValueKind.Number:
                    return (float)it;

                default:
                    return (float)it;
            }
        });
        mapper.Register<float, JsonNode>((m, it) => it);

        mapper.Register<JsonValue, int>((m, it) =>
        {
            switch (it.GetValueKind())
            {
                // A quoted integer such as "42" is parsed with the invariant culture; text with a
                // fraction, such as "2.5", makes int.Parse throw a FormatException.
                case JsonValueKind.String:
                    return int.Parse((string)it, CultureInfo.InvariantCulture);

                case JsonValueKind.Number:
                    return (int)it;

                default:
                    return (int)it;
            }
        });
        mapper.Register<int, JsonNode>((m, it) => it);
    }

    public static void RegisterJsonDateTimeOffset(this DataMapper mapper)
    {
        // Written as the UTC tick count, so the offset is lost: a value at +03:00 reads back as
        // the same instant with a zero offset.
        mapper.Register<DateTimeOffset, JsonNode>((m, v) => v.UtcTicks);
        mapper.Register<JsonNode, DateTimeOffset>((m, v) =>
        {
            if (v.GetValueKind() == JsonValueKind.Number)
            {
                return new DateTimeOffset((long)v, TimeSpan.Zero);
            }

            // Only numeric tick values can be read; any other JSON kind throws.
            throw new NotImplementedException();
        });
    }

}
