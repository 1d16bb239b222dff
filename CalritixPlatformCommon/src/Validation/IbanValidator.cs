using System.Numerics;

namespace Calritix.Platform.Validation;

/// <summary>
/// IBAN helpers. Normalize removes white space and upper-cases; IsValidTurkish accepts only a
/// Turkish IBAN ("TR" and 24 digits) whose ISO 13616 mod-97 check gives 1.
/// </summary>
public static class IbanValidator
{
    private const int TurkishIbanLength = 26;

    public static string Normalize(string value)
    {
        return new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
    }

    public static bool IsValidTurkish(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var iban = Normalize(value);
        if (iban.Length != TurkishIbanLength || !iban.StartsWith("TR", StringComparison.Ordinal)
            || !iban.Skip(2).All(char.IsAsciiDigit))
        {
            return false;
        }

        var rearranged = iban[4..] + iban[..4];
        var numeric = string.Concat(rearranged.Select(c => char.IsAsciiDigit(c) ? c.ToString() : (c - 'A' + 10).ToString()));
        return BigInteger.Parse(numeric) % 97 == 1;
    }
}
