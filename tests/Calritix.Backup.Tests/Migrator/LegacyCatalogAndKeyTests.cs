/*
 * Checks the legacy customer catalog's lookup by tenant title and the builders for tenant-layout
 * object keys and local paths. The catalog test overwrites a fixed per-user file, so it saves any
 * existing copy first and restores it, or deletes its own, when it finishes. The key test switches
 * the current culture to th-TH, whose default calendar is Thai Buddhist, to show that key dates
 * stay Gregorian. It also shows that a null or blank machine id drops the clients segment.
 */
using System.Globalization;
using Calritix.Backup.Migrator.Migration;

namespace Calritix.Backup.Tests.Migrator;

/// <summary>
/// The catalog lives in one fixed file per user; the tests here keep a copy of it and put it back.
/// </summary>
public sealed class LegacyCatalogAndKeyTests
{
    [Fact]
    public void Tenant_titles_match_catalog_names_folding_case_spaces_and_Turkish_letters()
    {
        // Holds null when the file did not exist, so the finally block removes the file the test
        // created instead of restoring it.
        var path = LegacyCustomerCatalog.GetFilePath();
        var saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
        try
        {
            LegacyCustomerCatalog.Save(
            [
                new LegacyCustomerCatalogEntry { CustomerName = "İSTANBUL Çelik Ticaret", BucketName = "ist-celik", BackupKind = LegacyBackupKind.CloudAndLocal, ScheduleText = "Her gun 02:00" },
                new LegacyCustomerCatalogEntry { CustomerName = "Ankara Gıda", BucketName = "ank-gida" },
            ]);

            // All three titles are expected to match "İSTANBUL Çelik Ticaret" despite differences
            // in case, dotted and undotted I, Ç versus C, and doubled or trailing spaces.
            foreach (var title in new[] { "Istanbul Celik Ticaret", "istanbul  çelik ticaret ", "ISTANBUL CELIK TICARET" })
            {
                Assert.True(LegacyCustomerCatalog.TryGetByTenantTitle(title, out var entry), title);
                Assert.Equal("ist-celik", entry.BucketName);
                Assert.Equal(LegacyBackupKind.CloudAndLocal, entry.BackupKind);
            }

            Assert.True(LegacyCustomerCatalog.TryGetByTenantTitle("ANKARA GIDA", out var ankara));
            // The Ankara entry sets no BackupKind, and CloudOnly is the value the test expects for
            // it.
            Assert.Equal(LegacyBackupKind.CloudOnly, ankara.BackupKind);
            Assert.False(LegacyCustomerCatalog.TryGetByTenantTitle("Izmir Celik Ticaret", out _));
            // A title that is only whitespace matches nothing.
            Assert.False(LegacyCustomerCatalog.TryGetByTenantTitle(" ", out _));
        }
        finally
        {
            if (saved is null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllBytes(path, saved);
            }
        }
    }

    [Fact]
    public void Object_keys_use_the_Gregorian_date_under_any_culture_and_drop_the_client_segment_without_a_machine()
    {
        // With a start time of 2024-05-06 02:30 and run id "run-1", the key's folder is
        // "2024-05-06_run-1". The leaf name comes from FileName, not from the remote name's
        // "x.bak".
        var detail = new LegacyBackupDetail("run-1", "Muhasebe", "Muhasebe.bak", "mssql-databases/Muhasebe/x.bak", 10, null, new DateTime(2024, 5, 6, 2, 30, 0), null, null);
        var culture = CultureInfo.CurrentCulture;
        // Under th-TH's Thai Buddhist calendar, 2024 would be written as year 2567, so a
        // culture-dependent format would break the expected key.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            Assert.Equal(
                "tenants/t1/subscriptions/s1/clients/m1/apps/chrono-backup/Veritabani/Muhasebe/2024-05-06_run-1/Muhasebe.bak",
                LegacyObjectKeyBuilder.BuildNewObjectKey("t1", "s1", "m1", detail));
            Assert.Equal(
                "tenants/t1/subscriptions/s1/apps/chrono-backup/Veritabani/Muhasebe/2024-05-06_run-1/Muhasebe.bak",
                LegacyObjectKeyBuilder.BuildNewObjectKey("t1", "s1", null, detail));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // A machine id of a single space is treated like null, and the clients segment is left
        // out.
        Assert.Equal("tenants/t1/subscriptions/s1/apps/chrono-backup/_catalog/run-1.json", LegacyObjectKeyBuilder.BuildCatalogObjectKey("t1", "s1", " ", "run-1"));
        Assert.Equal("tenants/t1/subscriptions/s1/clients/m1/apps/chrono-backup/_config/backup-settings.enc", LegacyObjectKeyBuilder.BuildConfigSnapshotObjectKey("t1", "s1", "m1"));
        Assert.Equal(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ChronoBackup", "Database"),
            LegacyLocalPathBuilder.BuildRootPath(LegacyLocalSourceCategory.Database));
    }
}
