/*
 * Backs the owner's platform settings screen, which edits three kinds of setting: the API
 * connection options (kept in a local options store), the platform preferences record (loaded from
 * and saved to the server), and the provisioning file settings (e-mail, storage, SMS and WhatsApp,
 * kept in a local file). The constructor starts a refresh that loads preferences, the country and
 * currency lists, the provisioning file and the active product list into bindable properties.
 * Commands save everything, test each channel on its own, or test them all at once. Provisioning
 * content is only produced after every enabled check passes and the product's activation public
 * key is fetched; it can then be published to the server. StatusMessage and a shared busy overlay
 * report progress and results for every operation.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Provisioning;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;
using Calritix.Backup.Shared.Platform;
using Calritix.Platform.Common.Email;
using Calritix.Platform.Validation;
using System.Text.Json.Serialization;

namespace Calritix.Backup.Platform.Ui.Settings;

/// <summary>
/// Owner sistem ayarlari: platform API baglantisi, provizyon e-postasi, depolama,
/// SMS ve WhatsApp ayarlari.
/// TEST bu ayarlarin tamamini tek seferde dener.
/// </summary>
public sealed class PlatformSettingsViewModel : ViewModelBase
{
    /// <summary>
    /// Local API connection options; read once in the constructor and written only by
    /// TrySaveOptions.
    /// </summary>
    private readonly IPlatformApiOptionsStore optionsStore;
    /// <summary>
    /// Used only by CheckPlatformApiAsync, which calls it right after TrySaveOptions has stored the
    /// current options.
    /// </summary>
    private readonly IPlatformHealthClient healthClient;
    /// <summary>
    /// Loads and saves the server-side PlatformPreferences record that most of the policy,
    /// notification and pricing properties map to.
    /// </summary>
    private readonly IPlatformSettingsService settingsService;
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    /// <summary>
    /// Local provisioning file: read during LoadPreferencesAsync, written by SaveAsync and by
    /// TryGenerateProvisioningFileAsync.
    /// </summary>
    private readonly ProvisioningFileSettingsStore provisioningStore;
    /// <summary>
    /// Asked for a PEM public key by product code, only while generating provisioning content.
    /// </summary>
    private readonly IProductSigningPublicKeyService signingPublicKeyService;
    private readonly IProductDirectoryService productDirectoryService;
    /// <summary>
    /// Read only to stamp the publishing user's id; with no current session the id is Guid.Empty.
    /// </summary>
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// Sends generated provisioning content to the server for a product code.
    /// </summary>
    private readonly IProvisioningPublishService provisioningPublishService;
    /// <summary>
    /// Shared overlay; every Show in this class is paired with a Hide in a finally block, so a
    /// thrown exception cannot leave it visible.
    /// </summary>
    private readonly IBusyOverlayService busyOverlay;
    /// <summary>
    /// Called once per pairing request, so each pairing gets a new dialog instance.
    /// </summary>
    private readonly Func<WhatsAppPairingDialog> whatsAppPairingDialogFactory;
    private readonly WindowThemeManager themeManager;
    /// <summary>
    /// Null until the owner picks a product, or until the product list is loaded with exactly one
    /// active entry, which is then selected automatically.
    /// </summary>
    private ProductRow? selectedProvisioningProduct;
    /// <summary>
    /// These enum fields hold their type's default value until LoadPreferencesAsync copies the
    /// server values in.
    /// </summary>
    private StorageQuotaPolicy defaultStorageQuotaPolicy;
    private UserLimitPolicy defaultUserLimitPolicy;
    private KillSwitchPolicy killSwitchPolicy;
    private int subscriptionExpiryGraceDays;
    private bool provisioningSmsEnabled;
    private bool provisioningWhatsAppEnabled;
    private bool smsNotificationsEnabled;
    private bool whatsAppNotificationsEnabled;
    private bool enableForeksExchangeRateSync;
    /// <summary>
    /// These URL strings have no initializer, so they stay null until LoadPreferencesAsync assigns
    /// them.
    /// </summary>
    private string tcmbApiUrl;
    private string foreksApiUrl;
    private TcmbRateType tcmbRateType;
    private string defaultVelopackUpdateFeedUrl;
    private string tenantUserInviteDownloadUrl;
    private CountryOption? selectedDefaultCountry;
    private CurrencyRow? selectedDefaultCurrency;
    private int annualPricingFreeMonths;
    private int minimumSellableStorageGb;
    private bool otpEmailEnabled;
    /// <summary>
    /// Activation public key PEM: loaded from the provisioning file, replaced by a fresh key from
    /// the server on each successful generation, and written into the file by
    /// BuildProvisioningFileSettings. Starts empty, which the summary shows as "(yok)".
    /// </summary>
    private string lastActivationPublicKeyPem = string.Empty;

    /// <summary>
    /// Only active products, sorted by name; refilled by LoadProvisioningProductsAsync.
    /// </summary>
    public ObservableCollection<ProductRow> ProvisioningProducts { get; } = new();

    /// <summary>
    /// Country options built from the server's country list; the selection is matched by Guid.
    /// </summary>
    public ObservableCollection<CountryOption> DefaultCountryOptions { get; } = new();

    /// <summary>
    /// Currency rows as returned by the server, sorted by code.
    /// </summary>
    public ObservableCollection<CurrencyRow> DefaultCurrencyOptions { get; } = new();
    private string baseAddress = string.Empty;
    /// <summary>
    /// Same value TrySaveOptions falls back to when the field is left blank.
    /// </summary>
    private string signInPath = "/api/auth/sign-in";
    /// <summary>
    /// Not range-checked here; TrySaveOptions raises values below 1 to 1 when storing.
    /// </summary>
    private int timeoutSeconds = 30;
    private string clientApiKey = string.Empty;
    private string statusMessage = string.Empty;
    private TwoFactorMethod twoFactorMethod = TwoFactorMethod.OtpEmail;
    private double defaultUserLimitOveragePercentage = 0.1;
    private int killSwitchMaxConsecutiveFailuresBeforeStop = 2;
    private int subscriptionRenewalReminderLeadDays = 14;
    private int storageMaintenanceLeadDays = 1;
    private int storageMigrationLeadDays = 1;
    private int storageUsageReconciliationIntervalHours = 24;
    private int maintenanceNotificationLeadDays = 3;
    private int quotaWarningReminderIntervalDays = 7;
    private int backupRetentionHoldDays = 30;
    private int subscriptionDataRetentionDays = 90;
    private int subscriptionDataDeletionReminderIntervalDays = 7;
    private SubscriptionDataDeletionMode subscriptionDataDeletionMode = SubscriptionDataDeletionMode.RequiresAdminApproval;
    /// <summary>
    /// Last preferences record read from or sent to the server. SavePreferencesAsync builds its
    /// update as a with-copy of this record, so any server fields this screen does not edit are
    /// carried over unchanged.
    /// </summary>
    private PlatformPreferences loadedPreferences = new();

    private bool provisioningEmailEnabled = true;
    private string provisioningSmtpHost = string.Empty;
    /// <summary>
    /// This default and the upload defaults below match the fallbacks BuildProvisioningFileSettings
    /// applies when a value is zero or negative.
    /// </summary>
    private int provisioningSmtpPort = 587;
    private bool provisioningSmtpUseSsl = true;
    private string provisioningSmtpUsername = string.Empty;
    private string provisioningSmtpPassword = string.Empty;
    private string provisioningSmtpFrom = string.Empty;
    private bool provisioningStorageEnabled = true;
    /// <summary>
    /// Placeholder bucket name; overwritten by the value stored in the provisioning file once it is
    /// loaded.
    /// </summary>
    private string provisioningBucketName = "chrono-backup";
    private string provisioningEndpoint = string.Empty;
    private string provisioningAccessKey = string.Empty;
    private string provisioningSecretKey = string.Empty;
    private bool provisioningStorageUseSsl = true;
    private int provisioningChunkedUploadThresholdMb = 100;
    private int provisioningMultipartChunkSizeMb = 64;
    private int provisioningParallelUploadCount = 2;
    private string provisioningSmsApiKey = string.Empty;
    private string provisioningSmsSenderName = string.Empty;
    private string provisioningWhatsAppPhone = string.Empty;
    private string provisioningWhatsAppRegId = string.Empty;

    private bool emailNotificationsEnabled = true;
    private string smsProviderName = string.Empty;
    private string smsApiKey = string.Empty;
    private string whatsAppProviderName = string.Empty;
    private string whatsAppApiKey = string.Empty;

    private bool enableTcmbExchangeRateSync = true;
    private string foreksUsername = string.Empty;
    private string foreksPassword = string.Empty;
    private int defaultPricingStorageGb = 100;
    private double vatRatePercent = 20;

    private string otpSmtpHost = string.Empty;
    private int otpSmtpPort = 587;
    private bool otpSmtpUseSsl = true;
    private string otpSmtpUserName = string.Empty;
    private string otpSmtpPassword = string.Empty;
    private string otpFromAddress = string.Empty;

    /// <summary>
    /// Per-channel test results shown next to each section; set only by the single-test commands,
    /// never by the combined TEST command.
    /// </summary>
    private string provisioningEmailTestStatus = string.Empty;
    private string provisioningStorageTestStatus = string.Empty;
    private string provisioningSmsTestStatus = string.Empty;
    private string provisioningWhatsAppTestStatus = string.Empty;
    private string otpEmailTestStatus = string.Empty;

    /// <summary>
    /// Copies the dependencies, seeds the connection fields from the options store, wires each
    /// command to its private async method and starts the first refresh.
    /// </summary>
    public PlatformSettingsViewModel(
        IPlatformApiOptionsStore optionsStore,
        IPlatformHealthClient healthClient,
        IPlatformSettingsService settingsService,
        ICountryDirectoryService countryDirectoryService,
        ICurrencyDirectoryService currencyDirectoryService,
        ProvisioningFileSettingsStore provisioningStore,
        IProductSigningPublicKeyService signingPublicKeyService,
        IProductDirectoryService productDirectoryService,
        IPlatformSessionStore sessionStore,
        IProvisioningPublishService provisioningPublishService,
        IBusyOverlayService busyOverlay,
        Func<WhatsAppPairingDialog> whatsAppPairingDialogFactory,
        WindowThemeManager themeManager)
    {
        this.optionsStore = optionsStore;
        this.healthClient = healthClient;
        this.settingsService = settingsService;
        this.countryDirectoryService = countryDirectoryService;
        this.currencyDirectoryService = currencyDirectoryService;
        this.provisioningStore = provisioningStore;
        this.signingPublicKeyService = signingPublicKeyService;
        this.productDirectoryService = productDirectoryService;
        this.sessionStore = sessionStore;
        this.provisioningPublishService = provisioningPublishService;
        this.busyOverlay = busyOverlay;
        this.whatsAppPairingDialogFactory = whatsAppPairingDialogFactory;
        this.themeManager = themeManager;
        // A missing base address becomes an empty string, which fails the absolute-URI check in
        // CanGenerateProvisioningFile until the owner enters one.
        BaseAddress = optionsStore.Current.BaseAddress?.ToString() ?? string.Empty;
        SignInPath = optionsStore.Current.SignInPath;
        TimeoutSeconds = optionsStore.Current.TimeoutSeconds;

        // Each command ignores its parameter and simply runs the matching private method.
        SaveCommand = new AsyncRelayCommand(_ => SaveAsync());
        TestCommand = new AsyncRelayCommand(_ => TestAsync());
        TestProvisioningEmailCommand = new AsyncRelayCommand(_ => TestProvisioningEmailAsync());
        TestProvisioningStorageCommand = new AsyncRelayCommand(_ => TestProvisioningStorageAsync());
        TestProvisioningSmsCommand = new AsyncRelayCommand(_ => TestProvisioningSmsAsync());
        TestProvisioningWhatsAppCommand = new AsyncRelayCommand(_ => TestProvisioningWhatsAppAsync());
        TestOtpEmailCommand = new AsyncRelayCommand(_ => TestOtpEmailAsync());
        // Started without awaiting, so the constructor returns while loading goes on; the fields
        // show their defaults until the loaded values arrive, and PreferencesLoaded tells the view
        // when they have been applied.
        RefreshAsync();
    }

    /// <summary>Dialogda cagrilir: sunucu ayarlari + provizyon dosyasi + uygulama listesi yenilenir.</summary>
    public async Task RefreshAsync()
    {
        // Preferences load first and catch their own errors, so the product list still loads when
        // the server preferences cannot be read. The product step may then auto-select a product.
        await LoadPreferencesAsync().ConfigureAwait(true);
        await LoadProvisioningProductsAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Sunucudan okunan degerler UI'a yansidiktan sonra tetiklenir.
    /// </summary>
    public event EventHandler? PreferencesLoaded;

    /// <summary>
    /// Runs SaveAsync: options locally, preferences on the server, provisioning settings in the
    /// local file.
    /// </summary>
    public AsyncRelayCommand SaveCommand { get; }

    /// <summary>
    /// Runs every enabled provisioning check plus the OTP e-mail check and reports them all in one
    /// StatusMessage.
    /// </summary>
    public AsyncRelayCommand TestCommand { get; }

    public AsyncRelayCommand TestProvisioningEmailCommand { get; }

    public AsyncRelayCommand TestProvisioningStorageCommand { get; }

    public AsyncRelayCommand TestProvisioningSmsCommand { get; }

    public AsyncRelayCommand TestProvisioningWhatsAppCommand { get; }

    public AsyncRelayCommand TestOtpEmailCommand { get; }

    /// <summary>
    /// Written only by TestProvisioningEmailAsync, as "OK (message)" on success or "HATA: message"
    /// on failure; the other status properties follow the same format.
    /// </summary>
    public string ProvisioningEmailTestStatus
    {
        get => provisioningEmailTestStatus;
        set => SetProperty(ref provisioningEmailTestStatus, value);
    }

    public string ProvisioningStorageTestStatus
    {
        get => provisioningStorageTestStatus;
        set => SetProperty(ref provisioningStorageTestStatus, value);
    }

    public string ProvisioningSmsTestStatus
    {
        get => provisioningSmsTestStatus;
        set => SetProperty(ref provisioningSmsTestStatus, value);
    }

    public string ProvisioningWhatsAppTestStatus
    {
        get => provisioningWhatsAppTestStatus;
        set => SetProperty(ref provisioningWhatsAppTestStatus, value);
    }

    public string OtpEmailTestStatus
    {
        get => otpEmailTestStatus;
        set => SetProperty(ref otpEmailTestStatus, value);
    }

    /// <summary>
    /// Raises CanGenerateProvisioningFile on change because a valid absolute base address is one of
    /// its conditions.
    /// </summary>
    public string BaseAddress
    {
        get => baseAddress;
        set
        {
            if (SetProperty(ref baseAddress, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public int TimeoutSeconds
    {
        get => timeoutSeconds;
        set => SetProperty(ref timeoutSeconds, value);
    }

    public string SignInPath
    {
        get => signInPath;
        set => SetProperty(ref signInPath, value);
    }

    /// <summary>
    /// Loaded from and saved to the server preferences, copied into the provisioning file as
    /// PlatformApiKey, and shown only by its last six characters in the summary.
    /// </summary>
    public string ClientApiKey
    {
        get => clientApiKey;
        set => SetProperty(ref clientApiKey, value);
    }

    /// <summary>
    /// Kriptografik olarak güçlü bir <c>ClientApiKey</c> üretir, atar ve döndürür.
    /// </summary>
    public string GenerateClientApiKey()
    {
        // Assigning through the property raises PropertyChanged so the view shows the new key; it
        // is only persisted when the settings are saved.
        ClientApiKey = CreateSecureApiKey();
        return ClientApiKey;
    }

    /// <summary>
    /// When true, TrySaveOptions refuses to save unless the OTP SMTP fields are filled and the user
    /// name is a valid address, and TestAsync also runs the OTP e-mail check.
    /// </summary>
    public bool OtpEmailEnabled
    {
        get => otpEmailEnabled;
        set => SetProperty(ref otpEmailEnabled, value);
    }

    public string OtpSmtpHost
    {
        get => otpSmtpHost;
        set => SetProperty(ref otpSmtpHost, value);
    }

    public int OtpSmtpPort
    {
        get => otpSmtpPort;
        set => SetProperty(ref otpSmtpPort, value);
    }

    public bool OtpSmtpUseSsl
    {
        get => otpSmtpUseSsl;
        set => SetProperty(ref otpSmtpUseSsl, value);
    }

    public string OtpSmtpUserName
    {
        get => otpSmtpUserName;
        set => SetProperty(ref otpSmtpUserName, value);
    }

    public string OtpSmtpPassword
    {
        get => otpSmtpPassword;
        set => SetProperty(ref otpSmtpPassword, value);
    }

    public string OtpFromAddress
    {
        get => otpFromAddress;
        set => SetProperty(ref otpFromAddress, value);
    }

    /// <summary>
    /// Takes 32 random bytes, Base64-encodes them into 44 characters (43 data characters plus one
    /// "=" pad) and removes "+", "/" and "=". The result is at most 43 characters, a little shorter
    /// when the encoding happened to contain "+" or "/".
    /// </summary>
    private static string CreateSecureApiKey()
    {
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            .Replace("+", string.Empty, StringComparison.Ordinal)
            .Replace("/", string.Empty, StringComparison.Ordinal)
            .Replace("=", string.Empty, StringComparison.Ordinal);
    }

    /// <summary>
    /// This and the following notification properties are copied into the preferences'
    /// Notifications section on save.
    /// </summary>
    public bool EmailNotificationsEnabled
    {
        get => emailNotificationsEnabled;
        set => SetProperty(ref emailNotificationsEnabled, value);
    }

    public bool SmsNotificationsEnabled
    {
        get => smsNotificationsEnabled;
        set => SetProperty(ref smsNotificationsEnabled, value);
    }

    public string SmsProviderName
    {
        get => smsProviderName;
        set => SetProperty(ref smsProviderName, value);
    }

    public string SmsApiKey
    {
        get => smsApiKey;
        set => SetProperty(ref smsApiKey, value);
    }

    public bool WhatsAppNotificationsEnabled
    {
        get => whatsAppNotificationsEnabled;
        set => SetProperty(ref whatsAppNotificationsEnabled, value);
    }

    public string WhatsAppProviderName
    {
        get => whatsAppProviderName;
        set => SetProperty(ref whatsAppProviderName, value);
    }

    public string WhatsAppApiKey
    {
        get => whatsAppApiKey;
        set => SetProperty(ref whatsAppApiKey, value);
    }

    public bool EnableTcmbExchangeRateSync
    {
        get => enableTcmbExchangeRateSync;
        set => SetProperty(ref enableTcmbExchangeRateSync, value);
    }

    public bool EnableForeksExchangeRateSync
    {
        get => enableForeksExchangeRateSync;
        set => SetProperty(ref enableForeksExchangeRateSync, value);
    }

    public string ForeksUsername
    {
        get => foreksUsername;
        set => SetProperty(ref foreksUsername, value);
    }

    public string ForeksPassword
    {
        get => foreksPassword;
        set => SetProperty(ref foreksPassword, value);
    }

    /// <summary>
    /// Saved trimmed, or as null when blank; ForeksApiUrl is handled the same way.
    /// </summary>
    public string TcmbApiUrl
    {
        get => tcmbApiUrl;
        set => SetProperty(ref tcmbApiUrl, value);
    }

    public string ForeksApiUrl
    {
        get => foreksApiUrl;
        set => SetProperty(ref foreksApiUrl, value);
    }

    public TcmbRateType TcmbRateType
    {
        get => tcmbRateType;
        set => SetProperty(ref tcmbRateType, value);
    }

    /// <summary>
    /// Radio-button adapter for TcmbRateType: setting true selects ForexSelling, and false is
    /// ignored, so the radio that gets unchecked when another is chosen does not overwrite the
    /// value. The other Is... adapters below follow the same pattern.
    /// </summary>
    public bool IsTcmbRateTypeForexSelling
    {
        get => TcmbRateType == TcmbRateType.ForexSelling;
        set
        {
            if (value)
            {
                TcmbRateType = TcmbRateType.ForexSelling;
            }
        }
    }

    public bool IsTcmbRateTypeBanknoteSelling
    {
        get => TcmbRateType == TcmbRateType.BanknoteSelling;
        set
        {
            if (value)
            {
                TcmbRateType = TcmbRateType.BanknoteSelling;
            }
        }
    }

    /// <summary>
    /// Server-wide default stored in preferences; the provisioning file does not use it and takes
    /// the selected product's own update feed URL instead.
    /// </summary>
    public string DefaultVelopackUpdateFeedUrl
    {
        get => defaultVelopackUpdateFeedUrl;
        set => SetProperty(ref defaultVelopackUpdateFeedUrl, value);
    }

    /// <summary>
    /// Saved trimmed, or as null when blank.
    /// </summary>
    public string TenantUserInviteDownloadUrl
    {
        get => tenantUserInviteDownloadUrl;
        set => SetProperty(ref tenantUserInviteDownloadUrl, value);
    }

    /// <summary>
    /// Enabling a section makes its fields part of CanGenerateProvisioningFile, so every gating
    /// flag and field raises that property when it changes.
    /// </summary>
    public bool ProvisioningEmailEnabled
    {
        get => provisioningEmailEnabled;
        set
        {
            if (SetProperty(ref provisioningEmailEnabled, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public string ProvisioningSmtpHost
    {
        get => provisioningSmtpHost;
        set
        {
            if (SetProperty(ref provisioningSmtpHost, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    /// <summary>
    /// Not part of the generation gate, so it raises no button refresh; zero or a negative value is
    /// written to the file as 587.
    /// </summary>
    public int ProvisioningSmtpPort
    {
        get => provisioningSmtpPort;
        set => SetProperty(ref provisioningSmtpPort, value);
    }

    public bool ProvisioningSmtpUseSsl
    {
        get => provisioningSmtpUseSsl;
        set => SetProperty(ref provisioningSmtpUseSsl, value);
    }

    /// <summary>
    /// The user name has three roles: it must be a valid e-mail address to pass the gate, it is the
    /// sender when From is blank, and it receives the test message.
    /// </summary>
    public string ProvisioningSmtpUsername
    {
        get => provisioningSmtpUsername;
        set
        {
            if (SetProperty(ref provisioningSmtpUsername, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public string ProvisioningSmtpPassword
    {
        get => provisioningSmtpPassword;
        set
        {
            if (SetProperty(ref provisioningSmtpPassword, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    /// <summary>
    /// Optional; when blank, the trimmed user name is used as the sender in both the file and the
    /// test.
    /// </summary>
    public string ProvisioningSmtpFrom
    {
        get => provisioningSmtpFrom;
        set => SetProperty(ref provisioningSmtpFrom, value);
    }

    public bool ProvisioningStorageEnabled
    {
        get => provisioningStorageEnabled;
        set
        {
            if (SetProperty(ref provisioningStorageEnabled, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public string ProvisioningBucketName
    {
        get => provisioningBucketName;
        set
        {
            if (SetProperty(ref provisioningBucketName, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    /// <summary>
    /// Either a full http or https URL or a bare host; CheckProvisioningStorageAsync chooses the
    /// scheme for a bare host.
    /// </summary>
    public string ProvisioningEndpoint
    {
        get => provisioningEndpoint;
        set
        {
            if (SetProperty(ref provisioningEndpoint, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public string ProvisioningAccessKey
    {
        get => provisioningAccessKey;
        set
        {
            if (SetProperty(ref provisioningAccessKey, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    /// <summary>
    /// Unlike the access key, the secret is written to the file and used in the test without
    /// trimming.
    /// </summary>
    public string ProvisioningSecretKey
    {
        get => provisioningSecretKey;
        set
        {
            if (SetProperty(ref provisioningSecretKey, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public bool ProvisioningStorageUseSsl
    {
        get => provisioningStorageUseSsl;
        set => SetProperty(ref provisioningStorageUseSsl, value);
    }

    /// <summary>
    /// Zero or a negative value is written to the file as 100; the two upload settings below fall
    /// back to 64 and 2 in the same way.
    /// </summary>
    public int ProvisioningChunkedUploadThresholdMb
    {
        get => provisioningChunkedUploadThresholdMb;
        set => SetProperty(ref provisioningChunkedUploadThresholdMb, value);
    }

    public int ProvisioningMultipartChunkSizeMb
    {
        get => provisioningMultipartChunkSizeMb;
        set => SetProperty(ref provisioningMultipartChunkSizeMb, value);
    }

    public int ProvisioningParallelUploadCount
    {
        get => provisioningParallelUploadCount;
        set => SetProperty(ref provisioningParallelUploadCount, value);
    }

    public bool ProvisioningSmsEnabled
    {
        get => provisioningSmsEnabled;
        set
        {
            if (SetProperty(ref provisioningSmsEnabled, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    /// <summary>
    /// The same key is handed to the WhatsApp pairing dialog and sent as the header in the WhatsApp
    /// device check, so clearing it also stops those.
    /// </summary>
    public string ProvisioningSmsApiKey
    {
        get => provisioningSmsApiKey;
        set
        {
            if (SetProperty(ref provisioningSmsApiKey, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public string ProvisioningSmsSenderName
    {
        get => provisioningSmsSenderName;
        set
        {
            if (SetProperty(ref provisioningSmsSenderName, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public bool ProvisioningWhatsAppEnabled
    {
        get => provisioningWhatsAppEnabled;
        set
        {
            if (SetProperty(ref provisioningWhatsAppEnabled, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    public string ProvisioningWhatsAppPhone
    {
        get => provisioningWhatsAppPhone;
        set
        {
            if (SetProperty(ref provisioningWhatsAppPhone, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    /// <summary>
    /// Filled in from the pairing dialog; together with the phone number it is required before the
    /// WhatsApp section can pass the gate or the check.
    /// </summary>
    public string ProvisioningWhatsAppRegId
    {
        get => provisioningWhatsAppRegId;
        set
        {
            if (SetProperty(ref provisioningWhatsAppRegId, value))
            {
                RaiseProvisioningButtonStatesChanged();
            }
        }
    }

    /// <summary>
    /// WhatsApp "Eşleştir" butonu - eşleştirme diyaloğunu açar; onaylanırsa telefon ve reg_id
    /// diyalogdan alınır.
    /// </summary>
    public void OpenWhatsAppPairingDialog()
    {
        // The dialog is themed and owned by the main window so it opens centred over the app,
        // modal.
        var dialog = whatsAppPairingDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        // Assumes the dialog's DataContext is a WhatsAppPairingViewModel; any other type throws
        // InvalidCastException here.
        WhatsAppPairingViewModel vm = (WhatsAppPairingViewModel)dialog.DataContext;
        // Pairing uses the SMS section's API key; the current phone number pre-fills the dialog.
        vm.ApiKey = ProvisioningSmsApiKey;
        vm.Phone = ProvisioningWhatsAppPhone;
        // Blocks until the dialog closes; a false or null result leaves the phone number and
        // registration id unchanged.
        bool? result = dialog.ShowDialog();
        if (result == true)
        {
            // Set through the properties so CanGenerateProvisioningFile is re-raised with the new
            // values.
            ProvisioningWhatsAppPhone = vm.Phone;
            ProvisioningWhatsAppRegId = vm.RegId;
        }
    }

    /// <summary>
    /// Owner hangi uygulama icin provizyon dosyasi urettigini secer.
    /// </summary>
    public ProductRow? SelectedProvisioningProduct
    {
        // Clears StatusMessage only on an actual change, so reselecting the same product keeps the
        // last message.
        get => selectedProvisioningProduct;
        set
        {
            if (SetProperty(ref selectedProvisioningProduct, value))
            {
                RaiseProvisioningButtonStatesChanged();
                StatusMessage = string.Empty;
            }
        }
    }

    /// <summary>
    /// Saved as its CountryId, or null when nothing is selected.
    /// </summary>
    public CountryOption? SelectedDefaultCountry
    {
        get => selectedDefaultCountry;
        set => SetProperty(ref selectedDefaultCountry, value);
    }

    /// <summary>
    /// Saved by parsing CurrencyId into a Guid, or null when nothing is selected.
    /// </summary>
    public CurrencyRow? SelectedDefaultCurrency
    {
        get => selectedDefaultCurrency;
        set => SetProperty(ref selectedDefaultCurrency, value);
    }

    /// <summary>
    /// Builds a plain-text summary of the values that go into provisioning for the selected
    /// product; a missing product just leaves blank name, code, version and feed fields.
    /// </summary>
    public string BuildGeneratedValuesSummary()
    {
        ProductRow? selected = SelectedProvisioningProduct;
        // Fingerprint is the first 16 of the 64 hex characters of SHA-256 over the PEM's UTF-8
        // bytes; an empty or whitespace PEM shows "(yok)".
        string publicKey = string.IsNullOrWhiteSpace(lastActivationPublicKeyPem) ? "(yok)" : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(lastActivationPublicKeyPem))).Substring(0, 16);
        // A 43-character key is shown as "..." plus its last 6 characters; a key of 6 characters
        // or fewer is shown in full, and an empty one as "(boş)".
        string apiKeyTail = string.IsNullOrEmpty(ClientApiKey) ? "(boş)" : ClientApiKey.Length > 6 ? $"...{ClientApiKey[^6..]}" : ClientApiKey;
        return $"Ürün: {selected?.Name} ({selected?.Code})\n" +
               $"Ürün Sürümü: {selected?.CurrentVersionNumber}\n" +
               $"Platform API Adresi: {BaseAddress}\n" +
               $"Client API Key (son 6 hane): {apiKeyTail}\n" +
               $"Velopack Güncelleme Adresi: {selected?.VelopackUpdateFeedUrl}\n" +
               $"Aktivasyon Açık Anahtarı - SHA256 parmak izi (ilk 16 hex): {publicKey}\n\n" +
               $"Aktivasyon Açık Anahtarı (tam PEM):\n{lastActivationPublicKeyPem}";
    }

    /// <summary>
    /// Provizyon dosyasını önce <see cref="TryGenerateProvisioningFileAsync"/> ile üretir (tüm testler
    /// geçmelidir), sonra seçili ürün için platform sunucusuna yayınlar.
    /// </summary>
    public async Task<bool> PublishProvisioningAsync()
    {
        // Fails early without running any checks when no product is selected.
        ProductRow? selected = SelectedProvisioningProduct;
        if (selected == null)
        {
            StatusMessage = "Provizyon YAYINLANMADI - önce hangi uygulama için yayınlanacağını seçin.";
            return false;
        }
        // Generation runs all checks, fetches the public key and saves the local file; a null
        // result means one of those steps stopped it.
        string? content = await TryGenerateProvisioningFileAsync().ConfigureAwait(true);
        if (content == null)
        {
            return false; // reason is already in StatusMessage
        }

        // Generation has already hidden its own overlay in its finally block, so this opens a new
        // one for the publish step.
        busyOverlay.Show($"'{selected.Name}' provizyonu sunucuya yayınlanıyor...");
        try
        {
            // With no current session, the publish is stamped with Guid.Empty.
            Guid publishedByUserId = sessionStore.Current?.UserId ?? Guid.Empty;
            ProvisioningPublishResult result =
                await provisioningPublishService.PublishAsync(selected.Code, content, publishedByUserId).ConfigureAwait(true);
            // Version and timestamp come from the server's publish result.
            StatusMessage = $"Provizyon yayınlandı - '{selected.Name}' sürüm {result.Version} ({result.PublishedAtUtc:yyyy-MM-dd HH:mm:ss}). İstemciler bir sonraki açılışlarında otomatik alacak.";
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = "Provizyon YAYINLANAMADI: " + ex.Message;
            return false;
        }
        finally
        {
            busyOverlay.Hide();
        }
    }

    /// <summary>
    /// Mevcut ekrandaki değerlerden provizyon dosyası ayarlarını oluşturur (E-posta/Depolama/SMS/WhatsApp +
    /// seçili ürün + platform API adresi/anahtarı/Velopack güncelleme adresi).
    /// </summary>
    private ProvisioningFileSettings BuildProvisioningFileSettings()
    {
        // Maps the current screen values to the file model. Text fields are trimmed (passwords and
        // the secret key are not), the SMTP port and upload sizes fall back to 587, 100, 64 and 2
        // when zero or negative, a blank From falls back to the user name, and the kill-switch
        // policy is written as its enum member name. Product fields come from the selected product
        // and are empty when none is selected, and the activation key is whatever
        // lastActivationPublicKeyPem holds at this moment.
        return new ProvisioningFileSettings
        {
            General = new ProvisioningGeneralSettings
            {
                PlatformApiBaseUrl = BaseAddress.Trim(),
                PlatformApiKey = ClientApiKey,
                ActivationPublicKeyPem = lastActivationPublicKeyPem,
                KillSwitchPolicy = KillSwitchPolicy.ToString(),
                KillSwitchMaxConsecutiveFailuresBeforeStop = KillSwitchMaxConsecutiveFailuresBeforeStop,
                VelopackUpdateFeedUrl = SelectedProvisioningProduct?.VelopackUpdateFeedUrl ?? string.Empty,
                ProductCode = SelectedProvisioningProduct?.Code ?? string.Empty,
                ProductVersion = SelectedProvisioningProduct?.CurrentVersionNumber ?? string.Empty,
                BackupRetentionHoldDays = BackupRetentionHoldDays
            },
            Email = new ProvisioningEmailSettings
            {
                Enabled = ProvisioningEmailEnabled,
                SmtpHost = ProvisioningSmtpHost.Trim(),
                SmtpPort = ProvisioningSmtpPort <= 0 ? 587 : ProvisioningSmtpPort,
                UseSsl = ProvisioningSmtpUseSsl,
                Username = ProvisioningSmtpUsername.Trim(),
                Password = ProvisioningSmtpPassword,
                From = string.IsNullOrWhiteSpace(ProvisioningSmtpFrom) ? ProvisioningSmtpUsername.Trim() : ProvisioningSmtpFrom.Trim()
            },
            Storage = new ProvisioningStorageSettings
            {
                Enabled = ProvisioningStorageEnabled,
                BucketName = ProvisioningBucketName.Trim(),
                Endpoint = ProvisioningEndpoint.Trim(),
                AccessKey = ProvisioningAccessKey.Trim(),
                SecretKey = ProvisioningSecretKey,
                UseSsl = ProvisioningStorageUseSsl,
                ChunkedUploadThresholdMb = ProvisioningChunkedUploadThresholdMb <= 0 ? 100 : ProvisioningChunkedUploadThresholdMb,
                MultipartChunkSizeMb = ProvisioningMultipartChunkSizeMb <= 0 ? 64 : ProvisioningMultipartChunkSizeMb,
                ParallelUploadCount = ProvisioningParallelUploadCount <= 0 ? 2 : ProvisioningParallelUploadCount
            },
            Sms = new ProvisioningSmsSettings
            {
                Enabled = ProvisioningSmsEnabled,
                ApiKey = ProvisioningSmsApiKey.Trim(),
                SenderName = ProvisioningSmsSenderName.Trim()
            },
            WhatsApp = new ProvisioningWhatsAppSettings
            {
                Enabled = ProvisioningWhatsAppEnabled,
                Phone = ProvisioningWhatsAppPhone.Trim(),
                RegId = ProvisioningWhatsAppRegId.Trim()
            }
        };
    }

    /// <summary>
    /// Stored in preferences; the two radio adapters below set it.
    /// </summary>
    public StorageQuotaPolicy DefaultStorageQuotaPolicy
    {
        get => defaultStorageQuotaPolicy;
        set => SetProperty(ref defaultStorageQuotaPolicy, value);
    }

    public bool IsDefaultPolicyWarn
    {
        get => DefaultStorageQuotaPolicy == StorageQuotaPolicy.Warn;
        set
        {
            if (value)
            {
                DefaultStorageQuotaPolicy = StorageQuotaPolicy.Warn;
            }
        }
    }

    public bool IsDefaultPolicyBlock
    {
        get => DefaultStorageQuotaPolicy == StorageQuotaPolicy.Block;
        set
        {
            if (value)
            {
                DefaultStorageQuotaPolicy = StorageQuotaPolicy.Block;
            }
        }
    }

    /// <summary>
    /// This and the pricing values below are plain pass-throughs to the preferences record, with no
    /// range checks here.
    /// </summary>
    public int AnnualPricingFreeMonths
    {
        get => annualPricingFreeMonths;
        set => SetProperty(ref annualPricingFreeMonths, value);
    }

    public int DefaultPricingStorageGb
    {
        get => defaultPricingStorageGb;
        set => SetProperty(ref defaultPricingStorageGb, value);
    }

    public int MinimumSellableStorageGb
    {
        get => minimumSellableStorageGb;
        set => SetProperty(ref minimumSellableStorageGb, value);
    }

    public double VatRatePercent
    {
        get => vatRatePercent;
        set => SetProperty(ref vatRatePercent, value);
    }

    public UserLimitPolicy DefaultUserLimitPolicy
    {
        get => defaultUserLimitPolicy;
        set => SetProperty(ref defaultUserLimitPolicy, value);
    }

    public bool IsDefaultUserLimitPolicyWarn
    {
        get => DefaultUserLimitPolicy == UserLimitPolicy.Warn;
        set
        {
            if (value)
            {
                DefaultUserLimitPolicy = UserLimitPolicy.Warn;
            }
        }
    }

    public bool IsDefaultUserLimitPolicyBlock
    {
        get => DefaultUserLimitPolicy == UserLimitPolicy.Block;
        set
        {
            if (value)
            {
                DefaultUserLimitPolicy = UserLimitPolicy.Block;
            }
        }
    }

    /// <summary>
    /// Copied to preferences as is, with no range checks here.
    /// </summary>
    public double DefaultUserLimitOveragePercentage
    {
        get => defaultUserLimitOveragePercentage;
        set => SetProperty(ref defaultUserLimitOveragePercentage, value);
    }

    /// <summary>
    /// Default OtpEmail until loaded; the four Is2fa adapters below select one method each.
    /// </summary>
    public TwoFactorMethod TwoFactorMethod
    {
        get => twoFactorMethod;
        set => SetProperty(ref twoFactorMethod, value);
    }

    public bool Is2faDisabled
    {
        get => TwoFactorMethod == TwoFactorMethod.Disabled;
        set
        {
            if (value)
            {
                TwoFactorMethod = TwoFactorMethod.Disabled;
            }
        }
    }

    public bool Is2faTotp
    {
        get => TwoFactorMethod == TwoFactorMethod.Totp;
        set
        {
            if (value)
            {
                TwoFactorMethod = TwoFactorMethod.Totp;
            }
        }
    }

    public bool Is2faOtpEmail
    {
        get => TwoFactorMethod == TwoFactorMethod.OtpEmail;
        set
        {
            if (value)
            {
                TwoFactorMethod = TwoFactorMethod.OtpEmail;
            }
        }
    }

    public bool Is2faOtpSms
    {
        get => TwoFactorMethod == TwoFactorMethod.OtpSms;
        set
        {
            if (value)
            {
                TwoFactorMethod = TwoFactorMethod.OtpSms;
            }
        }
    }

    /// <summary>
    /// Sent both to the server preferences and to the provisioning file, where it is written as its
    /// enum name.
    /// </summary>
    public KillSwitchPolicy KillSwitchPolicy
    {
        get => killSwitchPolicy;
        set => SetProperty(ref killSwitchPolicy, value);
    }

    public bool IsKillSwitchFailOpen
    {
        get => KillSwitchPolicy == KillSwitchPolicy.FailOpen;
        set
        {
            if (value)
            {
                KillSwitchPolicy = KillSwitchPolicy.FailOpen;
            }
        }
    }

    public bool IsKillSwitchFailClosed
    {
        get => KillSwitchPolicy == KillSwitchPolicy.FailClosed;
        set
        {
            if (value)
            {
                KillSwitchPolicy = KillSwitchPolicy.FailClosed;
            }
        }
    }

    /// <summary>
    /// Also written into the provisioning file's general section.
    /// </summary>
    public int KillSwitchMaxConsecutiveFailuresBeforeStop
    {
        get => killSwitchMaxConsecutiveFailuresBeforeStop;
        set => SetProperty(ref killSwitchMaxConsecutiveFailuresBeforeStop, value);
    }

    public int SubscriptionExpiryGraceDays
    {
        get => subscriptionExpiryGraceDays;
        set => SetProperty(ref subscriptionExpiryGraceDays, value);
    }

    /// <summary>
    /// Otomatik Abonelik Hatırlatıcı Takip - "abonelik bitiyor" e-postasının kaç gün önce
    /// gönderileceği (<c>PlatformPreferences.SubscriptionRenewalReminderLeadDays</c>).
    /// </summary>
    public int SubscriptionRenewalReminderLeadDays
    {
        get => subscriptionRenewalReminderLeadDays;
        set => SetProperty(ref subscriptionRenewalReminderLeadDays, value);
    }

    /// <summary>
    /// Abonelik Bakım Bildirimleri - "depolama bakımı" e-postasının bakım
    /// başlangıcından kaç gün önce gönderileceği (<c>PlatformPreferences.StorageMaintenanceLeadDays</c>).
    /// </summary>
    public int StorageMaintenanceLeadDays
    {
        get => storageMaintenanceLeadDays;
        set => SetProperty(ref storageMaintenanceLeadDays, value);
    }

    /// <summary>
    /// Abonelik depolama geçiş bildirimleri - geçiş duyurusuna özel önceden bildirim ufku
    /// (<c>PlatformPreferences.StorageMigrationLeadDays</c>).
    /// </summary>
    public int StorageMigrationLeadDays
    {
        get => storageMigrationLeadDays;
        set => SetProperty(ref storageMigrationLeadDays, value);
    }

    /// <summary>
    /// Depolama Kullanımı Sunucu Tarafı Mutabakatı - sunucudaki depolama kullanımı
    /// kaydının kendiliğinden yeniden hesaplanması için bir çalışmanın diğerinden en az kaç saat
    /// sonra tetikleneceği (<c>PlatformPreferences.StorageUsageReconciliationIntervalHours</c>).
    /// </summary>
    public int StorageUsageReconciliationIntervalHours
    {
        get => storageUsageReconciliationIntervalHours;
        set => SetProperty(ref storageUsageReconciliationIntervalHours, value);
    }

    /// <summary>
    /// Abonelik ve Depolama Yaşam Döngüsü Tutarlılığı - bakım bildiriminin kaç gün önce
    /// gönderileceği (<c>PlatformPreferences.MaintenanceNotificationLeadDays</c>).
    /// </summary>
    public int MaintenanceNotificationLeadDays
    {
        get => maintenanceNotificationLeadDays;
        set => SetProperty(ref maintenanceNotificationLeadDays, value);
    }

    /// <summary>
    /// Abonelik ve Depolama Yaşam Döngüsü Tutarlılığı - kota uyarı e-postası hatırlatmasının
    /// en az kaç gün sonra yeniden tetikleneceği
    /// (<c>PlatformPreferences.QuotaWarningReminderIntervalDays</c>).
    /// </summary>
    public int QuotaWarningReminderIntervalDays
    {
        get => quotaWarningReminderIntervalDays;
        set => SetProperty(ref quotaWarningReminderIntervalDays, value);
    }

    /// <summary>Yedek saklama bekletme süresi (gün); provizyon dosyasına da yazılır.</summary>
    public int BackupRetentionHoldDays
    {
        get => backupRetentionHoldDays;
        set => SetProperty(ref backupRetentionHoldDays, value);
    }

    /// <summary>Abonelik ömür döngüsü - abonelik verisi bekletme (Valid disindaki gecikme sonrasi) gun.</summary>
    public int SubscriptionDataRetentionDays
    {
        get => subscriptionDataRetentionDays;
        set => SetProperty(ref subscriptionDataRetentionDays, value);
    }

    /// <summary>Abonelik ömür döngüsü - abonelik verisi silme (depolama temizligi) hatirlatma araligi (gun).</summary>
    public int SubscriptionDataDeletionReminderIntervalDays
    {
        get => subscriptionDataDeletionReminderIntervalDays;
        set => SetProperty(ref subscriptionDataDeletionReminderIntervalDays, value);
    }

    /// <summary>
    /// Abonelik ömür döngüsü - abonelik verisi silme (depolama temizligi) nasil onaylanir:
    /// owner onayi (varsayilan) veya otomatik.
    /// </summary>
    public SubscriptionDataDeletionMode SubscriptionDataDeletionMode
    {
        get => subscriptionDataDeletionMode;
        set => SetProperty(ref subscriptionDataDeletionMode, value);
    }

    /// <summary>
    /// Radio adapters for the deletion mode; a false assignment is ignored.
    /// </summary>
    public bool IsSubscriptionDataDeletionAutomatic
    {
        get => SubscriptionDataDeletionMode == SubscriptionDataDeletionMode.Automatic;
        set
        {
            if (value)
            {
                SubscriptionDataDeletionMode = SubscriptionDataDeletionMode.Automatic;
            }
        }
    }

    public bool IsSubscriptionDataDeletionRequiresAdminApproval
    {
        get => SubscriptionDataDeletionMode == SubscriptionDataDeletionMode.RequiresAdminApproval;
        set
        {
            if (value)
            {
                SubscriptionDataDeletionMode = SubscriptionDataDeletionMode.RequiresAdminApproval;
            }
        }
    }

    /// <summary>
    /// Shared result line: every load, save, test, generate and publish step writes its outcome
    /// here, and a later step overwrites an earlier one. Only this class, or callers of
    /// ReportProvisioningLocalFileOutcome, can set it.
    /// </summary>
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    /// <summary>
    /// Provizyon dosyasinin yerel olarak kaydedilmesinin sonucunu StatusMessage'a yansitir.
    /// </summary>
    public void ReportProvisioningLocalFileOutcome(string message) => StatusMessage = message;

    /// <summary>
    /// Saves in a fixed order: local options, then server preferences, then the provisioning file.
    /// A failure at one step skips the later ones.
    /// </summary>
    private async Task SaveAsync()
    {
        // Validation runs before the overlay appears; on failure TrySaveOptions has already set
        // the reason.
        if (!TrySaveOptions())
        {
            return;
        }
        busyOverlay.Show("Platform ayarları kaydediliyor...");
        try
        {
            // If the server save throws, the provisioning file is not written, and the catch
            // reports the exception message.
            await SavePreferencesAsync().ConfigureAwait(true);
            await provisioningStore.SaveAsync(BuildProvisioningFileSettings()).ConfigureAwait(true);
            StatusMessage = "Platform ayarları güncellendi.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Platform ayarları KAYDEDİLEMEDİ: " + ex.Message;
        }
        finally
        {
            busyOverlay.Hide();
        }
    }

    /// <summary>
    /// Reports a combined result; the overall pass flag from the provisioning checks is discarded
    /// here because nothing is generated.
    /// </summary>
    private async Task TestAsync()
    {
        StatusMessage = "Test ediliyor (API, Provizyon E-postası, Provizyon Depolama, OTP E-postası)...";
        (bool _, string combined) = await RunProvisioningChecksAsync().ConfigureAwait(true);
        // A disabled OTP section is reported as passed with a "skipped" note instead of being
        // contacted.
        ProvisioningCheckOutcome otp = OtpEmailEnabled
            ? await RunSingleCheckAsync("OTP E-postası test ediliyor...", CheckOtpEmailAsync).ConfigureAwait(true)
            : new ProvisioningCheckOutcome(true, "devre dışı, atlandı");
        // Appends the OTP result to the combined provisioning text.
        StatusMessage = $"{combined} · OTP E-postası: {(otp.Success ? "OK" : "HATA")} ({otp.Message})";
    }

    /// <summary>
    /// Validates the connection options and, when they pass, writes them to the options store. It
    /// returns false after setting StatusMessage.
    /// </summary>
    private bool TrySaveOptions()
    {
        // The out variable shadows the field of the same name, so it is the parsed Uri, not the
        // text, that is stored.
        if (!Uri.TryCreate(BaseAddress, UriKind.Absolute, out Uri? baseAddress))
        {
            StatusMessage = "Geçerli bir API adresi girin.";
            return false;
        }
        // OTP SMTP fields are only required when OTP e-mail is enabled.
        if (OtpEmailEnabled && (!HasOtpEmailFields() || !IsValidEmailAddress(OtpSmtpUserName)))
        {
            StatusMessage = "OTP e-postası açıkken SMTP alanları eksik olamaz ve kullanıcı adı geçerli bir e-posta olmalı.";
            return false;
        }

        // A blank sign-in path falls back to the default, and the timeout is raised to at least 1
        // (for example 0 or -5 becomes 1).
        optionsStore.Set(new PlatformApiOptions
        {
            BaseAddress = baseAddress,
            SignInPath = string.IsNullOrWhiteSpace(SignInPath) ? "/api/auth/sign-in" : SignInPath,
            TimeoutSeconds = Math.Max(TimeoutSeconds, 1)
        });
        return true;
    }

    /// <summary>
    /// Replaces the product list with the active products sorted by name; on failure the old list
    /// and selection stay and only StatusMessage changes.
    /// </summary>
    private async Task LoadProvisioningProductsAsync()
    {
        try
        {
            IReadOnlyList<ProductRow> products = await productDirectoryService.ListAsync().ConfigureAwait(true);
            // Cleared only after the list call succeeds, so a failed call does not empty the
            // current list.
            ProvisioningProducts.Clear();
            foreach (ProductRow product in products.Where(p => p.IsActive).OrderBy(p => p.Name))
            {
                ProvisioningProducts.Add(product);
            }
            // With exactly one active product it is selected automatically, which also enables or
            // disables the generate buttons.
            if (ProvisioningProducts.Count == 1)
            {
                SelectedProvisioningProduct = ProvisioningProducts[0];
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Uygulama listesi okunamadı: " + ex.Message;
        }
    }

    /// <summary>
    /// Copies the server preferences into the properties, then fills the country and currency
    /// lists, then reads the local provisioning file. Any exception not caught inside stops the
    /// remaining steps and PreferencesLoaded is not raised.
    /// </summary>
    private async Task LoadPreferencesAsync()
    {
        try
        {
            PlatformPreferences preferences = await settingsService.LoadAsync().ConfigureAwait(true);
            // Kept so SavePreferencesAsync can copy fields this screen does not show.
            loadedPreferences = preferences;
            DefaultStorageQuotaPolicy = preferences.DefaultStorageQuotaPolicy;
            // The enum setters raise only their own property name, so the radio adapters derived
            // from them are refreshed explicitly after each load.
            OnPropertyChanged(nameof(IsDefaultPolicyWarn));
            OnPropertyChanged(nameof(IsDefaultPolicyBlock));
            DefaultUserLimitPolicy = preferences.DefaultUserLimitPolicy;
            OnPropertyChanged(nameof(IsDefaultUserLimitPolicyWarn));
            OnPropertyChanged(nameof(IsDefaultUserLimitPolicyBlock));
            DefaultUserLimitOveragePercentage = preferences.DefaultUserLimitOveragePercentage;
            KillSwitchPolicy = preferences.KillSwitchPolicy;
            OnPropertyChanged(nameof(IsKillSwitchFailOpen));
            OnPropertyChanged(nameof(IsKillSwitchFailClosed));
            KillSwitchMaxConsecutiveFailuresBeforeStop = preferences.KillSwitchMaxConsecutiveFailuresBeforeStop;
            SubscriptionExpiryGraceDays = preferences.SubscriptionExpiryGraceDays;
            SubscriptionRenewalReminderLeadDays = preferences.SubscriptionRenewalReminderLeadDays;
            StorageMaintenanceLeadDays = preferences.StorageMaintenanceLeadDays;
            StorageMigrationLeadDays = preferences.StorageMigrationLeadDays;
            StorageUsageReconciliationIntervalHours = preferences.StorageUsageReconciliationIntervalHours;
            MaintenanceNotificationLeadDays = preferences.MaintenanceNotificationLeadDays;
            QuotaWarningReminderIntervalDays = preferences.QuotaWarningReminderIntervalDays;
            BackupRetentionHoldDays = preferences.BackupRetentionHoldDays;
            SubscriptionDataRetentionDays = preferences.SubscriptionDataRetentionDays;
            SubscriptionDataDeletionReminderIntervalDays = preferences.SubscriptionDataDeletionReminderIntervalDays;
            SubscriptionDataDeletionMode = preferences.SubscriptionDataDeletionMode;
            OnPropertyChanged(nameof(IsSubscriptionDataDeletionAutomatic));
            OnPropertyChanged(nameof(IsSubscriptionDataDeletionRequiresAdminApproval));
            TwoFactorMethod = preferences.TwoFactorMethod;
            OnPropertyChanged(nameof(Is2faDisabled));
            OnPropertyChanged(nameof(Is2faTotp));
            OnPropertyChanged(nameof(Is2faOtpEmail));
            OnPropertyChanged(nameof(Is2faOtpSms));
            EmailNotificationsEnabled = preferences.Notifications.EmailEnabled;
            SmsNotificationsEnabled = preferences.Notifications.SmsEnabled;
            SmsProviderName = preferences.Notifications.SmsProviderName;
            SmsApiKey = preferences.Notifications.SmsApiKey;
            WhatsAppNotificationsEnabled = preferences.Notifications.WhatsAppEnabled;
            WhatsAppProviderName = preferences.Notifications.WhatsAppProviderName;
            WhatsAppApiKey = preferences.Notifications.WhatsAppApiKey;
            EnableTcmbExchangeRateSync = preferences.ExchangeRateProviders.EnableTcmbSync;
            EnableForeksExchangeRateSync = preferences.ExchangeRateProviders.EnableForeksSync;
            ForeksUsername = preferences.ExchangeRateProviders.ForeksUsername;
            ForeksPassword = preferences.ExchangeRateProviders.ForeksPassword;
            TcmbApiUrl = preferences.ExchangeRateProviders.TcmbApiUrl;
            ForeksApiUrl = preferences.ExchangeRateProviders.ForeksApiUrl;
            TcmbRateType = preferences.ExchangeRateProviders.TcmbRateType;
            OnPropertyChanged(nameof(IsTcmbRateTypeForexSelling));
            OnPropertyChanged(nameof(IsTcmbRateTypeBanknoteSelling));
            DefaultVelopackUpdateFeedUrl = preferences.DefaultVelopackUpdateFeedUrl;
            TenantUserInviteDownloadUrl = preferences.TenantUserInviteDownloadUrl;
            AnnualPricingFreeMonths = preferences.AnnualPricingFreeMonths;
            DefaultPricingStorageGb = preferences.DefaultPricingStorageGb;
            MinimumSellableStorageGb = preferences.MinimumSellableStorageGb;
            VatRatePercent = preferences.VatRatePercent;
            // Overwrites any key generated earlier in this session but not saved.
            ClientApiKey = preferences.ClientApiKey;
            OtpEmailEnabled = preferences.OtpEmail.Enabled;
            OtpSmtpHost = preferences.OtpEmail.SmtpHost;
            OtpSmtpPort = preferences.OtpEmail.SmtpPort;
            OtpSmtpUseSsl = preferences.OtpEmail.UseSsl;
            OtpSmtpUserName = preferences.OtpEmail.UserName;
            OtpSmtpPassword = preferences.OtpEmail.Password;
            OtpFromAddress = preferences.OtpEmail.FromAddress;

            // Varsayılan Ülke/Para Birimi seçenekleri sunucudan okunur; seçim Guid ile eşleşir, dize ile değil.
            try
            {
                // A failure here only sets StatusMessage, and the currency list and file load
                // still run.
                IReadOnlyList<CountryRow> countries = await countryDirectoryService.ListAsync(true).ConfigureAwait(true);
                DefaultCountryOptions.Clear();
                foreach (CountryRow country in countries.OrderBy(c => c.Name))
                {
                    // Country ids arrive as strings and are parsed so the saved default can be
                    // matched by Guid.
                    DefaultCountryOptions.Add(new CountryOption(Guid.Parse(country.CountryId), country.Name));
                }
                Guid? defaultCountryId = preferences.DefaultCountryId;
                // With no stored default, or no option with that id, the selection becomes null.
                SelectedDefaultCountry = defaultCountryId is { } cid ? DefaultCountryOptions.FirstOrDefault(o => o.CountryId == cid) : null;
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is handled here; any other exception reaches the
                // outer handler and skips the rest of the load.
                StatusMessage = "Ülke listesi okunamadı: " + ex.Message;
            }

            try
            {
                IReadOnlyList<CurrencyRow> currencies = await currencyDirectoryService.ListAsync(true).ConfigureAwait(true);
                DefaultCurrencyOptions.Clear();
                foreach (CurrencyRow currency in currencies.OrderBy(c => c.Code))
                {
                    DefaultCurrencyOptions.Add(currency);
                }
                Guid? defaultCurrencyId = preferences.DefaultCurrencyId;
                // The currency id string is parsed on each comparison; the first match wins.
                SelectedDefaultCurrency = defaultCurrencyId is { } curId ? DefaultCurrencyOptions.FirstOrDefault(o => Guid.Parse(o.CurrencyId) == curId) : null;
            }
            catch (InvalidOperationException ex)
            {
                StatusMessage = "Döviz listesi okunamadı: " + ex.Message;
            }

            // Provisioning values are set through their properties, so each change re-raises
            // CanGenerateProvisioningFile.
            ProvisioningFileSettings file = await provisioningStore.LoadAsync().ConfigureAwait(true);
            ProvisioningEmailEnabled = file.Email.Enabled;
            ProvisioningSmtpHost = file.Email.SmtpHost;
            ProvisioningSmtpPort = file.Email.SmtpPort;
            ProvisioningSmtpUseSsl = file.Email.UseSsl;
            ProvisioningSmtpUsername = file.Email.Username;
            ProvisioningSmtpPassword = file.Email.Password;
            ProvisioningSmtpFrom = file.Email.From;
            ProvisioningStorageEnabled = file.Storage.Enabled;
            ProvisioningBucketName = file.Storage.BucketName;
            ProvisioningEndpoint = file.Storage.Endpoint;
            ProvisioningAccessKey = file.Storage.AccessKey;
            ProvisioningSecretKey = file.Storage.SecretKey;
            ProvisioningStorageUseSsl = file.Storage.UseSsl;
            ProvisioningChunkedUploadThresholdMb = file.Storage.ChunkedUploadThresholdMb;
            ProvisioningMultipartChunkSizeMb = file.Storage.MultipartChunkSizeMb;
            ProvisioningParallelUploadCount = file.Storage.ParallelUploadCount;
            ProvisioningSmsEnabled = file.Sms.Enabled;
            ProvisioningSmsApiKey = file.Sms.ApiKey;
            ProvisioningSmsSenderName = file.Sms.SenderName;
            ProvisioningWhatsAppEnabled = file.WhatsApp.Enabled;
            ProvisioningWhatsAppPhone = file.WhatsApp.Phone;
            ProvisioningWhatsAppRegId = file.WhatsApp.RegId;
            // Set directly on the field: the key has no bindable property and is only used in the
            // summary and the file.
            lastActivationPublicKeyPem = file.General.ActivationPublicKeyPem;

            // Raised only when every step above finished, after all values have been applied.
            PreferencesLoaded?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            StatusMessage = "Ayarlar okunamadı: " + ex.Message;
        }
    }

    /// <summary>
    /// Builds the updated record with a with-expression over the last loaded one, replaces the
    /// edited fields, and returns the server save task for the caller to await.
    /// </summary>
    private Task SavePreferencesAsync()
    {
        // Blank URLs are sent as null and others trimmed; the country and currency selections are
        // sent as Guids or null.
        PlatformPreferences updated = loadedPreferences with
        {
            DefaultStorageQuotaPolicy = DefaultStorageQuotaPolicy,
            TwoFactorMethod = TwoFactorMethod,
            DefaultUserLimitPolicy = DefaultUserLimitPolicy,
            DefaultUserLimitOveragePercentage = DefaultUserLimitOveragePercentage,
            KillSwitchPolicy = KillSwitchPolicy,
            KillSwitchMaxConsecutiveFailuresBeforeStop = KillSwitchMaxConsecutiveFailuresBeforeStop,
            SubscriptionExpiryGraceDays = SubscriptionExpiryGraceDays,
            SubscriptionRenewalReminderLeadDays = SubscriptionRenewalReminderLeadDays,
            StorageMaintenanceLeadDays = StorageMaintenanceLeadDays,
            StorageMigrationLeadDays = StorageMigrationLeadDays,
            StorageUsageReconciliationIntervalHours = StorageUsageReconciliationIntervalHours,
            MaintenanceNotificationLeadDays = MaintenanceNotificationLeadDays,
            QuotaWarningReminderIntervalDays = QuotaWarningReminderIntervalDays,
            BackupRetentionHoldDays = BackupRetentionHoldDays,
            SubscriptionDataRetentionDays = SubscriptionDataRetentionDays,
            SubscriptionDataDeletionReminderIntervalDays = SubscriptionDataDeletionReminderIntervalDays,
            SubscriptionDataDeletionMode = SubscriptionDataDeletionMode,
            Notifications = new NotificationProviderSettings
            {
                EmailEnabled = EmailNotificationsEnabled,
                SmsEnabled = SmsNotificationsEnabled,
                SmsProviderName = SmsProviderName,
                SmsApiKey = SmsApiKey,
                WhatsAppEnabled = WhatsAppNotificationsEnabled,
                WhatsAppProviderName = WhatsAppProviderName,
                WhatsAppApiKey = WhatsAppApiKey
            },
            ExchangeRateProviders = new ExchangeRateProviderSettings
            {
                EnableTcmbSync = EnableTcmbExchangeRateSync,
                EnableForeksSync = EnableForeksExchangeRateSync,
                ForeksUsername = ForeksUsername,
                ForeksPassword = ForeksPassword,
                TcmbApiUrl = string.IsNullOrWhiteSpace(TcmbApiUrl) ? null : TcmbApiUrl.Trim(),
                ForeksApiUrl = string.IsNullOrWhiteSpace(ForeksApiUrl) ? null : ForeksApiUrl.Trim(),
                TcmbRateType = TcmbRateType
            },
            DefaultCountryId = SelectedDefaultCountry?.CountryId,
            DefaultVelopackUpdateFeedUrl = string.IsNullOrWhiteSpace(DefaultVelopackUpdateFeedUrl) ? null : DefaultVelopackUpdateFeedUrl.Trim(),
            TenantUserInviteDownloadUrl = string.IsNullOrWhiteSpace(TenantUserInviteDownloadUrl) ? null : TenantUserInviteDownloadUrl.Trim(),
            DefaultCurrencyId = SelectedDefaultCurrency is { } c ? Guid.Parse(c.CurrencyId) : null,
            AnnualPricingFreeMonths = AnnualPricingFreeMonths,
            DefaultPricingStorageGb = DefaultPricingStorageGb,
            MinimumSellableStorageGb = MinimumSellableStorageGb,
            VatRatePercent = VatRatePercent,
            ClientApiKey = ClientApiKey,
            OtpEmail = new PlatformOtpEmailSettings
            {
                Enabled = OtpEmailEnabled,
                SmtpHost = OtpSmtpHost,
                SmtpPort = OtpSmtpPort,
                UseSsl = OtpSmtpUseSsl,
                UserName = OtpSmtpUserName,
                Password = OtpSmtpPassword,
                FromAddress = OtpFromAddress
            }
        };
        // Updated before the save completes, so a later save starts from these values even if this
        // one fails.
        loadedPreferences = updated;
        return settingsService.SaveAsync(updated);
    }

    /// <summary>
    /// Each single-test method shows its own overlay message through RunSingleCheckAsync and writes
    /// only its own status property.
    /// </summary>
    private async Task TestProvisioningEmailAsync()
    {
        ProvisioningCheckOutcome result = await RunSingleCheckAsync("Provizyon E-postasi test ediliyor...", CheckProvisioningEmailAsync).ConfigureAwait(true);
        ProvisioningEmailTestStatus = result.Success ? "OK (" + result.Message + ")" : "HATA: " + result.Message;
    }

    private async Task TestProvisioningStorageAsync()
    {
        ProvisioningCheckOutcome result = await RunSingleCheckAsync("Provizyon Depolama test ediliyor...", CheckProvisioningStorageAsync).ConfigureAwait(true);
        ProvisioningStorageTestStatus = result.Success ? "OK (" + result.Message + ")" : "HATA: " + result.Message;
    }

    private async Task TestProvisioningSmsAsync()
    {
        ProvisioningCheckOutcome result = await RunSingleCheckAsync("Provizyon SMS test ediliyor...", CheckProvisioningSmsAsync).ConfigureAwait(true);
        ProvisioningSmsTestStatus = result.Success ? "OK (" + result.Message + ")" : "HATA: " + result.Message;
    }

    private async Task TestProvisioningWhatsAppAsync()
    {
        ProvisioningCheckOutcome result = await RunSingleCheckAsync("Provizyon WhatsApp test ediliyor...", CheckProvisioningWhatsAppAsync).ConfigureAwait(true);
        ProvisioningWhatsAppTestStatus = result.Success ? "OK (" + result.Message + ")" : "HATA: " + result.Message;
    }

    private async Task TestOtpEmailAsync()
    {
        ProvisioningCheckOutcome result = await RunSingleCheckAsync("OTP E-postasi test ediliyor...", CheckOtpEmailAsync).ConfigureAwait(true);
        OtpEmailTestStatus = result.Success ? "OK (" + result.Message + ")" : "HATA: " + result.Message;
    }

    /// <summary>
    /// Only the host, user name and password are required; port and From address have fallbacks or
    /// are optional.
    /// </summary>
    private bool HasOtpEmailFields()
    {
        return !string.IsNullOrWhiteSpace(OtpSmtpHost)
            && !string.IsNullOrWhiteSpace(OtpSmtpUserName)
            && !string.IsNullOrWhiteSpace(OtpSmtpPassword);
    }

    /// <summary>
    /// Stores the current connection options first, so the health check uses what is on screen, and
    /// also changes the saved options even when run as a test.
    /// </summary>
    private async Task<ProvisioningCheckOutcome> CheckPlatformApiAsync()
    {
        if (!TrySaveOptions())
        {
            // TrySaveOptions has already put its reason into StatusMessage, which becomes this
            // check's message.
            return new ProvisioningCheckOutcome(false, StatusMessage);
        }
        try
        {
            PlatformHealthStatus health = await healthClient.CheckAsync().ConfigureAwait(true);
            // The health result's own flag and text become the outcome; exceptions are turned into
            // a failed outcome.
            return new ProvisioningCheckOutcome(health.IsHealthy, health.Message);
        }
        catch (Exception ex)
        {
            return new ProvisioningCheckOutcome(false, ex.Message);
        }
    }

    /// <summary>
    /// Sends a real test message through the provisioning SMTP settings to the configured user
    /// name.
    /// </summary>
    private async Task<ProvisioningCheckOutcome> CheckProvisioningEmailAsync()
    {
        if (!HasProvisioningEmailFields() || !IsValidEmailAddress(ProvisioningSmtpUsername))
        {
            return new ProvisioningCheckOutcome(false, "SMTP alanları eksik veya kullanıcı adı geçerli bir e-posta değil.");
        }

        // Uses the same mapping as the file, so the test sees the same trimming and fallbacks (a
        // port of 0 is tested as 587).
        ProvisioningEmailSettings emailFile = BuildProvisioningFileSettings().Email;
        string from = string.IsNullOrWhiteSpace(emailFile.From) ? emailFile.Username : emailFile.From;
        // SSL off gives no encryption; SSL on with port 465 connects with SSL straight away; SSL
        // on with any other port, for example 587, uses STARTTLS when the server offers it.
        EmailOptions options = new()
        {
            IsEnabled = true,
            FromAddress = from,
            Smtp = new SmtpEmailSettings
            {
                Host = emailFile.SmtpHost,
                Port = emailFile.SmtpPort,
                SecurityMode = !emailFile.UseSsl ? EmailSecurityMode.None :
                    emailFile.SmtpPort == 465 ? EmailSecurityMode.SslOnConnect :
                    EmailSecurityMode.StartTlsWhenAvailable,
                AuthenticationMode = EmailAuthenticationMode.UsernamePassword,
                UserName = emailFile.Username,
                Password = emailFile.Password
            }
        };
        // The account sends the test to its own user name address.
        EmailMessage message = new()
        {
            Subject = "Calritix Provizyon - Test E-postası",
            Body = "Bu bir test mesajıdır - Calritix Backup Platform.",
            Recipients = [new EmailRecipient(emailFile.Username)]
        };
        try
        {
            // A new sender per call; any send or connect error becomes the failed outcome's
            // message.
            await new MailKitEmailSender().SendAsync(options, message).ConfigureAwait(true);
            return new ProvisioningCheckOutcome(true, "gönderildi.");
        }
        catch (Exception ex)
        {
            return new ProvisioningCheckOutcome(false, ex.Message);
        }
    }

    /// <summary>
    /// Tests the OTP SMTP settings by sending a message to the OTP user name; unlike the
    /// provisioning test, no port fallback is applied.
    /// </summary>
    private async Task<ProvisioningCheckOutcome> CheckOtpEmailAsync()
    {
        if (!HasOtpEmailFields() || !IsValidEmailAddress(OtpSmtpUserName))
        {
            return new ProvisioningCheckOutcome(false, "SMTP alanları eksik veya kullanıcı adı geçerli bir e-posta değil.");
        }

        // A blank From address falls back to the trimmed user name.
        string from = string.IsNullOrWhiteSpace(OtpFromAddress) ? OtpSmtpUserName.Trim() : OtpFromAddress.Trim();
        // Here SSL on maps to Auto and SSL off to None, with no port-based choice.
        EmailOptions options = new()
        {
            IsEnabled = true,
            FromAddress = from,
            Smtp = new SmtpEmailSettings
            {
                Host = OtpSmtpHost.Trim(),
                Port = OtpSmtpPort,
                SecurityMode = OtpSmtpUseSsl ? EmailSecurityMode.Auto : EmailSecurityMode.None,
                AuthenticationMode = EmailAuthenticationMode.UsernamePassword,
                UserName = OtpSmtpUserName.Trim(),
                Password = OtpSmtpPassword
            }
        };
        EmailMessage message = new()
        {
            Subject = "Calritix OTP - Test E-postası",
            Body = "Bu bir test mesajıdır - Calritix Backup Platform (OTP).",
            Recipients = [new EmailRecipient(OtpSmtpUserName.Trim())]
        };
        try
        {
            await new MailKitEmailSender().SendAsync(options, message).ConfigureAwait(true);
            return new ProvisioningCheckOutcome(true, "gönderildi.");
        }
        catch (Exception ex)
        {
            return new ProvisioningCheckOutcome(false, ex.Message);
        }
    }

    /// <summary>
    /// Required fields for the provisioning e-mail gate and check; From is optional.
    /// </summary>
    private bool HasProvisioningEmailFields()
    {
        return !string.IsNullOrWhiteSpace(ProvisioningSmtpHost)
            && !string.IsNullOrWhiteSpace(ProvisioningSmtpUsername)
            && !string.IsNullOrWhiteSpace(ProvisioningSmtpPassword);
    }

    /// <summary>
    /// All four values must be non-blank for the storage gate and the storage check.
    /// </summary>
    private bool HasProvisioningStorageFields()
    {
        return !string.IsNullOrWhiteSpace(ProvisioningBucketName)
            && !string.IsNullOrWhiteSpace(ProvisioningEndpoint)
            && !string.IsNullOrWhiteSpace(ProvisioningAccessKey)
            && !string.IsNullOrWhiteSpace(ProvisioningSecretKey);
    }

    /// <summary>
    /// The SMS check only needs the key, but the gate and the check both require a sender name too.
    /// </summary>
    private bool HasProvisioningSmsFields()
    {
        return !string.IsNullOrWhiteSpace(ProvisioningSmsApiKey)
            && !string.IsNullOrWhiteSpace(ProvisioningSmsSenderName);
    }

    /// <summary>
    /// Both are filled by a confirmed pairing dialog.
    /// </summary>
    private bool HasProvisioningWhatsAppFields()
    {
        return !string.IsNullOrWhiteSpace(ProvisioningWhatsAppPhone)
            && !string.IsNullOrWhiteSpace(ProvisioningWhatsAppRegId);
    }

    /// <summary>
    /// Used by the save validation, the provisioning gate and both e-mail checks.
    /// </summary>
    private static bool IsValidEmailAddress(string value) => EmailValidator.IsValid(value);

    /// <summary>
    /// Single place that tells the view to re-evaluate CanGenerateProvisioningFile.
    /// </summary>
    private void RaiseProvisioningButtonStatesChanged()
    {
        OnPropertyChanged(nameof(CanGenerateProvisioningFile));
    }

    /// <summary>True when a product is selected, the API address is valid and every enabled section has its fields filled.</summary>
    public bool CanGenerateProvisioningFile
    {
        get
        {
            // In the e-mail clause, && binds tighter than ||, so it reads "disabled, or (fields
            // filled and valid user name)". A disabled section never blocks generation.
            return SelectedProvisioningProduct != null
                && Uri.TryCreate(BaseAddress, UriKind.Absolute, out _)
                && (!ProvisioningEmailEnabled || HasProvisioningEmailFields() && IsValidEmailAddress(ProvisioningSmtpUsername))
                && (!ProvisioningStorageEnabled || HasProvisioningStorageFields())
                && (!ProvisioningSmsEnabled || HasProvisioningSmsFields())
                && (!ProvisioningWhatsAppEnabled || HasProvisioningWhatsAppFields());
        }
    }

    /// <summary>Runs the API check and every enabled provisioning check; succeeds only if all of them pass.</summary>
    private async Task<(bool Success, string Message)> RunProvisioningChecksAsync()
    {
        // Checks run one after another, each with its own overlay message; a failed API check does
        // not stop the later ones, so the message reports every section.
        ProvisioningCheckOutcome platform = await RunSingleCheckAsync("Platform API test ediliyor...", CheckPlatformApiAsync).ConfigureAwait(true);
        // Disabled sections count as passed with a "skipped" note, so they never block generation.
        ProvisioningCheckOutcome email = ProvisioningEmailEnabled
            ? await RunSingleCheckAsync("Provizyon E-postası test ediliyor...", CheckProvisioningEmailAsync).ConfigureAwait(true)
            : new ProvisioningCheckOutcome(true, "devre dışı, atlandı");
        ProvisioningCheckOutcome storage = ProvisioningStorageEnabled
            ? await RunSingleCheckAsync("Provizyon Depolama test ediliyor...", CheckProvisioningStorageAsync).ConfigureAwait(true)
            : new ProvisioningCheckOutcome(true, "devre dışı, atlandı");
        ProvisioningCheckOutcome sms = ProvisioningSmsEnabled
            ? await RunSingleCheckAsync("Provizyon SMS test ediliyor...", CheckProvisioningSmsAsync).ConfigureAwait(true)
            : new ProvisioningCheckOutcome(true, "devre dışı, atlandı");
        ProvisioningCheckOutcome whatsApp = ProvisioningWhatsAppEnabled
            ? await RunSingleCheckAsync("Provizyon WhatsApp test ediliyor...", CheckProvisioningWhatsAppAsync).ConfigureAwait(true)
            : new ProvisioningCheckOutcome(true, "devre dışı, atlandı");

        // Overall success requires all five outcomes to pass.
        bool success = platform.Success && email.Success && storage.Success && sms.Success && whatsApp.Success;
        // One line with each section's OK or HATA and its message, separated by middle dots.
        string message = $"API: {(platform.Success ? "OK" : "HATA")} ({platform.Message}) · " +
            $"Provizyon E-postası: {(email.Success ? "OK" : "HATA")} ({email.Message}) · " +
            $"Provizyon Depolama: {(storage.Success ? "OK" : "HATA")} ({storage.Message}) · " +
            $"Provizyon SMS: {(sms.Success ? "OK" : "HATA")} ({sms.Message}) · " +
            $"Provizyon WhatsApp: {(whatsApp.Success ? "OK" : "HATA")} ({whatsApp.Message})";
        return (success, message);
    }

    /// <summary>
    /// Runs a single check behind the busy overlay, which is hidden again when the check ends.
    /// </summary>
    private async Task<ProvisioningCheckOutcome> RunSingleCheckAsync(string busyMessage,
        Func<Task<ProvisioningCheckOutcome>> check)
    {
        // Shows the message, awaits the check and always hides the overlay; an exception from the
        // check is passed on to the caller after the overlay is hidden.
        busyOverlay.Show(busyMessage);
        try
        {
            return await check().ConfigureAwait(true);
        }
        finally
        {
            busyOverlay.Hide();
        }
    }

    /// <summary>
    /// Result of one check: pass flag plus a message shown to the owner.
    /// </summary>
    private readonly record struct ProvisioningCheckOutcome(bool Success, string Message);

    /// <summary>
    /// Body of the SMS provider's user-information request; the key is serialized as "api_key".
    /// </summary>
    private sealed record VatanSmsUserInformationRequest([property: JsonPropertyName("api_key")] string ApiKey);

    /// <summary>
    /// Body of the WhatsApp device-check request, serialized with "reg_id" and "phone" property
    /// names.
    /// </summary>
    private sealed record VatanWhatsAppDeviceCheckRequest(
        [property: JsonPropertyName("reg_id")] string RegId,
        [property: JsonPropertyName("phone")] string Phone);

    /// <summary>
    /// Only the "data" object is read from the response; it may be absent.
    /// </summary>
    private sealed record VatanWhatsAppDeviceCheckResponse([property: JsonPropertyName("data")] VatanWhatsAppDeviceCheckData? Data);

    /// <summary>
    /// Connection flag inside "data".
    /// </summary>
    private sealed record VatanWhatsAppDeviceCheckData([property: JsonPropertyName("is_connect")] bool IsConnect);

    /// <summary>
    /// Checks storage by listing at most one object in the bucket with the entered credentials and
    /// endpoint.
    /// </summary>
    private async Task<ProvisioningCheckOutcome> CheckProvisioningStorageAsync()
    {
        if (!HasProvisioningStorageFields())
        {
            return new ProvisioningCheckOutcome(false, "Depolama alanları eksik.");
        }
        try
        {
            // Path-style addressing puts the bucket in the URL path rather than the host name, and
            // a 15-second timeout bounds the test.
            AmazonS3Config config = new()
            {
                ForcePathStyle = true,
                Timeout = TimeSpan.FromSeconds(15)
            };
            string endpoint = ProvisioningEndpoint.Trim();
            // A full http or https URL is used as is. Anything else gets a scheme chosen by the
            // SSL flag; a bare "host:port" can parse as an absolute URI whose scheme is the host
            // name, which is why the scheme itself is checked.
            config.ServiceURL = Uri.TryCreate(endpoint, UriKind.Absolute, out Uri? endpointUri)
                && (endpointUri.Scheme == Uri.UriSchemeHttp || endpointUri.Scheme == Uri.UriSchemeHttps)
                ? endpointUri.ToString()
                : (ProvisioningStorageUseSsl ? "https://" : "http://") + endpoint;
            using AmazonS3Client s3 = new(new BasicAWSCredentials(ProvisioningAccessKey.Trim(), ProvisioningSecretKey), config);
            // Listing a single key is enough to prove connection, credentials and bucket access.
            await s3.ListObjectsV2Async(new ListObjectsV2Request
            {
                BucketName = ProvisioningBucketName.Trim(),
                MaxKeys = 1
            }).ConfigureAwait(true);
            return new ProvisioningCheckOutcome(true, "bağlantı ve bucket erişimi başarılı.");
        }
        catch (AmazonS3Exception ex)
            when (ex.StatusCode == System.Net.HttpStatusCode.NotFound ||
                  string.Equals(ex.ErrorCode, "NoSuchBucket", StringComparison.OrdinalIgnoreCase))
        {
            // A missing bucket counts as a pass: the provider answered, so connection and
            // credentials are valid, and the message says the bucket has not been created yet.
            return new ProvisioningCheckOutcome(true, $"bağlantı ve kimlik bilgileri geçerli - '{ProvisioningBucketName.Trim()}' bucket'ı sağlayıcıda henüz oluşturulmamış.");
        }
        catch (Exception ex)
        {
            return new ProvisioningCheckOutcome(false, ex.Message);
        }
    }

    /// <summary>
    /// Validates the SMS API key by calling the provider's user-information endpoint; any success
    /// status means the key is accepted.
    /// </summary>
    private async Task<ProvisioningCheckOutcome> CheckProvisioningSmsAsync()
    {
        if (!HasProvisioningSmsFields())
        {
            return new ProvisioningCheckOutcome(false, "API Key eksik.");
        }
        try
        {
            using HttpClient client = new();
            // api_key query string yerine POST body'sinde gider.
            using HttpResponseMessage response = await client.PostAsJsonAsync(
                "https://api2.vatansms.net/api/v1/user/information",
                new VatanSmsUserInformationRequest(ProvisioningSmsApiKey.Trim())).ConfigureAwait(true);
            // On an error status the response body is included, for example "HTTP 401: " followed
            // by the body text.
            if (!response.IsSuccessStatusCode)
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                return new ProvisioningCheckOutcome(false, $"HTTP {(int)response.StatusCode}: {body}");
            }
            return new ProvisioningCheckOutcome(true, "API Key geçerli.");
        }
        catch (Exception ex)
        {
            return new ProvisioningCheckOutcome(false, ex.Message);
        }
    }

    /// <summary>
    /// Asks the provider whether the paired WhatsApp device is connected, using the SMS section's
    /// API key.
    /// </summary>
    private async Task<ProvisioningCheckOutcome> CheckProvisioningWhatsAppAsync()
    {
        if (!HasProvisioningWhatsAppFields())
        {
            return new ProvisioningCheckOutcome(false, "Telefon numarası veya reg_id eksik - önce 'Eşleştir' ile bağlayın.");
        }
        // Checked separately so the message can point at the SMS section as the source of the key.
        if (string.IsNullOrWhiteSpace(ProvisioningSmsApiKey))
        {
            return new ProvisioningCheckOutcome(false, "API Key eksik (yukarıdaki SMS bölümündeki anahtar kullanılıyor).");
        }
        try
        {
            using HttpClient client = new();
            using HttpRequestMessage request = new(HttpMethod.Post, "https://api2.vatansms.net/wp/device/check");
            // For this endpoint the key goes in a request header, not the body.
            request.Headers.Add("X-Api-Key", ProvisioningSmsApiKey.Trim());
            request.Content = JsonContent.Create(new VatanWhatsAppDeviceCheckRequest(
                ProvisioningWhatsAppRegId.Trim(), ProvisioningWhatsAppPhone.Trim()));

            using HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(true);
            // Passes only with a success status and a response whose data.is_connect is true; a
            // missing body or data object counts as not connected.
            bool alive = response.IsSuccessStatusCode
                && (await response.Content.ReadFromJsonAsync<VatanWhatsAppDeviceCheckResponse>().ConfigureAwait(true))?.Data?.IsConnect == true;
            return alive
                ? new ProvisioningCheckOutcome(true, "cihaz bağlı.")
                : new ProvisioningCheckOutcome(false, "cihaz bağlı değil - 'Eşleştir' ile yeniden bağlayın.");
        }
        catch (Exception ex)
        {
            return new ProvisioningCheckOutcome(false, ex.Message);
        }
    }

    /// <summary>
    /// Tüm testler geçerse provizyon dosyası içeriğini üret (kapıya takılırsa null döner).
    /// Bozuk bir dosya asla üretilmez.
    /// </summary>
    public async Task<string?> TryGenerateProvisioningFileAsync()
    {
        // Stops at the first failing gate: no product, failed checks, or no public key. Each gate
        // writes its own StatusMessage and returns null.
        ProductRow? selected = SelectedProvisioningProduct;
        if (selected == null)
        {
            StatusMessage = "Provizyon dosyası ÜRETİLMEDİ - önce hangi uygulama için üretileceğini seçin.";
            return null;
        }

        // Shown while the checks run; each check also shows its own overlay text.
        StatusMessage = "Provizyon dosyası üretilmeden önce API/E-posta/Depolama test ediliyor...";
        (bool allPassed, string combined) = await RunProvisioningChecksAsync().ConfigureAwait(true);
        // Any failed enabled check stops generation, and the combined report tells the owner what
        // to fix.
        if (!allPassed)
        {
            StatusMessage = "Provizyon dosyası ÜRETİLMEDİ - önce düzeltin: " + combined;
            return null;
        }

        // The overlay covers the key fetch and the file write; the finally hides it on every path,
        // including the early return.
        busyOverlay.Show($"'{selected.Name}' için provizyon dosyası oluşturuluyor...");
        try
        {
            // Aktivasyon açık anahtarı, seçili ürünün koduyla sunucudan alınır.
            try
            {
                // Fetched on every generation so the file carries the key for the selected
                // product's code.
                string resolvedPublicKey = await signingPublicKeyService.GetPublicKeyPemAsync(selected.Code).ConfigureAwait(true);
                lastActivationPublicKeyPem = resolvedPublicKey;
            }
            catch (Exception publicKeyEx)
            {
                StatusMessage = $"Provizyon dosyası ÜRETİLMEDİ - '{selected.Name}' için aktivasyon açık anahtarı alınamadı: " + publicKeyEx.Message;
                return null;
            }

            // Must come after the key fetch, because BuildProvisioningFileSettings reads
            // lastActivationPublicKeyPem.
            ProvisioningFileSettings file = BuildProvisioningFileSettings();
            // The plain settings are saved locally before the encrypted content is produced.
            await provisioningStore.SaveAsync(file).ConfigureAwait(true);
            // Encrypted content is what the caller receives, and what PublishProvisioningAsync
            // sends.
            string content = ProvisioningEncrypterService.CreateEncFileContent(file);
            // The time shown is local time; the combined check report follows it.
            StatusMessage = $"Tüm testler başarılı, provizyon dosyası üretildi ({DateTime.Now:yyyy-MM-dd HH:mm:ss}). " + combined;
            return content;
        }
        finally
        {
            busyOverlay.Hide();
        }
    }
}
