/*
 * Keeps a JSON list of legacy customer entries in the Migrator's application data folder and finds
 * entries by tenant title. On first use the file is copied from an embedded resource, or created
 * as an empty array if the resource is missing. Load seeds the file when needed and then reads it,
 * while Save rewrites the whole file. Titles and customer names are matched in a normalized form,
 * so differences in case, Turkish capital letters and spacing are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Migrator.Migration;

public static class LegacyCustomerCatalog
{
    private const string ResourceName = "Calritix.Backup.Migrator.Migration.Data.legacy-customer-catalog.json";
    private const string Product = "Migrator";
    private const string FileName = "musteri-listesi.json";

    /// <summary>
    /// Web defaults read property names case-insensitively and write them in camelCase; the
    /// converter reads and writes enum values as their names.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
        WriteIndented = true
    };

    public static string GetFilePath() =>
        Path.Combine(CalritixAppPaths.GetApplicationDataRoot(Product), FileName);

    /// <summary>
    /// A null or blank title returns false before any file access. Otherwise each call reloads the
    /// file and returns the first entry, in file order, whose normalized CustomerName equals the
    /// normalized title.
    /// </summary>
    public static bool TryGetByTenantTitle(string? tenantTitle, out LegacyCustomerCatalogEntry entry)
    {
        entry = null!;
        if (string.IsNullOrWhiteSpace(tenantTitle))
        {
            return false;
        }

        var normalizedTitle = Normalize(tenantTitle);
        var match = Load().FirstOrDefault(e => Normalize(e.CustomerName) == normalizedTitle);
        if (match == null)
        {
            return false;
        }

        entry = match;
        return true;
    }

    /// <summary>
    /// Any exception, whether from seeding, opening or parsing, is caught and gives an empty list,
    /// the same result as a file with no entries.
    /// </summary>
    public static List<LegacyCustomerCatalogEntry> Load()
    {
        try
        {
            EnsureSeeded();
            var path = GetFilePath();
            if (!File.Exists(path))
            {
                return new List<LegacyCustomerCatalogEntry>();
            }

            using var stream = File.OpenRead(path);
            // A file holding the JSON literal null deserializes to null, which is also turned into
            // an empty list.
            return JsonSerializer.Deserialize<List<LegacyCustomerCatalogEntry>>(stream, SerializerOptions)
                   ?? new List<LegacyCustomerCatalogEntry>();
        }
        catch
        {
            return new List<LegacyCustomerCatalogEntry>();
        }
    }

    /// <summary>
    /// Replaces the file's contents with exactly the given entries, with no merge. Unlike Load, I/O
    /// and serialization errors reach the caller.
    /// </summary>
    public static void Save(IEnumerable<LegacyCustomerCatalogEntry> entries)
    {
        var path = GetFilePath();
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var json = JsonSerializer.Serialize(entries.ToList(), SerializerOptions);
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Returns at once if the file exists, so an existing file is never overwritten by the embedded
    /// copy.
    /// </summary>
    private static void EnsureSeeded()
    {
        var destinationPath = GetFilePath();
        if (File.Exists(destinationPath))
        {
            return;
        }

        var dir = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        using (var resource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
        {
            if (resource == null)
            {
                File.WriteAllText(destinationPath, "[]");
                return;
            }

            using (var reader = new StreamReader(resource))
            {
                var contents = reader.ReadToEnd();
                File.WriteAllText(destinationPath, contents);
            }
        }
    }

    /// <summary>
    /// For example, "  Çelik   Ticaret " is trimmed and upper-cased to "ÇELIK   TICARET", then 'Ç'
    /// is mapped to 'C' and the run of spaces becomes one space, giving "CELIK TICARET".
    /// </summary>
    private static string Normalize(string text)
    {
        var upper = text.Trim().ToUpperInvariant();
        var sb = new StringBuilder(upper.Length);
        bool lastWasSpace = false;
        foreach (var ch in upper)
        {
            // This runs after upper-casing, so only capital Turkish letters need mapping, and 'ı',
            // which invariant upper-casing leaves as it is where globalization is invariant.
            var mapped = ch switch
            {
                'Ç' => 'C',
                'Ğ' => 'G',
                'Ö' => 'O',
                'Ş' => 'S',
                'Ü' => 'U',
                'İ' => 'I',
                'ı' => 'I',
                _ => ch
            };

            if (char.IsWhiteSpace(mapped))
            {
                // Only the first whitespace character of a run appends a single space, so runs of
                // spaces, tabs or other whitespace all compare equal.
                if (!lastWasSpace && sb.Length > 0)
                {
                    sb.Append(' ');
                }

                lastWasSpace = true;
                continue;
            }

            lastWasSpace = false;
            sb.Append(mapped);
        }

        return sb.ToString().TrimEnd();
    }
}
