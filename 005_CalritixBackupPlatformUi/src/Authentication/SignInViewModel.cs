/*
 * Backs the sign-in screen: it submits the entered credentials, stores the returned session, and
 * raises SignInSucceeded or ExitRequested for the host to act on. The constructor starts two
 * background tasks that it does not await, one restoring remembered preferences and one probing
 * API health, and each reports only through StatusMessage. A sign-in rejected because another
 * session is active sets IsConcurrentSessionConflict, and ForceSignInCommand repeats the request
 * with forceSignOutExistingSession set.
 */
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Authentication;

public sealed class SignInViewModel : ViewModelBase
{
    private static readonly Guid DeveloperModeUserId = Guid.Parse("11111111-1111-1111-1111-111111111111");

    private readonly IPlatformAuthClient authClient;
    private readonly IPlatformSessionStore sessionStore;
    private readonly LoginPreferenceStore preferenceStore;
    private readonly ApplicationVersionProvider versionProvider;
    private readonly IPlatformHealthClient healthClient;
    private bool rememberMe;
    private bool isConcurrentSessionConflict;
    private string emailAddress = string.Empty;
    private string password = string.Empty;
    private string statusMessage = "Kullanıcı adı ve şifrenizi giriniz.";

    public SignInViewModel(IPlatformAuthClient authClient, IPlatformSessionStore sessionStore, LoginPreferenceStore preferenceStore, ApplicationVersionProvider versionProvider, IPlatformHealthClient healthClient)
    {
        this.authClient = authClient;
        this.sessionStore = sessionStore;
        this.preferenceStore = preferenceStore;
        this.versionProvider = versionProvider;
        this.healthClient = healthClient;
        SignInCommand = new AsyncRelayCommand(_ => SignInAsync());
        ForceSignInCommand = new AsyncRelayCommand(_ => SignInAsync(forceSignOutExistingSession: true));
        ExitCommand = new RelayCommand(() => ExitRequested?.Invoke(this, EventArgs.Empty));
        OpenDeveloperModeCommand = new RelayCommand(EnterDeveloperMode);
        // The discarded tasks keep running after the constructor returns; each one catches its own
        // exceptions.
        _ = LoadPreferencesAsync();
        _ = CheckApiHealthAsync();
    }

    public event EventHandler? SignInSucceeded;

    public event EventHandler? ExitRequested;

    public string EmailAddress
    {
        get => emailAddress;
        set => SetProperty(ref emailAddress, value);
    }

    public string Password
    {
        get => password;
        set => password = value;
    }

    public bool RememberMe
    {
        get => rememberMe;
        set => SetProperty(ref rememberMe, value);
    }

    public string VersionText => versionProvider.DisplayVersion;

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public bool IsConcurrentSessionConflict
    {
        get => isConcurrentSessionConflict;
        private set => SetProperty(ref isConcurrentSessionConflict, value);
    }

    public AsyncRelayCommand SignInCommand { get; }

    public AsyncRelayCommand ForceSignInCommand { get; }

    public RelayCommand ExitCommand { get; }

    public RelayCommand OpenDeveloperModeCommand { get; }

    public bool IsDeveloperModeVisible => false;

    private async Task SignInAsync(bool forceSignOutExistingSession = false)
    {
        try
        {
            StatusMessage = "Oturum açılıyor...";
            // Clearing the conflict flag at the start makes it reflect only the latest attempt.
            IsConcurrentSessionConflict = false;
            var session = await authClient.SignInAsync(new PlatformSignInRequest(EmailAddress, Password, forceSignOutExistingSession));
            // Preferences are saved before the session is stored, so a failed save falls into the
            // general catch, and the session is then neither stored nor followed by
            // SignInSucceeded.
            await SavePreferencesAsync();
            sessionStore.Set(session);
            SignInSucceeded?.Invoke(this, EventArgs.Empty);
        }
        catch (PlatformConcurrentSessionException ex)
        {
            IsConcurrentSessionConflict = true;
            // The server-reported expiry is shown in local time as day.month.year hours:minutes.
            StatusMessage = $"Bu hesapla başka bir yerde açık bir oturum var (en geç {ex.ActiveSessionExpiresAtUtc.ToLocalTime():dd.MM.yyyy HH:mm} itibarıyla kendiliğinden sona erer). Devam etmek için aşağıdaki butonu kullanın.";
        }
        catch (Exception ex)
        {
            // Any other failure shows the exception's own message and leaves the conflict flag
            // cleared.
            StatusMessage = ex.Message;
        }
    }

    private void EnterDeveloperMode()
    {
    }

    private async Task LoadPreferencesAsync()
    {
        try
        {
            var preference = await preferenceStore.LoadAsync();
            // RememberMe is always restored, but the email is restored only when remember-me was
            // on and a non-blank address was saved.
            RememberMe = preference.RememberMe;
            if (preference.RememberMe && !string.IsNullOrWhiteSpace(preference.EmailAddress))
            {
                EmailAddress = preference.EmailAddress!;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Tercihler okunamadı: {ex.Message}";
        }
    }

    private async Task CheckApiHealthAsync()
    {
        const int maxAttempts = 3;
        // The loop makes up to three checks with two-second pauses between them, so an API that
        // never answers is reported after two pauses, about four seconds plus call time. An
        // exception counts the same as an unhealthy reply.
        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                var health = await healthClient.CheckAsync();
                if (health.IsHealthy)
                {
                    return;
                }
            }
            catch
            {
            }

            if (attempt < maxAttempts)
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
            }
        }

        // This line runs only when all three attempts fail; a healthy reply returns early and
        // leaves the status untouched.
        StatusMessage = "Platform API şu anda yanıt vermiyor - sunucu henüz başlıyor olabilir, birazdan tekrar deneyin.";
    }

    private Task SavePreferencesAsync()
    {
        // With remember-me off, the email is written as null, so a later load restores nothing.
        var emailToSave = RememberMe ? EmailAddress : null;
        return preferenceStore.SaveAsync(new LoginPreference(emailToSave, RememberMe));
    }
}
