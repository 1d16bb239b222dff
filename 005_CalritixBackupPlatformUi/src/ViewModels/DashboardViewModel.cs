/*
 * Loads a platform-wide summary for a dashboard view and exposes it as bindable properties.
 * RefreshAsync queries four injected services in turn: tenants, pending activation requests,
 * storage usage and recent notifications. It then writes the counts, storage totals and
 * notification list into properties that raise change notifications. StatusMessage shows a loading
 * text, then a done text or an error message.
 */
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class DashboardViewModel : ViewModelBase
{
    private readonly ITenantDirectoryService tenantDirectoryService;

    private readonly IActivationRequestService activationRequestService;

    private readonly IStorageUsageService storageUsageService;

    private readonly INotificationHistoryService notificationHistoryService;

    private int tenantCount;

    private int activeLicenseCount;

    private int pendingValidationCount;

    private double totalStorageUsedGb;

    private double totalStorageQuotaGb;

    /// <summary>
    /// Starts as the same loading text RefreshAsync sets, so the view shows it before the first
    /// refresh.
    /// </summary>
    private string statusMessage = "Platform özeti yükleniyor...";

    /// <summary>
    /// The same instance is cleared and refilled on each refresh, so bindings to it stay attached.
    /// </summary>
    public ObservableCollection<NotificationHistoryEntry> RecentNotifications { get; } = [];

    public DashboardViewModel(
        ITenantDirectoryService tenantDirectoryService,
        IActivationRequestService activationRequestService,
        IStorageUsageService storageUsageService,
        INotificationHistoryService notificationHistoryService)
    {
        this.tenantDirectoryService = tenantDirectoryService;
        this.activationRequestService = activationRequestService;
        this.storageUsageService = storageUsageService;
        this.notificationHistoryService = notificationHistoryService;

        // The constructor only wires the command and does not load anything, so all figures stay
        // zero until RefreshAsync runs.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public int TenantCount
    {
        get => this.tenantCount;
        private set => SetProperty(ref this.tenantCount, value);
    }

    public int ActiveLicenseCount
    {
        get => this.activeLicenseCount;
        private set => SetProperty(ref this.activeLicenseCount, value);
    }

    public int PendingValidationCount
    {
        get => this.pendingValidationCount;
        private set => SetProperty(ref this.pendingValidationCount, value);
    }

    public double TotalStorageUsedGb
    {
        get => this.totalStorageUsedGb;
        private set => SetProperty(ref this.totalStorageUsedGb, value);
    }

    public double TotalStorageQuotaGb
    {
        get => this.totalStorageQuotaGb;
        private set => SetProperty(ref this.totalStorageQuotaGb, value);
    }

    /// <summary>
    /// This and IsRecentNotificationsEmpty are computed from Count and raise no notifications of
    /// their own, so RefreshAsync raises them after refilling the list.
    /// </summary>
    public bool HasRecentNotifications => this.RecentNotifications.Count > 0;

    public bool IsRecentNotificationsEmpty => this.RecentNotifications.Count == 0;

    public string StatusMessage
    {
        get => this.statusMessage;
        private set => SetProperty(ref this.statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Platform özeti yükleniyor...";
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the setters that follow
            // each await run there. This matters because the UI is bound to these properties.
            var tenants = await this.tenantDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
            TenantCount = tenants.Count;
            // With 5 tenants of which 3 have IsActive set, this gives 3.
            ActiveLicenseCount = tenants.Count(t => t.IsActive);

            // Calls run one after another, so a failure here leaves TenantCount already updated
            // and the later values unchanged.
            var pending = await this.activationRequestService.ListPendingAsync(cancellationToken).ConfigureAwait(true);
            PendingValidationCount = pending.Count;

            var usage = await this.storageUsageService.ListAsync(cancellationToken).ConfigureAwait(true);
            // Null backup values count as 0, so sync 10 plus backup null adds 10.
            TotalStorageUsedGb = usage.Sum(r => r.SyncUsedGb + r.BackupUsedGb.GetValueOrDefault());
            TotalStorageQuotaGb = usage.Sum(r => r.SyncQuotaGb + r.BackupQuotaGb.GetValueOrDefault());

            var recent = await this.notificationHistoryService.GetRecentAsync(8, cancellationToken).ConfigureAwait(true);
            this.RecentNotifications.Clear();
            foreach (var entry in recent)
                this.RecentNotifications.Add(entry);
            OnPropertyChanged(nameof(HasRecentNotifications));
            OnPropertyChanged(nameof(IsRecentNotificationsEmpty));

            StatusMessage = "Platform özeti güncel.";
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is caught and shown here; any other exception
            // propagates to the caller.
            StatusMessage = ex.Message;
        }
    }
}
