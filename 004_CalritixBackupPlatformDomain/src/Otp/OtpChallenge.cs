using System.Security.Cryptography;
using System.Text;
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Notifications;

namespace Calritix.Backup.Platform.Domain.Otp;

/// <summary>
/// Bir tek-kullanımlık doğrulama kodu (OTP) meydan okumasının saklanan durumu
/// (bkz. <see cref="OtpPurpose"/>). Düz kod saklanmaz - yalnızca karşılaştırılan
/// hash'i tutulur.
/// </summary>
public sealed class OtpChallenge : Entity<OtpChallengeId>
{
    /// <summary>Başarılı olmadan önce kabul edilen maksimum hatalı deneme.</summary>
    private const int MaxAttempts = 5;

    /// <summary>
    /// Create always passes zero attempts and no consumed time.
    /// </summary>
    private OtpChallenge(
        OtpChallengeId id,
        OtpPurpose purpose,
        NotificationChannel channel,
        string recipientAddress,
        Guid relatedEntityId,
        string codeHash,
        int attemptCount,
        DateTimeOffset? consumedAtUtc,
        DateTimeOffset expiresAtUtc,
        DateTimeOffset createdAtUtc)
        : base(id)
    {
        Purpose = purpose;
        Channel = channel;
        RecipientAddress = recipientAddress;
        RelatedEntityId = relatedEntityId;
        CodeHash = codeHash;
        AttemptCount = attemptCount;
        ConsumedAtUtc = consumedAtUtc;
        ExpiresAtUtc = expiresAtUtc;
        CreatedAtUtc = createdAtUtc;
    }

    public OtpPurpose Purpose { get; }
    public NotificationChannel Channel { get; }

    /// <summary>
    /// Oluşturma anında alınmış teslim adresi - meydan okuma verildikten sonra değişmez.
    /// </summary>
    public string RecipientAddress { get; }
    public Guid RelatedEntityId { get; }
    public string CodeHash { get; }
    public int AttemptCount { get; private set; }
    public DateTimeOffset? ConsumedAtUtc { get; private set; }
    public DateTimeOffset ExpiresAtUtc { get; }
    public DateTimeOffset CreatedAtUtc { get; }

    public bool IsConsumed => ConsumedAtUtc.HasValue;

    /// <summary>
    /// The expiry time is not checked against the creation time. An expiry at or before creation
    /// leaves the challenge usable only at or before that instant.
    /// </summary>
    public static OtpChallenge Create(
        OtpPurpose purpose,
        NotificationChannel channel,
        string recipientAddress,
        Guid relatedEntityId,
        string codeHash,
        DateTimeOffset expiresAtUtc,
        DateTimeOffset createdAtUtc) =>
        new(
            OtpChallengeId.New(),
            purpose,
            channel,
            Guard.NotEmpty(recipientAddress, nameof(recipientAddress)),
            Guard.NotEmpty(relatedEntityId, nameof(relatedEntityId)),
            Guard.NotEmpty(codeHash, nameof(codeHash)),
            attemptCount: 0,
            consumedAtUtc: null,
            expiresAtUtc,
            createdAtUtc);

    /// <summary>
    /// <paramref name="candidateCodeHash"/> BU meydan okuma ile eşleşirse tüketir
    /// (<see cref="OtpVerificationOutcome.Success"/>), aksi halde başarısız durum
    /// sınıflandırılır ve (yalnızca <see cref="OtpVerificationOutcome.CodeMismatch"/>
    /// için) deneme sayacı artırılır. Karşılaştırma SABİT ZAMANLI (bkz.
    /// <see cref="CryptographicOperations.FixedTimeEquals" />) - kısmi bir prefix
    /// eşleşmesi zamanlama sinyali oluşturmaz.
    /// </summary>
    public OtpVerificationOutcome TryConsume(string candidateCodeHash, DateTimeOffset nowUtc)
    {
        // The checks run in this order: consumed, then expired, then attempt limit. None of these
        // three outcomes increments AttemptCount. So a used code reports AlreadyConsumed even
        // after it has expired.
        if (IsConsumed)
        {
            return OtpVerificationOutcome.AlreadyConsumed;
        }

        // Expiry is exclusive. A call exactly at ExpiresAtUtc is still accepted.
        if (nowUtc > ExpiresAtUtc)
        {
            return OtpVerificationOutcome.Expired;
        }

        // With MaxAttempts 5, after five mismatches the sixth call returns TooManyAttempts, even
        // if the code is correct.
        if (AttemptCount >= MaxAttempts)
        {
            return OtpVerificationOutcome.TooManyAttempts;
        }

        // The UTF-8 bytes are compared, so both hashes must use the same text form, such as the
        // same hex case. When the lengths differ, the result is false without a content
        // comparison.
        var candidateMatches = CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(candidateCodeHash),
            Encoding.UTF8.GetBytes(CodeHash));

        if (!candidateMatches)
        {
            AttemptCount++;

            return OtpVerificationOutcome.CodeMismatch;
        }

        // A success does not reset AttemptCount. Any later call returns AlreadyConsumed.
        ConsumedAtUtc = nowUtc;

        return OtpVerificationOutcome.Success;
    }
}

public readonly record struct OtpChallengeId(Guid Value)
{
    public static OtpChallengeId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}
