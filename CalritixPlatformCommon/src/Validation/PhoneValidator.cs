namespace Calritix.Platform.Validation;

/// <summary>
/// Checks a phone number: digits, spaces and the characters + - ( ) only, with at least 10 digits.
/// Never throws: null or blank input gives false.
/// </summary>
public static class PhoneValidator
{
    private const int MinimumDigits = 10;

    public static bool IsValid(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        if (trimmed.IndexOf('+', 1) >= 0)
        {
            return false;
        }

        foreach (var c in trimmed)
        {
            if (!char.IsAsciiDigit(c) && c is not ('+' or '-' or '(' or ')' or ' '))
            {
                return false;
            }
        }

        return trimmed.Count(char.IsAsciiDigit) >= MinimumDigits;
    }
}
