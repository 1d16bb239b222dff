/*
 * Records a blocked identity value of a given kind, such as an email, a phone number, a tax or
 * national id, or a machine, together with a reason. Register normalizes the value, rejects
 * blanks, and then checks the format for the kind before creating the entry. Stored values are
 * therefore in the same form that Normalize returns for lookups.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Domain.Blacklist;

public sealed class BlacklistedIdentity : Entity<BlacklistedIdentityId>
{
    private BlacklistedIdentity(BlacklistedIdentityId id, BlacklistedIdentityKind kind, string value, string reason,
        DateTimeOffset createdAtUtc) : base(id)
    {
        Kind = kind;
        Value = value;
        Reason = reason;
        CreatedAtUtc = createdAtUtc;
    }

    public BlacklistedIdentityKind Kind { get; }
    public string Value { get; }
    public string Reason { get; }
    public DateTimeOffset CreatedAtUtc { get; }

    public static BlacklistedIdentity Register(BlacklistedIdentityKind kind, string value, string reason, DateTimeOffset createdAtUtc)
    {
        // Normalizing first lets a null value reach the guard as an empty string. The guard's
        // result is discarded because normalized is already trimmed.
        var normalized = Normalize(kind, value);
        Guard.NotEmpty(normalized, nameof(value));
        ValidateFormat(kind, normalized);

        return new BlacklistedIdentity(BlacklistedIdentityId.New(), kind, normalized,
            Guard.NotEmpty(reason, nameof(reason)), createdAtUtc);
    }

    private static void ValidateFormat(BlacklistedIdentityKind kind, string normalizedValue)
    {
        // Machine and any unlisted kind skip format checks and always pass.
        var valid = kind switch
        {
            BlacklistedIdentityKind.Email => EmailValidator.IsValid(normalizedValue),
            BlacklistedIdentityKind.Phone => PhoneValidator.IsValid(normalizedValue),
            BlacklistedIdentityKind.TaxOrNationalId => TaxIdentityValidator.IsValidEither(normalizedValue),
            BlacklistedIdentityKind.Machine => true, // makine parmak izi biçimi dağıtıma göre değişir; format doğrulaması yok
            _ => true
        };

        if (!valid)
        {
            throw new DomainException($"'{normalizedValue}' is not a valid value for kind '{kind}'.");
        }
    }

    /// <summary>Eşleştirme tutarlılığı için: e-posta küçük harf, diğerleri boşluk kırpılmış.</summary>
    public static string Normalize(BlacklistedIdentityKind kind, string value)
    {
        var trimmed = (value ?? string.Empty).Trim();
        return kind == BlacklistedIdentityKind.Email ? trimmed.ToLowerInvariant() : trimmed;
    }
}
