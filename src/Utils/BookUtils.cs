/*
 * Validates ISBN-10 and ISBN-13 strings and converts between the two forms. ISBN10 is built only
 * through TryParse, and ISBN13 through TryParse or from an ISBN10, so Value holds a string that
 * passed its checksum, and both types compare by that string. TryParseAny accepts either length:
 * it upgrades a ten-digit number by dropping its check digit, prefixing 978 and computing a new
 * check digit, and ToIsbn10 reverses that for 978 numbers.
 */
namespace Utils;

public sealed class ISBN10 {
    // https://en.wikipedia.org/wiki/International_Standard_Book_Number#ISBN-10_check_digits
    public readonly string Value;
    private ISBN10(string isbn10) {
        Value = isbn10;
    }
    
    public override string ToString() => Value;

    public override bool Equals(object obj) {
        if (obj is ISBN10 other && GetType() == obj.GetType() && Value.Equals(other.Value)) {
            return true;
        }
        return false;
    }

    public override int GetHashCode() => Value.GetHashCode();

    public static bool operator ==(ISBN10 a, ISBN10 b) {
        if (ReferenceEquals(a, b)) {
            return true;
        }
        if (a is null || b is null) {
            return false;
        }
        return a.Equals(b);
    }

    public static bool operator !=(ISBN10 a, ISBN10 b) {
        return !(a == b);
    }

    public static ISBN10 Parse(string s) {
        if (TryParse(s, out var parseResult)) {
            return parseResult;
        }
        throw new ArgumentException($"string '{s}' is not an ISBN10");
    }

    public static bool TryParse(string s, out ISBN10 result) {
        // Null or any length other than ten fails here. Example: 0306406152 gives
        // 0×10+3×9+0×8+6×7+4×6+0×5+6×4+1×3+5×2 = 130, and adding the check digit 2 gives 132, a
        // multiple of 11.
        if (s is { Length: 10 }) {
            var isbn10 = s;
            var sum = 0;
            for (var i = 0; i < 9; i++) {
                var c = isbn10[i];
                if (c < '0' || c > '9') {
                    result = null;
                    return false;
                }
                // Weights run from 10 down to 2 across the first nine digits.
                sum += (c - '0') * (10 - i);
            }
            var lastChar = isbn10[9];
            // X stands for a check value of 10. Lowercase x is accepted but stored as X, so both
            // spellings compare equal.
            if (lastChar == 'X') {
                sum += 10;
            } else if (lastChar == 'x') {
                isbn10 = isbn10.ToUpperInvariant();
                sum += 10;
            } else if (lastChar >= '0' && lastChar <= '9') {
                sum += lastChar - '0';
            } else {
                result = null;
                return false;
            }
            // A sum that isn't a multiple of 11 falls through to the failure below.
            if (sum % 11 == 0) {
                result = new ISBN10(isbn10);
                return true;
            }
        }
        result = null;
        return false;
    }
}

public class ISBN13 {
    // https://en.wikipedia.org/wiki/International_Standard_Book_Number#ISBN-13_check_digit_calculation
    public readonly string Value;
    /// <summary>
    /// A thirteen-character string starting with any other three characters is rejected, even with
    /// a valid check digit.
    /// </summary>
    private static IReadOnlyList<string> Isbn13Prefixes = ["978", "979", "290"];
    private ISBN13(string isbn13) {
        Value = isbn13;
    }

    public ISBN13(ISBN10 isbn10) {
        Value = Convert10To13(isbn10);
    }
    
    public override string ToString() => Value;
    /// <summary>
    /// Requires the exact runtime type, so an instance of a subclass never equals an ISBN13 with
    /// the same Value.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj is ISBN13 other && GetType() == obj.GetType() && Value.Equals(other.Value)) {
            return true;
        }
        return false;
    }

    public override int GetHashCode() => Value.GetHashCode();

    public static bool operator ==(ISBN13 a, ISBN13 b) {
        if (ReferenceEquals(a, b)) {
            return true;
        }
        if (a is null || b is null) {
            return false;
        }
        return a.Equals(b);
    }

    public static bool operator !=(ISBN13 a, ISBN13 b) {
        return !(a == b);
    }

    public static ISBN13 Parse(string s) {
        if (TryParse(s, out var parseResult)) {
            return parseResult;
        }
        throw new ArgumentException($"string '{s}' is not an ISBN13");
    }

    public static ISBN13 ParseAny(string s) {
        if (TryParseAny(s, out var parseResult)) {
            return parseResult;
        }
        throw new ArgumentException($"string '{s}' is not an ISBN10 or an ISBN13");
    }

    /// <summary>
    /// ISBN-10 is tried first. A string can't pass both checks, since they need lengths 10 and 13.
    /// </summary>
    public static bool TryParseAny(string s, out ISBN13 result) {
        if (ISBN10.TryParse(s, out var isbn10)) {
            result = new ISBN13(isbn10);
            return true;
        }
        return TryParse(s, out result);
    }

    public static bool TryParse(string s, out ISBN13 result) {
        if (s is { Length: 13 } && Isbn13Prefixes.Any(s.StartsWith)) {
            // Only ASCII '0' to '9' count, so subtracting '0' gives each digit's value.
            if (s.All(char.IsAsciiDigit)) {
                var digits = s.Select(it => it - '0').ToArray();
                // Digits at even indexes weigh 1 and those at odd indexes weigh 3. Example:
                // 978030640615 sums to 93.
                var sum = (
                    3 * (digits[1] + digits[3] + digits[5] + digits[7] + digits[9] + digits[11]) +
                    digits[0] + digits[2] + digits[4] + digits[6] + digits[8] + digits[10] 
                );    
                // The outer % 10 turns a remainder of 0 into check digit 0 instead of 10. For a
                // sum of 93 the check digit is (10 − 3) % 10 = 7.
                if (digits[12] == (10 - sum % 10) % 10) {
                    result = new ISBN13(s);
                    return true;
                }
            }
        }
        result = null;
        return false;
    }

    /// <summary>
    /// Uses the same weights as TryParse, so the result passes it: 0306406152 becomes
    /// 9780306406157.
    /// </summary>
    private static string Convert10To13(ISBN10 isbn10) {
        // drop ISBN-10's check digit and prepend the 978 prefix
        var isbn13WithoutChecksum = $"978{isbn10.Value.Substring(0, 9)}";
        // now, calculate the checksum
        var sum = 0;
        for (var i = 0; i < 12; i++) {
            var digit = isbn13WithoutChecksum[i] - '0';
            if (i % 2 == 0) {
                sum += digit;
            } else {
                sum += digit * 3;
            }
        }
        var d = (10 - sum % 10) % 10;
        isbn13WithoutChecksum += d.ToString();
        return isbn13WithoutChecksum;
    }
    
    /// <summary>
    /// Recomputes the ISBN-10 check digit from the nine digits after the prefix. Example: 030640615
    /// sums to 130, 130 % 11 = 9 and 11 − 9 = 2. A result of 10 becomes X, the outer % 11 turns 11
    /// into 0, and Parse re-checks the built string.
    /// </summary>
    public ISBN10 ToIsbn10() {
        if (Value.StartsWith("978")) {
            var isbn10WithoutChecksum = Value.Substring(3, 9);
            var sum = 0;
            for (var i = 0; i < 9; i++) {
                var c = isbn10WithoutChecksum[i];
                sum += (c - '0') * (10 - i);
            }
            var d = (11 - sum % 11) % 11;
            return d == 10 ? ISBN10.Parse($"{isbn10WithoutChecksum}X") : ISBN10.Parse($"{isbn10WithoutChecksum}{d}");
        }
        return null;  // we cannot convert 979 or 290 to isbn 10
    }
}
