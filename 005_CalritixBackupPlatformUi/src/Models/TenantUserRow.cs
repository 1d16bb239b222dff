/*
 * Holds one read-only tenant user for the admin list. StatusText and RoleText turn its two flags
 * into Turkish labels.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Admin kullanıcı listesi için salt okunur tenant kullanıcı satırı.
/// </summary>
public sealed class TenantUserRow
{
    public required string UserId { get; init; }

    public required string TenantId { get; init; }

    public required string TenantTitle { get; init; }

    public required string FullName { get; init; }

    public required string Email { get; init; }

    public string? Phone { get; init; }

    public bool IsTenantAdmin { get; init; }

    public bool IsActive { get; init; }

    public DateTimeOffset RegisteredAtUtc { get; init; }

    public uint Version { get; init; }

    public string StatusText => IsActive ? "Aktif" : "Pasif";

    /// <summary>
    /// Only the tenant-admin flag is read, so any other user shows as "Kullanıcı".
    /// </summary>
    public string RoleText => IsTenantAdmin ? "Yönetici" : "Kullanıcı";
}
