/*
 * Adds typed load and save helpers on IStorage by converting values to and from strings. Each
 * loader calls LoadString with a null default, so a null result means nothing is stored, and it
 * returns the caller's default when the key is absent or the text does not parse. Doubles use the
 * invariant culture, integers use the current culture, and dates are stored as two tick counts.
 */
using System;
using System.Globalization;

namespace Services
{
    public static class StorageExtension
    {
        public static bool LoadBool(this IStorage storage, string key, bool defolt)
        {
            var value = storage.LoadString(key, null);
            if (value == null)
                return defolt;

            // Any stored text other than exactly "true" reads as false, including "True", rather
            // than returning the default.
            return value == "true";
        }

        public static void SaveBool(this IStorage storage, string key, bool value)
        {
            storage.SaveString(key, value ? "true" : "false");
        }

        public static int LoadInt(this IStorage storage, string key, int defolt)
        {
            var value = storage.LoadString(key, null);
            // TryParse uses the current culture, so a value saved under one culture setting is
            // read back under whatever setting is active at load time.
            if (value != null && int.TryParse(value, out var res))
            {
                return res;
            }

            return defolt;
        }

        public static void SaveInt(this IStorage storage, string key, int value)
        {
            storage.SaveString(key, value.ToString());
        }

        public static double LoadDouble(this IStorage storage, string key, double defolt)
        {
            var value = storage.LoadString(key, null);
            if (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var res))
            {
                return res;
            }

            return defolt;
        }

        public static void SaveDouble(this IStorage storage, string key, double value)
        {
            // The invariant culture keeps a dot as the decimal separator whatever the device
            // locale, matching LoadDouble.
            storage.SaveString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static DateTimeOffset LoadDateTime(this IStorage storage, string key, DateTimeOffset defolt)
        {
            var loadedText = storage.LoadString(key, null);
            if (loadedText == null)
                return defolt;

            // Format is ticks|offsetTicks. For example, 2000-01-01 00:00 at +02:00 is saved as
            // 630822816000000000|72000000000.
            var split = loadedText.Split('|');
            if(split.Length != 2)
            {
                return defolt;
            }

            if(!long.TryParse(split[0], out var ticks))
            {
                return defolt;
            }

            if (!long.TryParse(split[1], out var offset))
            {
                return defolt;
            }



            // The constructor throws if the offset is not whole minutes, exceeds 14 hours either
            // way, or puts the UTC time out of range; this code does not catch that.
            return new DateTimeOffset(ticks, new TimeSpan(offset));
        }

        public static void SaveDateTime(this IStorage storage, string key, DateTimeOffset value)
        {
            var str = $"{value.Ticks}|{value.Offset.Ticks}";
            storage.SaveString(key, str);

            // Reads the text back with a default one second away from value, so a failed parse
            // cannot equal value and gets reported. The != comparison compares UTC instants, not
            // offsets.
            var check = LoadDateTime(storage, key, value.AddSeconds(1));
            if(check != value)
            {
                // Only logs to the console; the saved text is left as written.
                Console.WriteLine($"SaveDateTime() ERROR {value} -> {str} -> {check}");
            }
        }
    }
}
