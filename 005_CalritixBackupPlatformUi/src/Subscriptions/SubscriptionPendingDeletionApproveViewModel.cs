/*
 * Supplies the permanent-deletion warning, where HasStorageData chooses between deleting all S3
 * data and only marking the record deleted. The properties raise no notifications, so set them
 * before binding.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionPendingDeletionApproveViewModel : ViewModelBase
{
    public string TenantTitle { get; set; } = string.Empty;

    public string ProductName { get; set; } = string.Empty;

    public bool HasStorageData { get; set; }

    public string HeaderText => $"'{TenantTitle} - {ProductName}' aboneliğinin verisini KALICI olarak silmek üzeresiniz";

    public string WarningText => HasStorageData
        ? "Bu işlem GERİ ALINAMAZ. Bu aboneliğe ait TÜM depolama verisi (S3) kalıcı olarak silinecek."
        : "Bu işlem GERİ ALINAMAZ. Bu aboneliğe atanmış bir depolama sunucusu yok, sadece kayıt \"silindi\" olarak işaretlenecek.";
}
