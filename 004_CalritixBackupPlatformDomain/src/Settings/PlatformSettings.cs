/*
 * Keeps one entity of platform-wide defaults and integration settings behind private setters:
 * storage and user-limit policies, notification channels and their credentials, reminder
 * schedules, exchange-rate sync, pricing, OTP mail and data-retention rules. CreateDefault builds
 * a fresh instance by passing fixed starting values through the private constructor. Update
 * replaces every setting in one call, checking numeric inputs first and normalising strings and
 * some counts. SetDefaultsIfEmpty fills only a country or currency that is still null. The
 * constructor and Update apply the same fallbacks to the last five values, so those values keep
 * the same ranges whichever path set them.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Currencies;
using Calritix.Backup.Platform.Domain.Geography;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Settings;

/// <summary>
/// Platform-wide settings.
/// </summary>
public sealed class PlatformSettings : Entity<PlatformSettingsId>
{
    /// <summary>
    /// Stores every argument as given except the last five, which get the same normalisation that
    /// Update applies. Update's negative-value checks and null-to-empty string replacement are not
    /// repeated here, so values passed in must already meet those rules.
    /// </summary>
    private PlatformSettings(PlatformSettingsId id, StorageQuotaPolicy defaultStorageQuotaPolicy, double defaultMaxOveragePercentage, double defaultStorageServerWarningThresholdPercentage, UserLimitPolicy defaultUserLimitPolicy, double defaultUserLimitOveragePercentage, KillSwitchPolicy killSwitchPolicy, int killSwitchMaxConsecutiveFailuresBeforeStop, TwoFactorMethod twoFactorMethod, int subscriptionExpiryGraceDays, long defaultSubscriptionStorageQuotaBytes, bool emailNotificationsEnabled, bool smsNotificationsEnabled, string smsProviderName, string smsApiKey, bool whatsAppNotificationsEnabled, string whatsAppProviderName, string whatsAppApiKey, string subscriptionExpiryReminderDaysCsv, string paymentDueReminderDaysCsv, int paymentGenerationLeadDays, int subscriptionRenewalReminderLeadDays, bool enableTcmbExchangeRateSync, bool enableForeksExchangeRateSync, string foreksUsername, string foreksPassword, CountryId? defaultCountryId, string? defaultVelopackUpdateFeedUrl, string? tcmbApiUrl, string? foreksApiUrl, CurrencyId? defaultCurrencyId, TcmbRateType tcmbRateType, int annualPricingFreeMonths, int defaultPricingStorageGb, int minimumSellableStorageGb, double vatRatePercent, string clientApiKey, bool otpEmailEnabled, string otpSmtpHost, int otpSmtpPort, bool otpSmtpUseSsl, string otpSmtpUserName, string otpSmtpPassword, string otpFromAddress, int storageMaintenanceLeadDays, int storageMigrationLeadDays, int subscriptionDataRetentionDays, int subscriptionDataDeletionReminderIntervalDays, SubscriptionDataDeletionMode subscriptionDataDeletionMode, string? tenantUserInviteDownloadUrl = null, int storageUsageReconciliationIntervalHours = 24, int maintenanceNotificationLeadDays = 3, int quotaWarningReminderIntervalDays = 7, int backupRetentionHoldDays = 30)
        : base(id)
    {
        DefaultStorageQuotaPolicy = defaultStorageQuotaPolicy;
        DefaultMaxOveragePercentage = defaultMaxOveragePercentage;
        DefaultStorageServerWarningThresholdPercentage = defaultStorageServerWarningThresholdPercentage;
        DefaultUserLimitPolicy = defaultUserLimitPolicy;
        DefaultUserLimitOveragePercentage = defaultUserLimitOveragePercentage;
        KillSwitchPolicy = killSwitchPolicy;
        KillSwitchMaxConsecutiveFailuresBeforeStop = killSwitchMaxConsecutiveFailuresBeforeStop;
        TwoFactorMethod = twoFactorMethod;
        SubscriptionExpiryGraceDays = subscriptionExpiryGraceDays;
        DefaultSubscriptionStorageQuotaBytes = defaultSubscriptionStorageQuotaBytes;
        EmailNotificationsEnabled = emailNotificationsEnabled;
        SmsNotificationsEnabled = smsNotificationsEnabled;
        SmsProviderName = smsProviderName;
        SmsApiKey = smsApiKey;
        WhatsAppNotificationsEnabled = whatsAppNotificationsEnabled;
        WhatsAppProviderName = whatsAppProviderName;
        WhatsAppApiKey = whatsAppApiKey;
        SubscriptionExpiryReminderDaysCsv = subscriptionExpiryReminderDaysCsv;
        PaymentDueReminderDaysCsv = paymentDueReminderDaysCsv;
        PaymentGenerationLeadDays = paymentGenerationLeadDays;
        SubscriptionRenewalReminderLeadDays = subscriptionRenewalReminderLeadDays;
        EnableTcmbExchangeRateSync = enableTcmbExchangeRateSync;
        EnableForeksExchangeRateSync = enableForeksExchangeRateSync;
        ForeksUsername = foreksUsername;
        ForeksPassword = foreksPassword;
        DefaultCountryId = defaultCountryId;
        DefaultVelopackUpdateFeedUrl = defaultVelopackUpdateFeedUrl;
        TcmbApiUrl = tcmbApiUrl;
        ForeksApiUrl = foreksApiUrl;
        DefaultCurrencyId = defaultCurrencyId;
        TcmbRateType = tcmbRateType;
        AnnualPricingFreeMonths = annualPricingFreeMonths;
        DefaultPricingStorageGb = defaultPricingStorageGb;
        MinimumSellableStorageGb = minimumSellableStorageGb;
        VatRatePercent = vatRatePercent;
        ClientApiKey = clientApiKey;
        OtpEmailEnabled = otpEmailEnabled;
        OtpSmtpHost = otpSmtpHost;
        OtpSmtpPort = otpSmtpPort;
        OtpSmtpUseSsl = otpSmtpUseSsl;
        OtpSmtpUserName = otpSmtpUserName;
        OtpSmtpPassword = otpSmtpPassword;
        OtpFromAddress = otpFromAddress;
        StorageMaintenanceLeadDays = storageMaintenanceLeadDays;
        StorageMigrationLeadDays = storageMigrationLeadDays;
        SubscriptionDataRetentionDays = subscriptionDataRetentionDays;
        SubscriptionDataDeletionReminderIntervalDays = subscriptionDataDeletionReminderIntervalDays;
        SubscriptionDataDeletionMode = subscriptionDataDeletionMode;
        // Blank or whitespace-only input becomes null and other input is trimmed, so readers only
        // have to test for null; for example "  x " is stored as "x".
        TenantUserInviteDownloadUrl = string.IsNullOrWhiteSpace(tenantUserInviteDownloadUrl) ? null : tenantUserInviteDownloadUrl.Trim();
        // Zero or negative falls back to 24, which keeps the interval at one hour or more; for
        // example 0 becomes 24 and 6 stays 6.
        StorageUsageReconciliationIntervalHours = storageUsageReconciliationIntervalHours > 0 ? storageUsageReconciliationIntervalHours : 24;
        // Zero is accepted here, unlike the two interval fields; only negatives fall back to 3, so
        // -1 becomes 3 and 0 stays 0.
        MaintenanceNotificationLeadDays = maintenanceNotificationLeadDays >= 0 ? maintenanceNotificationLeadDays : 3;
        // Must be positive: 0 or below becomes 7, so the repeat interval can never be zero.
        QuotaWarningReminderIntervalDays = quotaWarningReminderIntervalDays > 0 ? quotaWarningReminderIntervalDays : 7;
        // Zero is kept and only negatives fall back to 30, so -5 becomes 30.
        BackupRetentionHoldDays = backupRetentionHoldDays >= 0 ? backupRetentionHoldDays : 30;
    }

    public StorageQuotaPolicy DefaultStorageQuotaPolicy { get; private set; }

    /// <summary>
    /// The defaults hold this as a fraction (0.1), not a whole percent, unlike VatRatePercent,
    /// whose default is 20.
    /// </summary>
    public double DefaultMaxOveragePercentage { get; private set; }

    /// <summary>
    /// Same fractional scale as the overage setting; the default is 0.85.
    /// </summary>
    public double DefaultStorageServerWarningThresholdPercentage { get; private set; }

    public UserLimitPolicy DefaultUserLimitPolicy { get; private set; }

    /// <summary>
    /// Fractional like the storage overage; the default is 0.1.
    /// </summary>
    public double DefaultUserLimitOveragePercentage { get; private set; }

    public KillSwitchPolicy KillSwitchPolicy { get; private set; }

    public int KillSwitchMaxConsecutiveFailuresBeforeStop { get; private set; }

    public TwoFactorMethod TwoFactorMethod { get; private set; }

    public int SubscriptionExpiryGraceDays { get; private set; }

    /// <summary>
    /// A byte count held as long so it can go past int range. Update refuses negative values
    /// through Guard.NotNegative.
    /// </summary>
    public long DefaultSubscriptionStorageQuotaBytes { get; private set; }

    public bool EmailNotificationsEnabled { get; private set; }

    public bool SmsNotificationsEnabled { get; private set; }

    /// <summary>
    /// After Update this is never null, because null becomes an empty string. CreateDefault also
    /// starts it empty.
    /// </summary>
    public string SmsProviderName { get; private set; }

    /// <summary>
    /// Stored as plain text. After Update it is empty rather than null when nothing was given.
    /// </summary>
    public string SmsApiKey { get; private set; }

    public bool WhatsAppNotificationsEnabled { get; private set; }

    public string WhatsAppProviderName { get; private set; }

    public string WhatsAppApiKey { get; private set; }

    /// <summary>
    /// A comma-separated list of day counts kept as raw text. This class never parses it, and
    /// Update turns a blank value back into "7,1".
    /// </summary>
    public string SubscriptionExpiryReminderDaysCsv { get; private set; }

    /// <summary>
    /// Same raw comma-separated form and same "7,1" fallback as the subscription expiry list.
    /// </summary>
    public string PaymentDueReminderDaysCsv { get; private set; }

    public int PaymentGenerationLeadDays { get; private set; }

    public int SubscriptionRenewalReminderLeadDays { get; private set; }

    public bool EnableTcmbExchangeRateSync { get; private set; }

    public bool EnableForeksExchangeRateSync { get; private set; }

    /// <summary>
    /// Empty by default. Update turns null into an empty string for this field and for the
    /// password.
    /// </summary>
    public string ForeksUsername { get; private set; }

    public string ForeksPassword { get; private set; }

    /// <summary>
    /// CreateDefault leaves this null. Update can set it or clear it, and SetDefaultsIfEmpty only
    /// fills it while it is still null.
    /// </summary>
    public CountryId? DefaultCountryId { get; private set; }

    /// <summary>
    /// Self-update feed URL. Null/empty = no download URL.
    /// </summary>
    public string? DefaultVelopackUpdateFeedUrl { get; private set; }

    /// <summary>
    /// CreateDefault sets a fixed endpoint, but Update stores null for blank input, so an edit can
    /// clear it.
    /// </summary>
    public string? TcmbApiUrl { get; private set; }

    /// <summary>
    /// Null by default. Update trims input and turns blank input into null.
    /// </summary>
    public string? ForeksApiUrl { get; private set; }

    /// <summary>
    /// Follows the same null-until-filled rule as DefaultCountryId.
    /// </summary>
    public CurrencyId? DefaultCurrencyId { get; private set; }

    public TcmbRateType TcmbRateType { get; private set; }

    /// <summary>
    /// Default 0. Update refuses negative values.
    /// </summary>
    public int AnnualPricingFreeMonths { get; private set; }

    /// <summary>
    /// Default 100. Update refuses negative values.
    /// </summary>
    public int DefaultPricingStorageGb { get; private set; }

    public int MinimumSellableStorageGb { get; private set; }

    /// <summary>
    /// Whole-percent scale, with a default of 20. This differs from the fractional overage and
    /// threshold fields.
    /// </summary>
    public double VatRatePercent { get; private set; }

    /// <summary>
    /// Empty by default. Update stores an empty string in place of null.
    /// </summary>
    public string ClientApiKey { get; private set; }

    public bool OtpEmailEnabled { get; private set; }

    public string OtpSmtpHost { get; private set; }

    /// <summary>
    /// Update replaces zero or a negative number with 587, the same port CreateDefault uses.
    /// </summary>
    public int OtpSmtpPort { get; private set; }

    public bool OtpSmtpUseSsl { get; private set; }

    public string OtpSmtpUserName { get; private set; }

    /// <summary>
    /// Stored as plain text. Update turns null into an empty string.
    /// </summary>
    public string OtpSmtpPassword { get; private set; }

    public string OtpFromAddress { get; private set; }

    public int StorageMaintenanceLeadDays { get; private set; }

    public int StorageMigrationLeadDays { get; private set; }

    /// <summary>
    /// Default 90. Update refuses negative values.
    /// </summary>
    public int SubscriptionDataRetentionDays { get; private set; }

    /// <summary>
    /// Goes through Guard.NotNegative, unlike QuotaWarningReminderIntervalDays, which is forced
    /// above zero by a fallback instead.
    /// </summary>
    public int SubscriptionDataDeletionReminderIntervalDays { get; private set; }

    public SubscriptionDataDeletionMode SubscriptionDataDeletionMode { get; private set; }

    /// <summary>
    /// Download link used in tenant-user invitation emails.
    /// </summary>
    public string? TenantUserInviteDownloadUrl { get; private set; }

    /// <summary>
    /// Run interval, in hours, of the job that reconciles tenant storage usage with the
    /// actual size on each storage server. Default 24.
    /// </summary>
    public int StorageUsageReconciliationIntervalHours { get; private set; }

    /// <summary>How many days ahead of a scheduled storage move/delete or maintenance window to send the advance customer notification email.</summary>
    public int MaintenanceNotificationLeadDays { get; private set; }

    /// <summary>Minimum interval between repeat low-quota customer reminder emails for a tenant still over quota.</summary>
    public int QuotaWarningReminderIntervalDays { get; private set; }

    /// <summary>Days a deleted tenant's on-disk content is retained on its storage server and the backup archive before permanent destruction.</summary>
    public int BackupRetentionHoldDays { get; private set; }

    /// <summary>
    /// Builds an entity with a new id and fixed starting values. Quota and user-limit policies
    /// start as Warn, the kill switch is fail-open, email notifications are on and other channels
    /// off, credentials are empty, and country, currency and most optional URLs are null.
    /// SetDefaultsIfEmpty or Update can fill those later. The values pass through the constructor,
    /// so the last five still get its fallbacks, though every value given here is already in range.
    /// </summary>
    public static PlatformSettings CreateDefault() => new(
        PlatformSettingsId.New(),
        StorageQuotaPolicy.Warn,
        defaultMaxOveragePercentage: 0.1,
        defaultStorageServerWarningThresholdPercentage: 0.85,
        defaultUserLimitPolicy: UserLimitPolicy.Warn,
        defaultUserLimitOveragePercentage: 0.1,
        killSwitchPolicy: KillSwitchPolicy.FailOpen,
        killSwitchMaxConsecutiveFailuresBeforeStop: 2,
        twoFactorMethod: TwoFactorMethod.OtpEmail,
        subscriptionExpiryGraceDays: 0,
        defaultSubscriptionStorageQuotaBytes: 107374182400L,
        emailNotificationsEnabled: true,
        smsNotificationsEnabled: false,
        smsProviderName: string.Empty,
        smsApiKey: string.Empty,
        whatsAppNotificationsEnabled: false,
        whatsAppProviderName: string.Empty,
        whatsAppApiKey: string.Empty,
        subscriptionExpiryReminderDaysCsv: "7,1",
        paymentDueReminderDaysCsv: "7,1",
        paymentGenerationLeadDays: 7,
        subscriptionRenewalReminderLeadDays: 14,
        enableTcmbExchangeRateSync: true,
        enableForeksExchangeRateSync: false,
        foreksUsername: string.Empty,
        foreksPassword: string.Empty,
        defaultCountryId: null,
        defaultVelopackUpdateFeedUrl: null,
        tcmbApiUrl: "https://www.tcmb.gov.tr/kurlar/today.xml",
        foreksApiUrl: null,
        defaultCurrencyId: null,
        tcmbRateType: TcmbRateType.ForexSelling,
        annualPricingFreeMonths: 0,
        defaultPricingStorageGb: 100,
        minimumSellableStorageGb: 0,
        vatRatePercent: 20,
        clientApiKey: string.Empty,
        otpEmailEnabled: false,
        otpSmtpHost: string.Empty,
        otpSmtpPort: 587,
        otpSmtpUseSsl: true,
        otpSmtpUserName: string.Empty,
        otpSmtpPassword: string.Empty,
        otpFromAddress: string.Empty,
        storageMaintenanceLeadDays: 1,
        storageMigrationLeadDays: 1,
        subscriptionDataRetentionDays: 90,
        subscriptionDataDeletionReminderIntervalDays: 7,
        subscriptionDataDeletionMode: SubscriptionDataDeletionMode.RequiresAdminApproval,
        tenantUserInviteDownloadUrl: null,
        storageUsageReconciliationIntervalHours: 24,
        maintenanceNotificationLeadDays: 3,
        quotaWarningReminderIntervalDays: 7,
        backupRetentionHoldDays: 30);

    /// <summary>
    /// Replaces every setting in one call, so a caller changing one field must pass the current
    /// values of all the others. The five optional trailing parameters default to null, 24, 3, 7
    /// and 30. Leaving them out therefore resets those settings to those values instead of keeping
    /// what was stored.
    /// </summary>
    public void Update(StorageQuotaPolicy defaultStorageQuotaPolicy, double defaultMaxOveragePercentage, double defaultStorageServerWarningThresholdPercentage, UserLimitPolicy defaultUserLimitPolicy, double defaultUserLimitOveragePercentage, KillSwitchPolicy killSwitchPolicy, int killSwitchMaxConsecutiveFailuresBeforeStop, TwoFactorMethod twoFactorMethod, int subscriptionExpiryGraceDays, long defaultSubscriptionStorageQuotaBytes, bool emailNotificationsEnabled, bool smsNotificationsEnabled, string smsProviderName, string smsApiKey, bool whatsAppNotificationsEnabled, string whatsAppProviderName, string whatsAppApiKey, string subscriptionExpiryReminderDaysCsv, string paymentDueReminderDaysCsv, int paymentGenerationLeadDays, int subscriptionRenewalReminderLeadDays, bool enableTcmbExchangeRateSync, bool enableForeksExchangeRateSync, string foreksUsername, string foreksPassword, CountryId? defaultCountryId, string? defaultVelopackUpdateFeedUrl, string? tcmbApiUrl, string? foreksApiUrl, CurrencyId? defaultCurrencyId, TcmbRateType tcmbRateType, int annualPricingFreeMonths, int defaultPricingStorageGb, int minimumSellableStorageGb, double vatRatePercent, string clientApiKey, bool otpEmailEnabled, string otpSmtpHost, int otpSmtpPort, bool otpSmtpUseSsl, string otpSmtpUserName, string otpSmtpPassword, string otpFromAddress, int storageMaintenanceLeadDays, int storageMigrationLeadDays, int subscriptionDataRetentionDays, int subscriptionDataDeletionReminderIntervalDays, SubscriptionDataDeletionMode subscriptionDataDeletionMode, string? tenantUserInviteDownloadUrl = null, int storageUsageReconciliationIntervalHours = 24, int maintenanceNotificationLeadDays = 3, int quotaWarningReminderIntervalDays = 7, int backupRetentionHoldDays = 30)
    {
        // Every guard runs before any assignment, so a refused value leaves all settings as they were.
        // Percentages pass through Guard.NotNegative; no upper bound is checked here.
        Guard.NotNegative(defaultMaxOveragePercentage, nameof(defaultMaxOveragePercentage));
        Guard.NotNegative(defaultStorageServerWarningThresholdPercentage, nameof(defaultStorageServerWarningThresholdPercentage));
        Guard.NotNegative(defaultUserLimitOveragePercentage, nameof(defaultUserLimitOveragePercentage));
        // Checked as a long, so quotas beyond int range pass this guard.
        Guard.NotNegative(defaultSubscriptionStorageQuotaBytes, nameof(defaultSubscriptionStorageQuotaBytes));
        // The day and month counts from here down must not be negative; a value of zero is not
        // ruled out by the name of the check.
        Guard.NotNegative(paymentGenerationLeadDays, nameof(paymentGenerationLeadDays));
        Guard.NotNegative(subscriptionRenewalReminderLeadDays, nameof(subscriptionRenewalReminderLeadDays));
        Guard.NotNegative(annualPricingFreeMonths, nameof(annualPricingFreeMonths));
        Guard.NotNegative(defaultPricingStorageGb, nameof(defaultPricingStorageGb));
        Guard.NotNegative(minimumSellableStorageGb, nameof(minimumSellableStorageGb));
        Guard.NotNegative(vatRatePercent, nameof(vatRatePercent));
        Guard.NotNegative(storageMaintenanceLeadDays, nameof(storageMaintenanceLeadDays));
        Guard.NotNegative(storageMigrationLeadDays, nameof(storageMigrationLeadDays));
        Guard.NotNegative(subscriptionDataRetentionDays, nameof(subscriptionDataRetentionDays));
        Guard.NotNegative(subscriptionDataDeletionReminderIntervalDays, nameof(subscriptionDataDeletionReminderIntervalDays));
        DefaultStorageQuotaPolicy = defaultStorageQuotaPolicy;
        DefaultMaxOveragePercentage = defaultMaxOveragePercentage;
        DefaultStorageServerWarningThresholdPercentage = defaultStorageServerWarningThresholdPercentage;
        DefaultUserLimitPolicy = defaultUserLimitPolicy;
        DefaultUserLimitOveragePercentage = defaultUserLimitOveragePercentage;
        KillSwitchPolicy = killSwitchPolicy;
        KillSwitchMaxConsecutiveFailuresBeforeStop = killSwitchMaxConsecutiveFailuresBeforeStop;
        TwoFactorMethod = twoFactorMethod;
        SubscriptionExpiryGraceDays = subscriptionExpiryGraceDays;
        DefaultSubscriptionStorageQuotaBytes = defaultSubscriptionStorageQuotaBytes;
        EmailNotificationsEnabled = emailNotificationsEnabled;
        SmsNotificationsEnabled = smsNotificationsEnabled;
        // Null provider names and credentials become empty strings, so these properties stay
        // non-null. Non-null strings are kept as passed, including any surrounding whitespace.
        SmsProviderName = smsProviderName ?? string.Empty;
        SmsApiKey = smsApiKey ?? string.Empty;
        WhatsAppNotificationsEnabled = whatsAppNotificationsEnabled;
        WhatsAppProviderName = whatsAppProviderName ?? string.Empty;
        WhatsAppApiKey = whatsAppApiKey ?? string.Empty;
        // A blank schedule resets to "7,1", the CreateDefault value, instead of being cleared. For
        // example " " becomes "7,1", while "3" is kept as is.
        SubscriptionExpiryReminderDaysCsv = string.IsNullOrWhiteSpace(subscriptionExpiryReminderDaysCsv) ? "7,1" : subscriptionExpiryReminderDaysCsv;
        PaymentDueReminderDaysCsv = string.IsNullOrWhiteSpace(paymentDueReminderDaysCsv) ? "7,1" : paymentDueReminderDaysCsv;
        PaymentGenerationLeadDays = paymentGenerationLeadDays;
        SubscriptionRenewalReminderLeadDays = subscriptionRenewalReminderLeadDays;
        EnableTcmbExchangeRateSync = enableTcmbExchangeRateSync;
        EnableForeksExchangeRateSync = enableForeksExchangeRateSync;
        ForeksUsername = foreksUsername ?? string.Empty;
        ForeksPassword = foreksPassword ?? string.Empty;
        DefaultCountryId = defaultCountryId;
        // The optional URLs follow the constructor's blank-to-null and trim rule, so "" and "   "
        // both become null and " a " becomes "a".
        DefaultVelopackUpdateFeedUrl = string.IsNullOrWhiteSpace(defaultVelopackUpdateFeedUrl) ? null : defaultVelopackUpdateFeedUrl.Trim();
        TcmbApiUrl = string.IsNullOrWhiteSpace(tcmbApiUrl) ? null : tcmbApiUrl.Trim();
        ForeksApiUrl = string.IsNullOrWhiteSpace(foreksApiUrl) ? null : foreksApiUrl.Trim();
        DefaultCurrencyId = defaultCurrencyId;
        TcmbRateType = tcmbRateType;
        AnnualPricingFreeMonths = annualPricingFreeMonths;
        DefaultPricingStorageGb = defaultPricingStorageGb;
        MinimumSellableStorageGb = minimumSellableStorageGb;
        VatRatePercent = vatRatePercent;
        // Null becomes an empty string, matching the other credential fields.
        ClientApiKey = clientApiKey ?? string.Empty;
        OtpEmailEnabled = otpEmailEnabled;
        OtpSmtpHost = otpSmtpHost ?? string.Empty;
        // Zero or a negative number falls back to 587; for example 0 becomes 587 and 465 stays
        // 465.
        OtpSmtpPort = otpSmtpPort > 0 ? otpSmtpPort : 587;
        OtpSmtpUseSsl = otpSmtpUseSsl;
        OtpSmtpUserName = otpSmtpUserName ?? string.Empty;
        OtpSmtpPassword = otpSmtpPassword ?? string.Empty;
        OtpFromAddress = otpFromAddress ?? string.Empty;
        StorageMaintenanceLeadDays = storageMaintenanceLeadDays;
        StorageMigrationLeadDays = storageMigrationLeadDays;
        SubscriptionDataRetentionDays = subscriptionDataRetentionDays;
        SubscriptionDataDeletionReminderIntervalDays = subscriptionDataDeletionReminderIntervalDays;
        SubscriptionDataDeletionMode = subscriptionDataDeletionMode;
        // These five normalisations match the constructor's. Whichever path set them, the
        // reconciliation and quota-reminder intervals stay above zero and the notification lead
        // and retention hold days stay at zero or above.
        TenantUserInviteDownloadUrl = string.IsNullOrWhiteSpace(tenantUserInviteDownloadUrl) ? null : tenantUserInviteDownloadUrl.Trim();
        StorageUsageReconciliationIntervalHours = storageUsageReconciliationIntervalHours > 0 ? storageUsageReconciliationIntervalHours : 24;
        MaintenanceNotificationLeadDays = maintenanceNotificationLeadDays >= 0 ? maintenanceNotificationLeadDays : 3;
        QuotaWarningReminderIntervalDays = quotaWarningReminderIntervalDays > 0 ? quotaWarningReminderIntervalDays : 7;
        BackupRetentionHoldDays = backupRetentionHoldDays >= 0 ? backupRetentionHoldDays : 30;
    }

    /// <summary>
    /// Fills in the default country/currency only where they are still unset.
    /// Never overwrites an already-set value.
    /// </summary>
    public void SetDefaultsIfEmpty(CountryId? defaultCountryId, CurrencyId? defaultCurrencyId)
    {
        // Both conditions are needed: a null argument never clears a value, and a value that is
        // already set is never replaced. Once both are filled, repeated calls change nothing.
        if (DefaultCountryId is null && defaultCountryId is not null)
        {
            DefaultCountryId = defaultCountryId;
        }

        // Handled separately from country, so passing only one argument can fill country while
        // currency stays null, or the reverse.
        if (DefaultCurrencyId is null && defaultCurrencyId is not null)
        {
            DefaultCurrencyId = defaultCurrencyId;
        }
    }
}
