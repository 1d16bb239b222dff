using System.Net.Mail;

namespace Calritix.Platform.Validation;

/// <summary>
/// Checks that a value is a single, syntactically valid e-mail address (local@domain.tld).
/// Never throws: null, blank or malformed input gives false.
/// </summary>
public static class EmailValidator
{
    public static bool IsValid(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        if (trimmed.Contains(' ') || trimmed.Count(c => c == '@') != 1)
        {
            return false;
        }

        if (!MailAddress.TryCreate(trimmed, out var address) || address.Address != trimmed)
        {
            return false;
        }

        var domain = address.Host;
        var lastDot = domain.LastIndexOf('.');
        return lastDot > 0 && lastDot < domain.Length - 2 && !domain.Contains("..");
    }
}
