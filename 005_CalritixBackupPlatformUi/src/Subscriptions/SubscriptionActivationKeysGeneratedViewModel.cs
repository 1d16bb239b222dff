/*
 * Fetches a subscription's tenant and subscription activation keys once through the directory
 * service and exposes each key with a bullet-masked copy for display. It also lets the user email
 * the keys through SendCommand. SubscriptionId and ChangedByPlatformUserId should be set before
 * LoadKeysAsync runs, because both service calls pass them. SendCommand stays disabled until a
 * load succeeds and sets HasKeys. Both async paths turn failures into ErrorMessage text instead of
 * throwing to the caller.
 */
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Shows the tenant and subscription activation keys of a subscription
/// in masked form and lets them be sent to the tenant by email.
/// </summary>
public sealed class SubscriptionActivationKeysGeneratedViewModel : ViewModelBase
{
    /// <summary>
    /// These bounds limit how many bullets Mask shows, so the masked text gives the real key length
    /// only when it falls inside this range.
    /// </summary>
    private const int MinimumMaskLength = 8;

    private const int MaximumMaskLength = 40;

    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;

    private bool hasKeys;

    /// <summary>
    /// Stays true after a failed load as well, so this instance never requests the keys a second
    /// time.
    /// </summary>
    private bool keysLoadAttempted;

    private string tenantTitle = string.Empty;

    private string productName = string.Empty;

    private string tenantActivationKey = string.Empty;

    private string subscriptionActivationKey = string.Empty;

    private string tenantKeyCopyStatusMessage = string.Empty;

    private string subscriptionKeyCopyStatusMessage = string.Empty;

    private string errorMessage = string.Empty;

    private string emailStatusMessage = string.Empty;

    public SubscriptionActivationKeysGeneratedViewModel(
        ISubscriptionDirectoryService subscriptionDirectoryService)
    {
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        // The can-execute predicate reads HasKeys, and the HasKeys setter calls
        // RaiseCanExecuteChanged so the bound control re-queries it.
        this.SendCommand = new AsyncRelayCommand(
            this.EmailAsync,
            () => this.HasKeys);
    }

    public AsyncRelayCommand SendCommand { get; }

    public Guid SubscriptionId { get; set; }

    public Guid ChangedByPlatformUserId { get; set; }

    public string TenantTitle
    {
        get => this.tenantTitle;
        set => this.SetProperty(ref this.tenantTitle, value);
    }

    public string ProductName
    {
        get => this.productName;
        set => this.SetProperty(ref this.productName, value);
    }

    public string TenantActivationKey
    {
        get => this.tenantActivationKey;
        private set
        {
            // The masked property is computed from this field, so it gets no notification of its
            // own unless one is raised here.
            if (this.SetProperty(ref this.tenantActivationKey, value))
            {
                this.OnPropertyChanged(nameof(this.TenantActivationKeyMasked));
            }
        }
    }

    public string TenantActivationKeyMasked => Mask(this.tenantActivationKey);

    public string SubscriptionActivationKey
    {
        get => this.subscriptionActivationKey;
        private set
        {
            if (this.SetProperty(ref this.subscriptionActivationKey, value))
            {
                this.OnPropertyChanged(nameof(this.SubscriptionActivationKeyMasked));
            }
        }
    }

    public string SubscriptionActivationKeyMasked => Mask(this.subscriptionActivationKey);

    public string TenantKeyCopyStatusMessage
    {
        get => this.tenantKeyCopyStatusMessage;
        set => this.SetProperty(ref this.tenantKeyCopyStatusMessage, value);
    }

    public string SubscriptionKeyCopyStatusMessage
    {
        get => this.subscriptionKeyCopyStatusMessage;
        set => this.SetProperty(ref this.subscriptionKeyCopyStatusMessage, value);
    }

    public string ErrorMessage
    {
        get => this.errorMessage;
        private set => this.SetProperty(ref this.errorMessage, value);
    }

    public string EmailStatusMessage
    {
        get => this.emailStatusMessage;
        private set => this.SetProperty(ref this.emailStatusMessage, value);
    }

    public bool HasKeys
    {
        get => this.hasKeys;
        private set
        {
            if (this.SetProperty(ref this.hasKeys, value))
            {
                this.SendCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public async Task LoadKeysAsync(CancellationToken cancellationToken = default)
    {
        // The keys are requested only once, even if the dialog raises
        // Loaded more than once.
        if (this.keysLoadAttempted)
        {
            return;
        }

        // This flag is set before the await, so a second call made while the first is still
        // running also returns early.
        this.keysLoadAttempted = true;
        this.ErrorMessage = string.Empty;

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the property setters below
            // raise their change notifications there.
            var result = await this.subscriptionDirectoryService
                .SendActivationKeyAsync(
                    this.SubscriptionId,
                    this.ChangedByPlatformUserId,
                    cancellationToken)
                .ConfigureAwait(true);

            this.TenantActivationKey = result.TenantActivationKey;
            this.SubscriptionActivationKey = result.SubscriptionActivationKey;
            // HasKeys is set only after both keys are stored, so the send command never becomes
            // enabled with a key missing.
            this.HasKeys = true;
        }
        catch (InvalidOperationException exception)
        {
            this.ErrorMessage = exception.Message;
        }
        catch (OperationCanceledException)
        {
            this.ErrorMessage = "İstek zaman aşımına uğradı - sunucu yanıt vermedi. Lütfen dialogu kapatıp tekrar açın.";
        }
        catch (Exception exception)
        {
            this.ErrorMessage = $"Beklenmeyen bir hata oluştu: {exception.Message}";
        }
    }

    private async Task EmailAsync(CancellationToken cancellationToken)
    {
        // Clears the outcome of any earlier attempt, so a stale success or error message is not
        // shown beside the new one.
        this.ErrorMessage = string.Empty;
        this.EmailStatusMessage = string.Empty;

        try
        {
            // Sends the keys that are already loaded instead of requesting new ones from the
            // service.
            await this.subscriptionDirectoryService
                .SendActivationKeyEmailAsync(
                    this.SubscriptionId,
                    this.ChangedByPlatformUserId,
                    this.TenantActivationKey,
                    this.SubscriptionActivationKey,
                    cancellationToken)
                .ConfigureAwait(true);

            this.EmailStatusMessage = "Kiracıya e-posta gönderildi.";
        }
        catch (InvalidOperationException exception)
        {
            this.ErrorMessage = exception.Message;
        }
        catch (OperationCanceledException)
        {
            this.ErrorMessage = "İstek zaman aşımına uğradı - sunucu yanıt vermedi. Lütfen tekrar deneyin.";
        }
        catch (Exception exception)
        {
            this.ErrorMessage = $"Beklenmeyen bir hata oluştu: {exception.Message}";
        }
    }

    private static string Mask(string key)
    {
        // The key length is clamped to the range 8 to 40. A 5-character key shows 8 bullets, a
        // 20-character key shows 20, and a 60-character key shows 40. A null or empty key shows
        // nothing.
        return string.IsNullOrEmpty(key)
            ? string.Empty
            : new string('•', Math.Clamp(key.Length, MinimumMaskLength, MaximumMaskLength));
    }
}
