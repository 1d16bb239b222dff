namespace Calritix.Platform.Validation;

/// <summary>
/// Checks Turkish tax identities: the TC Kimlik No of an individual (11 digits, two check digits)
/// and the VKN of an organisation (10 digits, one check digit). Never throws.
/// </summary>
public static class TaxIdentityValidator
{
    public static bool IsValid(string? value, bool isIndividual)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        return isIndividual ? IsValidNationalId(trimmed) : IsValidTaxNumber(trimmed);
    }

    /// <summary>True when the value is either a valid TC Kimlik No or a valid VKN.</summary>
    public static bool IsValidEither(string? value)
    {
        return IsValid(value, true) || IsValid(value, false);
    }

    private static bool IsValidNationalId(string value)
    {
        if (value.Length != 11 || !value.All(char.IsAsciiDigit) || value[0] == '0')
        {
            return false;
        }

        var d = value.Select(c => c - '0').ToArray();
        var odd = d[0] + d[2] + d[4] + d[6] + d[8];
        var even = d[1] + d[3] + d[5] + d[7];
        var tenth = ((odd * 7) - even) % 10;
        if (tenth < 0)
        {
            tenth += 10;
        }

        if (d[9] != tenth)
        {
            return false;
        }

        return d[10] == d.Take(10).Sum() % 10;
    }

    private static bool IsValidTaxNumber(string value)
    {
        if (value.Length != 10 || !value.All(char.IsAsciiDigit))
        {
            return false;
        }

        var sum = 0;
        for (var i = 0; i < 9; i++)
        {
            var digit = value[i] - '0';
            var shifted = (digit + 9 - i) % 10;
            if (shifted == 0)
            {
                continue;
            }

            var weighted = shifted * (int)Math.Pow(2, 9 - i) % 9;
            sum += weighted == 0 ? 9 : weighted;
        }

        var check = (10 - (sum % 10)) % 10;
        return value[9] - '0' == check;
    }
}
