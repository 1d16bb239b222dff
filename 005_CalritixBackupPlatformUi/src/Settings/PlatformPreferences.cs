/*
 * Keeps platform-wide preference values in a single JSON file in the current user's
 * application-data folder. PlatformPreferences holds the values, and each property's initializer
 * is its default when no file exists or the file leaves that property out.
 * PlatformPreferencesStore reads and writes the whole record at once. LoadAsync falls back to a
 * default instance, and SaveAsync overwrites the file.
 */
using System.IO;
using System.Text.Json;

namespace Calritix.Backup.Platform.Ui.Settings;

public sealed record PlatformPreferences
{
    /// <summary>
    /// This has no initializer, so a new instance or a file that omits it gets the enum's
    /// zero-valued member. Other properties without initializers behave the same way, for example
    /// SubscriptionExpiryGraceDays starts at 0.
    /// </summary>
    public StorageQuotaPolicy DefaultStorageQuotaPolicy { get; init; }
    /// <summary>
    /// The ratio defaults here are written as fractions (0.10, 0.85), while VatRatePercent holds
    /// 20.0, so keep each property's scale when changing a default.
    /// </summary>
    public double DefaultMaxOveragePercentage { get; init; } = 0.10d;
    public double DefaultStorageServerWarningThresholdPercentage { get; init; } = 0.85d;
    public TwoFactorMethod TwoFactorMethod { get; init; } = TwoFactorMethod.OtpEmail;
    public NotificationProviderSettings Notifications { get; init; } = new();
    public ExchangeRateProviderSettings ExchangeRateProviders { get; init; } = new();
    public UserLimitPolicy DefaultUserLimitPolicy { get; init; }
    public double DefaultUserLimitOveragePercentage { get; init; } = 0.10d;
    public KillSwitchPolicy KillSwitchPolicy { get; init; }
    public int KillSwitchMaxConsecutiveFailuresBeforeStop { get; init; } = 2;
    public int SubscriptionExpiryGraceDays { get; init; }
    public int SubscriptionRenewalReminderLeadDays { get; init; } = 14;
    public Guid? DefaultCountryId { get; init; }
    public string? DefaultVelopackUpdateFeedUrl { get; init; }
    public Guid? DefaultCurrencyId { get; init; }
    public int AnnualPricingFreeMonths { get; init; }
    public int DefaultPricingStorageGb { get; init; } = 100;
    public int MinimumSellableStorageGb { get; init; }
    public double VatRatePercent { get; init; } = 20.0;
    public string ClientApiKey { get; init; } = string.Empty;
    public PlatformOtpEmailSettings OtpEmail { get; init; } = new();
    public int StorageMaintenanceLeadDays { get; init; } = 1;
    public int StorageMigrationLeadDays { get; init; } = 1;
    public int SubscriptionDataRetentionDays { get; init; } = 90;
    public int SubscriptionDataDeletionReminderIntervalDays { get; init; } = 7;
    public int MaintenanceNotificationLeadDays { get; init; } = 3;
    public int QuotaWarningReminderIntervalDays { get; init; } = 7;
    public int BackupRetentionHoldDays { get; init; } = 30;
    public SubscriptionDataDeletionMode SubscriptionDataDeletionMode { get; init; } = SubscriptionDataDeletionMode.RequiresAdminApproval;
    public string? TenantUserInviteDownloadUrl { get; init; }
    public int StorageUsageReconciliationIntervalHours { get; init; } = 24;
}

public sealed class PlatformPreferencesStore
{
    /// <summary>
    /// The web defaults write camelCase property names and match names case-insensitively on read;
    /// output is indented.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string filePath;

    public PlatformPreferencesStore()
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // The Calritix folder chain under the per-user folder may not exist yet; SaveAsync creates
        // it.
        filePath = Path.Combine(root, "Calritix", "Platform.Ui", "platform-preferences.json");
    }

    public async Task<PlatformPreferences> LoadAsync(CancellationToken cancellationToken = default)
    {
        // On a first run with no file, all defaults are returned rather than an error.
        if (!File.Exists(filePath))
            return new PlatformPreferences();

        await using var stream = File.OpenRead(filePath);
        var preferences = await JsonSerializer.DeserializeAsync<PlatformPreferences>(stream, JsonOptions, cancellationToken).ConfigureAwait(false);
        // A file containing only the JSON literal null deserializes to null and also falls back to
        // defaults; malformed JSON throws instead.
        return preferences ?? new PlatformPreferences();
    }

    public async Task SaveAsync(PlatformPreferences preferences, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(preferences);

        // This creates every missing folder in the path and does nothing when they already exist.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

        // File.Create truncates an existing file, so each save replaces the previous contents
        // wholesale.
        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(stream, preferences, JsonOptions, cancellationToken).ConfigureAwait(false);
    }
}
