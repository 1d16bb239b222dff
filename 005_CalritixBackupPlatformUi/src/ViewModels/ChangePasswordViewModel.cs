/*
 * Backs a password-change form. Three bound text properties collect the input, and SaveCommand
 * runs SaveAsync. SaveAsync validates the input locally, asks the injected profile service to
 * change the password, and reports every outcome through StatusMessage. Reset clears all four
 * fields and is also called after a successful change.
 */
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class ChangePasswordViewModel : ViewModelBase
{
    private readonly IPlatformProfileService profileService;

    private string currentPassword = string.Empty;
    private string newPassword = string.Empty;
    private string confirmNewPassword = string.Empty;
    private string statusMessage = string.Empty;

    public ChangePasswordViewModel(IPlatformProfileService profileService)
    {
        this.profileService = profileService;
        SaveCommand = new AsyncRelayCommand(SaveAsync);
    }

    public AsyncRelayCommand SaveCommand { get; }

    public string CurrentPassword
    {
        get => currentPassword;
        set => SetProperty(ref currentPassword, value);
    }

    public string NewPassword
    {
        get => newPassword;
        set => SetProperty(ref newPassword, value);
    }

    public string ConfirmNewPassword
    {
        get => confirmNewPassword;
        set => SetProperty(ref confirmNewPassword, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public void Reset()
    {
        CurrentPassword = string.Empty;
        NewPassword = string.Empty;
        ConfirmNewPassword = string.Empty;
        StatusMessage = string.Empty;
    }

    private async Task SaveAsync(CancellationToken cancellationToken)
    {
        // Whitespace-only values are rejected before any service call. Because this check comes
        // first, empty input never reaches the confirmation check below.
        if (string.IsNullOrWhiteSpace(CurrentPassword) || string.IsNullOrWhiteSpace(NewPassword))
        {
            StatusMessage = "Mevcut ve yeni parola boş olamaz.";
            return;
        }

        // Ordinal comparison is exact and culture-independent, so "Abc" and "abc" count as a
        // mismatch.
        if (!string.Equals(NewPassword, ConfirmNewPassword, StringComparison.Ordinal))
        {
            StatusMessage = "Yeni parola ve tekrarı eşleşmiyor.";
            return;
        }

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the property setters that
            // follow raise change notifications there.
            await profileService.ChangePasswordAsync(CurrentPassword, NewPassword, cancellationToken).ConfigureAwait(true);
            // Reset must run before the success message is set, because Reset also clears
            // StatusMessage.
            Reset();
            StatusMessage = "Parolanız değiştirildi.";
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is turned into a status message; any other exception
            // propagates out of the command.
            StatusMessage = ex.Message;
        }
    }
}
