/*
 * Loads and saves platform-wide settings through an HTTP API at /api/platform-settings, converting
 * between the UI's PlatformPreferences object and the flat wire records declared at the bottom.
 * Both public methods start with PrepareClient, which points the injected HttpClient at the
 * configured base address on first use and returns a linked cancellation source that enforces the
 * per-call timeout. LoadAsync does one GET and maps the response into preferences. SaveAsync does
 * a GET followed by a PUT, so the four server values that preferences do not carry are sent back
 * unchanged. A non-success status from any of these requests becomes an InvalidOperationException
 * whose message comes from ReadErrorAsync.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// The injected HttpClient is shared state: PrepareClient sets its BaseAddress and Timeout on first
/// use, and both public methods then send relative paths through it.
/// </summary>
public sealed class HttpPlatformSettingsService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    : IPlatformSettingsService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching. The same instance
    /// reads responses, writes the PUT body and parses error bodies, so all three agree on naming.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Returns the current server settings. It throws InvalidOperationException for a failed status
    /// or for a body that deserializes to null, and lets enum parse errors from ToPreferences
    /// propagate.
    /// </summary>
    public async Task<PlatformPreferences> LoadAsync(CancellationToken cancellationToken = default)
    {
        // Disposing the linked source when the method ends releases its timer; its token covers
        // the request, the error read and the body read.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient
            .GetAsync("/api/platform-settings", timeoutCancellation.Token)
            .ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The error body is read with the same token, so a slow error response still counts
            // against the timeout.
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        // A JSON body of literally null yields null here and is turned into an exception instead
        // of being mapped.
        var r = await response.Content
            .ReadFromJsonAsync<PlatformSettingsResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu ayarları okunamadı (boş yanıt).");

        return ToPreferences(r);
    }

    /// <summary>
    /// Saves with a read-modify-write: PlatformPreferences has no field for the storage quota
    /// bytes, the two reminder-day CSV lists or the payment generation lead days, so their current
    /// server values are fetched first and sent back as they are.
    /// </summary>
    public async Task SaveAsync(PlatformPreferences preferences, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(preferences);
        // One timeout source spans both the GET and the PUT, so with a 30 second limit the two
        // calls share those 30 seconds instead of getting 30 each.
        using var timeoutCancellation = PrepareClient(cancellationToken);

        // The PUT sends the full record, so this GET is what supplies the four fields the caller
        // cannot provide; without it there would be no value to send for them.
        using var getResponse = await httpClient
            .GetAsync("/api/platform-settings", timeoutCancellation.Token)
            .ConfigureAwait(false);
        if (!getResponse.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(getResponse, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var existing = await getResponse.Content
            .ReadFromJsonAsync<PlatformSettingsResponse>(JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false)
            ?? throw new InvalidOperationException("Sunucu ayarları okunamadı (boş yanıt).");

        // Only these four arguments come from the server copy; every other field of the request
        // comes from the caller's preferences.
        var request = ToRequest(
            preferences,
            existing.DefaultSubscriptionStorageQuotaBytes,
            existing.SubscriptionExpiryReminderDaysCsv,
            existing.PaymentDueReminderDaysCsv,
            existing.PaymentGenerationLeadDays);

        // The body is serialized with JsonOptions, so the record's positional parameters become
        // camelCase JSON properties.
        using var response = await httpClient
            .PutAsJsonAsync("/api/platform-settings", request, JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);
        // No body is read on success; a failed PUT surfaces as InvalidOperationException, the same
        // way as the GET above.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Enum.Parse with ignoreCase true accepts a member name in any casing. An unknown name throws
    /// ArgumentException and a null string throws ArgumentNullException, and either one propagates
    /// out of LoadAsync. The nested settings objects are built new on each call.
    /// </summary>
    private static PlatformPreferences ToPreferences(PlatformSettingsResponse r)
        => new()
        {
            DefaultStorageQuotaPolicy = Enum.Parse<StorageQuotaPolicy>(r.DefaultStorageQuotaPolicy, true),
            DefaultMaxOveragePercentage = r.DefaultMaxOveragePercentage,
            DefaultStorageServerWarningThresholdPercentage = r.DefaultStorageServerWarningThresholdPercentage,
            DefaultUserLimitPolicy = Enum.Parse<UserLimitPolicy>(r.DefaultUserLimitPolicy, true),
            DefaultUserLimitOveragePercentage = r.DefaultUserLimitOveragePercentage,
            KillSwitchPolicy = Enum.Parse<KillSwitchPolicy>(r.KillSwitchPolicy, true),
            KillSwitchMaxConsecutiveFailuresBeforeStop = r.KillSwitchMaxConsecutiveFailuresBeforeStop,
            TwoFactorMethod = Enum.Parse<TwoFactorMethod>(r.TwoFactorMethod, true),
            SubscriptionExpiryGraceDays = r.SubscriptionExpiryGraceDays,
            SubscriptionRenewalReminderLeadDays = r.SubscriptionRenewalReminderLeadDays,
            Notifications = new NotificationProviderSettings
            {
                EmailEnabled = r.EmailNotificationsEnabled,
                SmsEnabled = r.SmsNotificationsEnabled,
                SmsProviderName = r.SmsProviderName,
                SmsApiKey = r.SmsApiKey,
                WhatsAppEnabled = r.WhatsAppNotificationsEnabled,
                WhatsAppProviderName = r.WhatsAppProviderName,
                WhatsAppApiKey = r.WhatsAppApiKey
            },
            ExchangeRateProviders = new ExchangeRateProviderSettings
            {
                EnableTcmbSync = r.EnableTcmbExchangeRateSync,
                EnableForeksSync = r.EnableForeksExchangeRateSync,
                ForeksUsername = r.ForeksUsername,
                ForeksPassword = r.ForeksPassword,
                TcmbApiUrl = r.TcmbApiUrl,
                ForeksApiUrl = r.ForeksApiUrl,
                TcmbRateType = Enum.Parse<TcmbRateType>(r.TcmbRateType, true)
            },
            DefaultCountryId = r.DefaultCountryId,
            DefaultVelopackUpdateFeedUrl = r.DefaultVelopackUpdateFeedUrl,
            DefaultCurrencyId = r.DefaultCurrencyId,
            AnnualPricingFreeMonths = r.AnnualPricingFreeMonths,
            DefaultPricingStorageGb = r.DefaultPricingStorageGb,
            MinimumSellableStorageGb = r.MinimumSellableStorageGb,
            VatRatePercent = r.VatRatePercent,
            ClientApiKey = r.ClientApiKey,
            OtpEmail = new PlatformOtpEmailSettings
            {
                Enabled = r.OtpEmailEnabled,
                SmtpHost = r.OtpSmtpHost,
                SmtpPort = r.OtpSmtpPort,
                UseSsl = r.OtpSmtpUseSsl,
                UserName = r.OtpSmtpUserName,
                Password = r.OtpSmtpPassword,
                FromAddress = r.OtpFromAddress
            },
            StorageMaintenanceLeadDays = r.StorageMaintenanceLeadDays,
            StorageMigrationLeadDays = r.StorageMigrationLeadDays,
            SubscriptionDataRetentionDays = r.SubscriptionDataRetentionDays,
            SubscriptionDataDeletionReminderIntervalDays = r.SubscriptionDataDeletionReminderIntervalDays,
            SubscriptionDataDeletionMode = Enum.Parse<SubscriptionDataDeletionMode>(r.SubscriptionDataDeletionMode, true),
            TenantUserInviteDownloadUrl = r.TenantUserInviteDownloadUrl,
            StorageUsageReconciliationIntervalHours = r.StorageUsageReconciliationIntervalHours,
            MaintenanceNotificationLeadDays = r.MaintenanceNotificationLeadDays,
            QuotaWarningReminderIntervalDays = r.QuotaWarningReminderIntervalDays,
            BackupRetentionHoldDays = r.BackupRetentionHoldDays
        };

    /// <summary>
    /// Arguments are positional and must follow the parameter order of PlatformSettingsRequest
    /// exactly. Several neighbours share a type, such as TcmbApiUrl and ForeksApiUrl, which are
    /// both strings, so swapping them would still compile but send the values in the wrong fields.
    /// For defined values, enum ToString yields the member name, which ToPreferences parses back.
    /// </summary>
    private static PlatformSettingsRequest ToRequest(
        PlatformPreferences p,
        long defaultSubscriptionStorageQuotaBytes,
        string subscriptionExpiryReminderDaysCsv,
        string paymentDueReminderDaysCsv,
        int paymentGenerationLeadDays)
        => new(
            p.DefaultStorageQuotaPolicy.ToString(),
            p.DefaultMaxOveragePercentage,
            p.DefaultStorageServerWarningThresholdPercentage,
            p.DefaultUserLimitPolicy.ToString(),
            p.DefaultUserLimitOveragePercentage,
            p.KillSwitchPolicy.ToString(),
            p.KillSwitchMaxConsecutiveFailuresBeforeStop,
            p.TwoFactorMethod.ToString(),
            p.SubscriptionExpiryGraceDays,
            p.SubscriptionRenewalReminderLeadDays,
            defaultSubscriptionStorageQuotaBytes,
            p.Notifications.EmailEnabled,
            p.Notifications.SmsEnabled,
            p.Notifications.SmsProviderName,
            p.Notifications.SmsApiKey,
            p.Notifications.WhatsAppEnabled,
            p.Notifications.WhatsAppProviderName,
            p.Notifications.WhatsAppApiKey,
            subscriptionExpiryReminderDaysCsv,
            paymentDueReminderDaysCsv,
            paymentGenerationLeadDays,
            p.ExchangeRateProviders.EnableTcmbSync,
            p.ExchangeRateProviders.EnableForeksSync,
            p.ExchangeRateProviders.ForeksUsername,
            p.ExchangeRateProviders.ForeksPassword,
            p.DefaultCountryId,
            p.DefaultVelopackUpdateFeedUrl,
            p.ExchangeRateProviders.TcmbApiUrl,
            p.ExchangeRateProviders.ForeksApiUrl,
            p.DefaultCurrencyId,
            p.ExchangeRateProviders.TcmbRateType.ToString(),
            p.AnnualPricingFreeMonths,
            p.DefaultPricingStorageGb,
            p.MinimumSellableStorageGb,
            p.VatRatePercent,
            p.ClientApiKey,
            p.OtpEmail.Enabled,
            p.OtpEmail.SmtpHost,
            p.OtpEmail.SmtpPort,
            p.OtpEmail.UseSsl,
            p.OtpEmail.UserName,
            p.OtpEmail.Password,
            p.OtpEmail.FromAddress,
            p.StorageMaintenanceLeadDays,
            p.StorageMigrationLeadDays,
            p.SubscriptionDataRetentionDays,
            p.SubscriptionDataDeletionReminderIntervalDays,
            p.SubscriptionDataDeletionMode.ToString(),
            p.TenantUserInviteDownloadUrl,
            p.StorageUsageReconciliationIntervalHours,
            p.MaintenanceNotificationLeadDays,
            p.QuotaWarningReminderIntervalDays,
            p.BackupRetentionHoldDays);

    /// <summary>
    /// Configures the shared client on first use and returns a new cancellation source that the
    /// caller must dispose. The source cancels when either the caller's token fires or the
    /// configured timeout elapses.
    /// </summary>
    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var o = options.Value;
        // The options address is checked on every call, even after the client is configured, so a
        // missing setting fails before any request is sent.
        if (o.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // Both properties are set only while the client has no base address. A client that already
        // has a base address set keeps its own Timeout.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = o.BaseAddress;
            // The client's own timeout is disabled so that the linked token below is the only time
            // limit; caller cancellation and timeout then both arrive through the same token.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A non-positive TimeoutSeconds falls back to 30: a value of 0 or -5 gives a 30 second
        // limit, while 10 gives 10 seconds.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(o.TimeoutSeconds > 0 ? o.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    /// <summary>
    /// Hands the shared JsonOptions to the error reader so error payloads are parsed with the same
    /// naming rules as success payloads.
    /// </summary>
    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        => PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    // Yalnızca okuma modeli; DTO Infrastructure'a eklenmez.
    private sealed record PlatformSettingsResponse(
        string DefaultStorageQuotaPolicy,
        double DefaultMaxOveragePercentage,
        double DefaultStorageServerWarningThresholdPercentage,
        string DefaultUserLimitPolicy,
        double DefaultUserLimitOveragePercentage,
        string KillSwitchPolicy,
        int KillSwitchMaxConsecutiveFailuresBeforeStop,
        string TwoFactorMethod,
        int SubscriptionExpiryGraceDays,
        int SubscriptionRenewalReminderLeadDays,
        long DefaultSubscriptionStorageQuotaBytes,
        bool EmailNotificationsEnabled,
        bool SmsNotificationsEnabled,
        string SmsProviderName,
        string SmsApiKey,
        bool WhatsAppNotificationsEnabled,
        string WhatsAppProviderName,
        string WhatsAppApiKey,
        string SubscriptionExpiryReminderDaysCsv,
        string PaymentDueReminderDaysCsv,
        int PaymentGenerationLeadDays,
        bool EnableTcmbExchangeRateSync,
        bool EnableForeksExchangeRateSync,
        string ForeksUsername,
        string ForeksPassword,
        Guid? DefaultCountryId,
        string DefaultVelopackUpdateFeedUrl,
        string TcmbApiUrl,
        string ForeksApiUrl,
        Guid? DefaultCurrencyId,
        string TcmbRateType,
        int AnnualPricingFreeMonths,
        int DefaultPricingStorageGb,
        int MinimumSellableStorageGb,
        double VatRatePercent,
        string ClientApiKey,
        bool OtpEmailEnabled,
        string OtpSmtpHost,
        int OtpSmtpPort,
        bool OtpSmtpUseSsl,
        string OtpSmtpUserName,
        string OtpSmtpPassword,
        string OtpFromAddress,
        int StorageMaintenanceLeadDays,
        int StorageMigrationLeadDays,
        int SubscriptionDataRetentionDays,
        int SubscriptionDataDeletionReminderIntervalDays,
        string SubscriptionDataDeletionMode,
        string TenantUserInviteDownloadUrl,
        int StorageUsageReconciliationIntervalHours = 24,
        int MaintenanceNotificationLeadDays = 3,
        int QuotaWarningReminderIntervalDays = 7,
        int BackupRetentionHoldDays = 30);

    /// <summary>
    /// Matches the response record field for field and in the same order, including the four values
    /// SaveAsync copies from the server. The trailing defaults of 24, 3, 7 and 30 only apply when a
    /// constructor call omits them, which ToRequest never does. In the response record, the same
    /// defaults let System.Text.Json fill those four values when the server leaves them out.
    /// </summary>
    private sealed record PlatformSettingsRequest(
        string DefaultStorageQuotaPolicy,
        double DefaultMaxOveragePercentage,
        double DefaultStorageServerWarningThresholdPercentage,
        string DefaultUserLimitPolicy,
        double DefaultUserLimitOveragePercentage,
        string KillSwitchPolicy,
        int KillSwitchMaxConsecutiveFailuresBeforeStop,
        string TwoFactorMethod,
        int SubscriptionExpiryGraceDays,
        int SubscriptionRenewalReminderLeadDays,
        long DefaultSubscriptionStorageQuotaBytes,
        bool EmailNotificationsEnabled,
        bool SmsNotificationsEnabled,
        string SmsProviderName,
        string SmsApiKey,
        bool WhatsAppNotificationsEnabled,
        string WhatsAppProviderName,
        string WhatsAppApiKey,
        string SubscriptionExpiryReminderDaysCsv,
        string PaymentDueReminderDaysCsv,
        int PaymentGenerationLeadDays,
        bool EnableTcmbExchangeRateSync,
        bool EnableForeksExchangeRateSync,
        string ForeksUsername,
        string ForeksPassword,
        Guid? DefaultCountryId,
        string DefaultVelopackUpdateFeedUrl,
        string TcmbApiUrl,
        string ForeksApiUrl,
        Guid? DefaultCurrencyId,
        string TcmbRateType,
        int AnnualPricingFreeMonths,
        int DefaultPricingStorageGb,
        int MinimumSellableStorageGb,
        double VatRatePercent,
        string ClientApiKey,
        bool OtpEmailEnabled,
        string OtpSmtpHost,
        int OtpSmtpPort,
        bool OtpSmtpUseSsl,
        string OtpSmtpUserName,
        string OtpSmtpPassword,
        string OtpFromAddress,
        int StorageMaintenanceLeadDays,
        int StorageMigrationLeadDays,
        int SubscriptionDataRetentionDays,
        int SubscriptionDataDeletionReminderIntervalDays,
        string SubscriptionDataDeletionMode,
        string TenantUserInviteDownloadUrl,
        int StorageUsageReconciliationIntervalHours = 24,
        int MaintenanceNotificationLeadDays = 3,
        int QuotaWarningReminderIntervalDays = 7,
        int BackupRetentionHoldDays = 30);
}
