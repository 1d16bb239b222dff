/*
 * Carries the pre-formatted texts of one validation report line: the dimension, usage, limit,
 * policy and status. Every text is required at construction.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Doğrulama raporu satırı.
/// </summary>
public sealed class ValidationReportRow
{
    public required string TenantId { get; init; }

    public required string TenantTitle { get; init; }

    public required string Dimension { get; init; }

    public required string UsedText { get; init; }

    public required string LimitText { get; init; }

    public required string PolicyText { get; init; }

    public required string StatusText { get; init; }
}
