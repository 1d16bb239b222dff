/*
 * Loads the signed-in account's profile from the profile service whenever RefreshAsync runs and
 * exposes its fields as read-only bindable properties. The active flag is turned into display
 * text.
 */
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;
using System.Diagnostics.CodeAnalysis;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>Profil sekmesi — hesabın temel bilgileri.</summary>
[SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "The 'ViewModel' suffix is mandated by the UI architecture (forbidden terms: Service/Repository/Manager/Handler/UiManager) and must not be renamed.")]
public sealed class ProfileViewModel : ViewModelBase
{
    private readonly IPlatformProfileService profileService;

    private string emailAddress = string.Empty;
    private string displayName = string.Empty;
    private string roleText = string.Empty;
    private string statusText = string.Empty;
    /// <summary>
    /// Keeps its default value until the first successful refresh.
    /// </summary>
    private DateTimeOffset createdAtUtc;
    /// <summary>
    /// Nullable, mirroring the profile's own nullable last sign-in value.
    /// </summary>
    private DateTimeOffset? lastSignInAtUtc;
    private string statusMessage = "Profil henüz yüklenmedi.";

    public ProfileViewModel(IPlatformProfileService profileService)
    {
        this.profileService = profileService;
        // Nothing is loaded on construction, so the host has to call RefreshAsync or run this
        // command.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public string EmailAddress
    {
        get => emailAddress;
        private set => SetProperty(ref emailAddress, value);
    }

    public string DisplayName
    {
        get => displayName;
        private set => SetProperty(ref displayName, value);
    }

    public string RoleText
    {
        get => roleText;
        private set => SetProperty(ref roleText, value);
    }

    public string StatusText
    {
        get => statusText;
        private set => SetProperty(ref statusText, value);
    }

    public DateTimeOffset CreatedAtUtc
    {
        get => createdAtUtc;
        private set => SetProperty(ref createdAtUtc, value);
    }

    public DateTimeOffset? LastSignInAtUtc
    {
        get => lastSignInAtUtc;
        private set => SetProperty(ref lastSignInAtUtc, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Profil yükleniyor...";
        try
        {
            // If GetProfileAsync throws, no property is assigned, so the previously shown values
            // stay and only StatusMessage changes. Exception types other than
            // InvalidOperationException propagate.
            var profile = await profileService.GetProfileAsync(cancellationToken).ConfigureAwait(true);
            EmailAddress = profile.EmailAddress;
            DisplayName = profile.DisplayName;
            RoleText = profile.RoleText;
            // Only the boolean is kept, turned into fixed active or inactive text.
            StatusText = profile.IsActive ? "Aktif" : "Pasif";
            CreatedAtUtc = profile.CreatedAtUtc;
            LastSignInAtUtc = profile.LastSignInAtUtc;
            StatusMessage = "Profil güncel.";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }
}
