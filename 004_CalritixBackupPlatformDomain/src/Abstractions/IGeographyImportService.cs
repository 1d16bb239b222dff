namespace Calritix.Backup.Platform.Domain.Abstractions;

/// <summary>
/// Imports the built-in geography seed data into the database. See <see cref="GeographyImportResult"/>.
/// </summary>
public interface IGeographyImportService
{
    /// <summary>
    /// The counts in the result describe this run only.
    /// </summary>
    Task<GeographyImportResult> ImportAsync(CancellationToken cancellationToken = default);
}
