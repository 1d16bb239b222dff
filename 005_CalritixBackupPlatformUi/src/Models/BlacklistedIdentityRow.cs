/*
 * Display row for a blacklisted identity, with a Turkish label for its kind.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class BlacklistedIdentityRow
{
    public required string BlacklistedIdentityId { get; init; }
    public required string Kind { get; init; }
    /// <summary>
    /// Only the four kinds listed get a Turkish label; an unknown kind is shown as its raw value.
    /// </summary>
    public string KindDisplay => Kind switch
    {
        "TaxOrNationalId" => "VKN/TC Kimlik No",
        "Email" => "E-posta",
        "Phone" => "Telefon",
        "Machine" => "Makine Parmak İzi",
        _ => Kind
    };
    public required string Value { get; init; }
    public required string Reason { get; init; }
    public required DateTimeOffset CreatedAtUtc { get; init; }
}
