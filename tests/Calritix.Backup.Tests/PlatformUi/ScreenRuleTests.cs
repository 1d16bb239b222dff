using Calritix.Backup.Platform.Ui.MaintenancePlans;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.StorageMigrations;
using Calritix.Backup.Platform.Ui.ViewModels;

namespace Calritix.Backup.Tests.PlatformUi;

/// <summary>
/// Plain C# rules of the console's migration, maintenance-plan and validation-report screens (the
/// files are linked in, nothing of WPF is compiled here).
/// </summary>
public sealed class ScreenRuleTests
{
    [Fact]
    public void Migration_schedule_form_starts_invalid_and_rejects_the_current_server()
    {
        var source = Guid.NewGuid();
        var vm = new StorageMigrationScheduleViewModel();
        Assert.False(vm.IsValid);
        Assert.Equal("Bir abonelik seçin.", vm.ValidationMessage);

        vm.SelectedSubscription = new StorageMigrationSubscriptionOption(Guid.NewGuid(), Guid.NewGuid(), "Kiracı", "Uygulama", source, "A");
        vm.SelectedDestinationStorageServer = new StorageServerOption(source, "A");
        vm.ScheduledDate = DateTime.Today.AddDays(2);
        Assert.False(vm.IsValid);

        vm.SelectedDestinationStorageServer = new StorageServerOption(Guid.NewGuid(), "B");
        Assert.True(vm.IsValid);
    }

    [Fact]
    public void Maintenance_plan_form_starts_invalid_and_needs_lead_days_plus_one()
    {
        var vm = new PlatformMaintenancePlanEditViewModel();
        // Setting the default lead time again changes nothing; the form must still be invalid.
        vm.MinimumNotificationLeadDays = 3;
        Assert.False(vm.IsValid);

        vm.Title = "Planlı bakım";
        vm.ScheduledDate = DateTime.Today.AddDays(3);
        Assert.False(vm.IsValid);

        vm.ScheduledDate = DateTime.Today.AddDays(4);
        Assert.True(vm.IsValid);
        Assert.Equal("Yeni Bakım Planla", vm.DialogTitle);
    }

    [Fact]
    public async Task Validation_report_keeps_the_chosen_dimension_when_an_earlier_load_ends_last()
    {
        var storageRows = new TaskCompletionSource<IReadOnlyList<StorageUsageRow>>();
        var userRows = new UserLimits([new UserLimitValidationRow { TenantId = "t1", TenantTitle = "Kiracı", CurrentUsers = 6, MaxUsers = 5, PolicyText = "Uyar", StatusText = "Aşıldı" }]);
        var vm = new ValidationReportViewModel(new StorageUsage(storageRows.Task), userRows);

        var storageLoad = vm.RefreshAsync();
        vm.IsUserDimensionSelected = true;
        storageRows.SetResult([new StorageUsageRow { TenantId = "t2", CompanyName = "Firma", ApplicationCode = "Yedek", SyncUsedGb = 3, SyncQuotaGb = 2 }]);
        await storageLoad;

        Assert.Equal("Kullanıcı Limiti", Assert.Single(vm.Rows).Dimension);
    }

    private sealed class StorageUsage(Task<IReadOnlyList<StorageUsageRow>> rows) : IStorageUsageService
    {
        public Task<IReadOnlyList<StorageUsageRow>> ListAsync(CancellationToken cancellationToken = default) => rows;
    }

    private sealed class UserLimits(IReadOnlyList<UserLimitValidationRow> rows) : IUserLimitValidationService
    {
        public Task<IReadOnlyList<UserLimitValidationRow>> ListAsync(CancellationToken cancellationToken = default) => Task.FromResult(rows);
    }
}
