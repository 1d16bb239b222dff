/*
 * Builds one log line from an exception and its inner-exception chain. Describe walks the chain
 * from outermost to innermost and joins each level's text with " ← ". DescribeSingle writes the
 * type name and message for each level. It also adds any diagnostic properties that reflection
 * finds on that exception type.
 */
namespace Calritix.Backup.Shared.Diagnostics;

/// <summary>
/// İç içe hataları tek bir log satırı olarak özetler.
/// </summary>
public static class ExceptionDetailFormatter
{
    public static string Describe(Exception? exception)
    {
        if (exception is null)
        {
            return "Bilinmeyen hata.";
        }

        List<string> parts = [];
        Exception? current = exception;
        // The depth cap keeps very long chains bounded; for example, a chain of twelve exceptions
        // gives ten parts.
        for (int depth = 0; current is not null && depth < 10; current = current.InnerException, depth++)
        {
            parts.Add(DescribeSingle(current));
        }

        return string.Join(" ← ", parts);
    }

    private static string DescribeSingle(Exception ex)
    {
        string typeName = ex.GetType().Name;
        // A blank message becomes a placeholder, so every part still shows text after the colon.
        string message = string.IsNullOrWhiteSpace(ex.Message) ? "(mesaj yok)" : ex.Message;

        List<string> extra = CollectDiagnosticFields(ex);
        if (extra.Count > 0)
        {
            return $"{typeName}: {message} [{string.Join(", ", extra)}]";
        }

        return typeName + ": " + message;
    }

    private static readonly string[] DiagnosticPropertyNames =
    [
        "ErrorCode",
        "StatusCode",
        "Status",
        "HttpStatusCode",
        "RequestId",
        "ErrorType"
    ];

    private static List<string> CollectDiagnosticFields(Exception ex)
    {
        List<string> output = [];
        Type exceptionType = ex.GetType();

        foreach (string propertyName in DiagnosticPropertyNames)
        {
            System.Reflection.PropertyInfo? property = exceptionType.GetProperty(propertyName);
            // Properties that are missing, write-only or indexed are skipped, because GetValue
            // cannot read them without arguments.
            if (property is null || !property.CanRead || property.GetIndexParameters().Length > 0)
            {
                continue;
            }

            object? value;
            try
            {
                // A throwing getter only drops that one field, so logging never fails.
                value = property.GetValue(ex);
            }
            catch
            {
                continue;
            }

            if (value is null)
            {
                continue;
            }

            string text = value.ToString() ?? string.Empty;
            // Empty text and "0" are left out; for example, ErrorCode 0 adds nothing.
            if (string.IsNullOrWhiteSpace(text) || string.Equals(text, "0", StringComparison.Ordinal))
            {
                continue;
            }

            output.Add(propertyName + ": " + text);
        }

        return output;
    }
}
