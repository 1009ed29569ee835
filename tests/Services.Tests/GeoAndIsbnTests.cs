/*
 * Tests GeoPoint distances, metre offsets, interpolation and its latitude check. It also tests the
 * ISBN10 and ISBN13 types: parsing, conversion between the two forms, equality, the X check digit,
 * and refusal of bad input.
 */
using Utils;

namespace Services.Tests;

public class GeoTests
{
    [Fact]
    public void DistancesOffsetsAndLerp()
    {
        var minsk = GeoServiceStub.Minsk;
        // A one-degree step along either axis at the equator is about 111.19 km.
        Assert.Equal(111.19, new GeoPoint(0, 0).GetDistanceInKm(new GeoPoint(1, 0)), 2);
        Assert.Equal(111.19, new GeoPoint(0, 0).GetDistanceInKm(new GeoPoint(0, 1)), 2);

        // AddEast and AddNorth take metres: 250 keeps the latitude and lands 0.25 km away, and
        // negative values move west or south.
        var east = minsk.AddEast(250);
        Assert.Equal((minsk.Latitude, 0.25), (east.Latitude, Math.Round(minsk.GetDistanceInKm(east), 6)));
        Assert.True(east.Longitude > minsk.Longitude);
        var north = minsk.AddNorth(40);
        Assert.Equal((minsk.Longitude, 0.04), (north.Longitude, Math.Round(minsk.GetDistanceInKm(north), 6)));
        Assert.True(north.Latitude > minsk.Latitude);
        var west = minsk.AddEast(-250);
        Assert.True(west.Longitude < minsk.Longitude);
        Assert.Equal(0.25, minsk.GetDistanceInKm(west), 6);
        var south = minsk.AddNorth(-40);
        Assert.True(south.Latitude < minsk.Latitude);
        Assert.Equal(0.04, minsk.GetDistanceInKm(south), 6);
        // At latitude 90 a move east leaves the position unchanged, so the distance is 0.
        Assert.Equal(0, new GeoPoint(0, 90).GetDistanceInKm(new GeoPoint(0, 90).AddEast(10)), 6);

        // Lerp at 0.5 gives the midpoint as a tuple: (10, 20) and (20, 40) give (15, 30).
        var (x, y) = new GeoPoint(10, 20).Lerp(new GeoPoint(20, 40), 0.5);
        Assert.Equal((15.0, 30.0), (x, y));
    }

    [Fact]
    public void LatitudeOutOfRangeIsRefused()
    {
        // Latitude beyond 90 either way throws NotImplementedException, not ArgumentException.
        Assert.Throws<NotImplementedException>(() => new GeoPoint(0, 91));
        Assert.Throws<NotImplementedException>(() => new GeoPoint(0, -90.5));
    }
}

public class IsbnTests
{
    [Fact]
    public void ParsesAndConvertsBothForms()
    {
        var isbn10 = ISBN10.Parse("0306406152");
        var isbn13 = ISBN13.Parse("9780306406157");
        // The check digit is recomputed with weights 1 and 3 over 978030640615: the sum is 93, and
        // 10 - 3 gives 7.
        Assert.Equal(isbn13, new ISBN13(isbn10));
        Assert.True(isbn10 == isbn13.ToIsbn10());
        Assert.Equal(isbn13, ISBN13.ParseAny("0306406152"));
        Assert.Equal(isbn13, ISBN13.ParseAny("9780306406157"));
        Assert.True(ISBN13.TryParseAny("9780306406157", out var any) && any == isbn13);
        Assert.True(ISBN10.TryParse("0306406152", out var parsed10) && parsed10.Equals(isbn10));
        Assert.Equal(isbn10.GetHashCode(), ISBN10.Parse("0306406152").GetHashCode());
    }

    [Fact]
    public void XCheckDigitAndPrefixRules()
    {
        var withX = ISBN10.Parse("080442957X");
        Assert.Equal(withX, ISBN10.Parse("080442957x"));
        // Lower-case x is the same check digit, and the ISBN-13 form recomputes its own, here 3,
        // instead of keeping X.
        Assert.Equal("9780804429573", new ISBN13(withX).Value);
        Assert.Equal(withX, ISBN13.Parse("9780804429573").ToIsbn10());
        // A 979 prefix has no ten-digit form, so ToIsbn10 returns null.
        Assert.Null(ISBN13.Parse("9791234567896").ToIsbn10());
    }

    [Fact]
    public void BadInputIsRefused()
    {
        // Cases: null, a wrong check digit, X before the last place, a non-digit, nine characters,
        // a wrong ISBN-13 check digit, the prefix 123, and a non-ASCII digit.
        foreach (var s in new[] { null, "0306406151", "03064061X2", "030640615?", "030640615", "9780306406158", "1230306406157", "978\u0660306406155" })
        {
            // On failure TryParseAny leaves result null, and ParseAny throws ArgumentException for
            // the same input.
            Assert.False(ISBN13.TryParseAny(s, out var result));
            Assert.Null(result);
            Assert.Throws<ArgumentException>(() => ISBN13.ParseAny(s));
        }
        Assert.Throws<ArgumentException>(() => ISBN10.Parse("9780306406157"));
        Assert.Throws<ArgumentException>(() => ISBN13.Parse("0306406152"));
    }
}
