/*
 * Builds the storage object key for one backup artifact by filling a path template with values
 * from the run, the artifact and the target settings. Format picks a template and replaces each
 * placeholder with a cleaned segment. NormalizeKey then splits the result on slashes, cleans each
 * piece again and drops the empty ones. CreateSafeSegment is the shared rule: letters, digits,
 * '-', '.' and '_' are kept, any other character becomes '-', and '-', '.' and '_' are trimmed
 * from both ends.
 */
using System.Globalization;
using System.Text;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Backup;

public sealed record BackupObjectKeyContext(
    string RunId,
    DateTimeOffset StartedAt,
    string JobName,
    BackupArtifact Artifact,
    StorageTargetOptions Target);

public sealed class BackupObjectKeyFormatter : IBackupObjectKeyFormatter
{
    public string Format(BackupObjectKeyContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        var objectKey = context.Target.ObjectKey;
        // When no template is set, the default groups keys by source category and source name,
        // then by a folder that joins the start date and the run id.
        var template = string.IsNullOrWhiteSpace(objectKey.Template)
            ? "{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}"
            : objectKey.Template;
        // Tenant partitioning replaces the template only when the template has no {tenantId}
        // placeholder, checked without regard to case, so a custom template that already has one
        // is kept.
        if (objectKey.UseTenantPartition && !template.Contains("{tenantId}", StringComparison.OrdinalIgnoreCase))
        {
            template = "tenants/{tenantId}/subscriptions/{subscriptionId}/clients/{clientId}/apps/{application}/{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}";
        }

        // Placeholders match case-insensitively, except {MM} (month) and {mm} (minutes), which
        // match exactly; the dates use StartedAt in its own offset.
        // NormalizeKey then cleans every segment again. An unknown "{foo}" becomes "foo", and a
        // blank tenant id turns "tenants//subscriptions" into "tenants/subscriptions".
        var key = NormalizeKey(template
            .Replace("{tenantId}", CreateSafeSegment(objectKey.TenantId), StringComparison.OrdinalIgnoreCase)
            .Replace("{subscriptionId}", CreateSafeSegment(objectKey.SubscriptionId), StringComparison.OrdinalIgnoreCase)
            .Replace("{clientId}", CreateSafeSegment(objectKey.ClientId), StringComparison.OrdinalIgnoreCase)
            .Replace("{application}", CreateSafeSegment(objectKey.ApplicationSegment), StringComparison.OrdinalIgnoreCase)
            .Replace("{jobName}", CreateSafeSegment(context.JobName), StringComparison.OrdinalIgnoreCase)
            .Replace("{sourceName}", CreateSafeSegment(context.Artifact.SourceDisplayName), StringComparison.OrdinalIgnoreCase)
            .Replace("{sourceProvider}", CreateSafeSegment(context.Artifact.SourceProvider), StringComparison.OrdinalIgnoreCase)
            .Replace("{sourceCategory}", CreateSafeSegment(ResolveSourceCategory(context.Artifact.SourceProvider)), StringComparison.OrdinalIgnoreCase)
            .Replace("{runId}", CreateSafeSegment(context.RunId), StringComparison.OrdinalIgnoreCase)
            .Replace("{yyyy}", context.StartedAt.ToString("yyyy", CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{MM}", context.StartedAt.ToString("MM", CultureInfo.InvariantCulture), StringComparison.Ordinal)
            .Replace("{dd}", context.StartedAt.ToString("dd", CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{HH}", context.StartedAt.ToString("HH", CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{mm}", context.StartedAt.ToString("mm", CultureInfo.InvariantCulture), StringComparison.Ordinal)
            .Replace("{ss}", context.StartedAt.ToString("ss", CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{fileName}", CreateSafeFileName(context.Artifact.FileName), StringComparison.OrdinalIgnoreCase));

        // A template whose segments all clean down to nothing ends up empty here, for example
        // "{tenantId}" with a blank tenant id.
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new InvalidOperationException("Storage object key template produced an empty key.");
        }

        return key;
    }

    private static string NormalizeKey(string value)
    {
        // Backslashes count as separators, so "a\b" becomes "a/b". Split drops empty and
        // whitespace-only pieces before each piece is cleaned.
        var segments = value
            .Replace('\\', '/')
            .Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(CreateSafeSegment)
            .Where(segment => !string.IsNullOrWhiteSpace(segment));

        return string.Join("/", segments);
    }

    /// <summary>
    /// Any provider other than "FileSystem", compared without regard to case, maps to "Veritabani",
    /// and that includes unknown values.
    /// </summary>
    private static string ResolveSourceCategory(string sourceProvider)
    {
        return string.Equals(sourceProvider, "FileSystem", StringComparison.OrdinalIgnoreCase)
            ? "Dosya"
            : "Veritabani";
    }

    /// <summary>
    /// Path.GetFileName removes the directory part, so "dir/db.bak" gives "db.bak". A value that
    /// ends in a separator gives an empty name, which falls back to "backup-artifact".
    /// </summary>
    private static string CreateSafeFileName(string value)
    {
        var fileName = Path.GetFileName(value);
        return string.IsNullOrWhiteSpace(fileName)
            ? "backup-artifact"
            : CreateSafeSegment(fileName);
    }

    private static string CreateSafeSegment(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // The value is trimmed, then each character is kept or mapped; for example "My DB #1"
        // becomes "My-DB--1".
        var builder = new StringBuilder(value.Length);
        var trimmed = value.Trim();
        foreach (var character in trimmed)
        {
            if (char.IsLetterOrDigit(character) || character is '-' or '.' or '_')
            {
                builder.Append(character);
            }
            else
            {
                builder.Append('-');
            }
        }

        // Only the ends are trimmed, so inner runs such as "--" stay. A value made only of
        // separators, like "///", comes back empty.
        return builder.ToString().Trim('-', '.', '_');
    }
}
