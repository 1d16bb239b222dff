/*
 * Checks the object keys the formatter builds from one fixed context: run "run 1", a start of
 * 2025-01-31 14:05:09 UTC, job "Gece İşi" and an artifact named "Muhasebe Yedek.zip" from source
 * "Muhasebe / Belgeler". Format changes only the key options and the source provider.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Tests.Application;

public sealed class BackupObjectKeyFormatterTests
{
    private static readonly DateTimeOffset StartedAt = new(2025, 1, 31, 14, 5, 9, TimeSpan.Zero);

    private static string Format(StorageObjectKeyOptions objectKey, string sourceProvider = "FileSystem") =>
        new BackupObjectKeyFormatter().Format(new BackupObjectKeyContext(
            "run 1",
            StartedAt,
            "Gece İşi",
            new BackupArtifact("/tmp/x.zip", "Muhasebe Yedek.zip", 10, StartedAt, "Muhasebe / Belgeler", sourceProvider),
            new StorageTargetOptions { ObjectKey = objectKey }));

    [Fact]
    public void Default_template_groups_by_category_source_and_date()
    {
        // The space, slash and space in "Muhasebe / Belgeler" each become a hyphen, giving three
        // in a row, and the file-system provider puts the copy under "Dosya".
        Assert.Equal(
            "Dosya/Muhasebe---Belgeler/2025-01-31_run-1/Muhasebe-Yedek.zip",
            Format(new StorageObjectKeyOptions()));
    }

    [Fact]
    public void Minutes_and_month_are_told_apart()
    {
        // {MM} gives the month 01 and {mm} the minute 05.
        Assert.Equal(
            "01-31_14-05-09/Gece-İşi",
            Format(new StorageObjectKeyOptions { Template = "{MM}-{dd}_{HH}-{mm}-{ss}/{jobName}" }));
    }

    [Fact]
    public void Tenant_partition_replaces_a_template_without_tenant()
    {
        var key = Format(
            new StorageObjectKeyOptions
            {
                UseTenantPartition = true,
                Template = "{fileName}",
                TenantId = "t1",
                SubscriptionId = "s1",
                ClientId = "",
            },
            sourceProvider: "MySql");

        // With the partition on, the "{fileName}" template gives way to the tenant and
        // subscription path followed by the default layout, and the MySql provider puts the copy
        // under "Veritabani".
        Assert.Equal(
            "tenants/t1/subscriptions/s1/clients/apps/chrono-backup/Veritabani/Muhasebe---Belgeler/2025-01-31_run-1/Muhasebe-Yedek.zip",
            key);
    }
}
