/*
 * Carries the version label and full agreement text to display, plus a header naming that version.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionAgreementViewViewModel : ViewModelBase
{
    public string VersionLabel { get; set; } = string.Empty;

    public string Text { get; set; } = string.Empty;

    public string HeaderText => $"'{VersionLabel}' sözleşme metni";
}
