/*
 * Holds the version label that the delete confirmation header names, and builds the warning that
 * the version is about to be permanently deleted.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionAgreementDeleteViewModel : ViewModelBase
{
    public string VersionLabel { get; set; } = string.Empty;

    public string HeaderText => $"'{VersionLabel}' sözleşme versiyonunu KALICI olarak silmek üzeresiniz";
}
