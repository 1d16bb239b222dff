/*
 * Shared input checks that throw DomainException naming the field and otherwise return the value,
 * so callers can validate inline while assigning.
 */
namespace Calritix.Backup.Platform.Domain.Common;

internal static class Guard
{
    /// <summary>
    /// Null, empty or whitespace-only text fails. Passing text comes back trimmed, so '  EUR '
    /// returns 'EUR'.
    /// </summary>
    public static string NotEmpty(string value, string fieldName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new DomainException($"{fieldName} is required.");
        }

        return value.Trim();
    }

    public static Guid NotEmpty(Guid value, string fieldName)
    {
        if (value == Guid.Empty)
        {
            throw new DomainException($"{fieldName} is required.");
        }

        return value;
    }

    /// <summary>
    /// Zero passes; in each numeric overload, only values below zero throw.
    /// </summary>
    public static int NotNegative(int value, string fieldName)
    {
        if (value < 0)
        {
            throw new DomainException($"{fieldName} cannot be negative.");
        }

        return value;
    }

    public static long NotNegative(long value, string fieldName)
    {
        if (value < 0)
        {
            throw new DomainException($"{fieldName} cannot be negative.");
        }

        return value;
    }

    public static double NotNegative(double value, string fieldName)
    {
        if (value < 0)
        {
            throw new DomainException($"{fieldName} cannot be negative.");
        }

        return value;
    }
}
