using PhoneNumbers;

namespace Calritix.Platform.Common.Phone;

/// <summary>
/// Checks a phone number against the numbering plan of its country (libphonenumber), not only its
/// characters as PhoneValidator does. A number without a leading + or 00 is read as Turkish, so
/// "0532 123 45 67" and "+90 532 123 45 67" are both valid; an unassigned range or a wrong length
/// is not. Never throws: null, blank or unreadable input gives false.
/// </summary>
public static class PhoneNumberDeepValidator
{
    private const string DefaultRegion = "TR";

    public static bool IsValid(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var util = PhoneNumberUtil.GetInstance();
        try
        {
            return util.IsValidNumber(util.Parse(value.Trim(), DefaultRegion));
        }
        catch (NumberParseException)
        {
            return false;
        }
    }
}
