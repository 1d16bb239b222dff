/*
 * Tests that turn free-text legacy schedules into cron rules, and a legacy customer catalog entry
 * into a backup configuration. LegacyScheduleParser.Parse returns the rules and passes warnings
 * back through an out parameter. Each rule yields a six-field cron expression, seconds first, and
 * a job-name suffix. LegacyBackupConfigurationBuilder.Build combines those rules with a storage
 * destination and database names into targets, sources and jobs, and it reports gaps as warnings
 * instead of throwing.
 */
using Calritix.Backup.Migrator.Migration;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Tests.Migrator;

public sealed class LegacyScheduleAndConfigurationTests
{
    [Fact]
    public void Schedule_text_becomes_cron_rules_each_time_bound_to_the_day_choice_before_it()
    {
        // Both times after the weekday phrase get MON-FRI, and the weekend phrase governs what
        // follows it. The dotted 12.00 is read as 12:00, and the repeated 12:00 adds no second
        // rule, so exactly three rules result.
        var rules = LegacyScheduleParser.Parse("Hafta içi 02:30 ve 14:00, Hafta Sonu 12.00 / 12:00", out var warnings);

        Assert.Empty(warnings);
        Assert.Equal(
            ["0 30 2 ? * MON-FRI|Hafta Ici 02:30", "0 0 14 ? * MON-FRI|Hafta Ici 14:00", "0 0 12 ? * SAT,SUN|Hafta Sonu 12:00"],
            rules.Select(r => r.BuildCronExpression() + "|" + r.BuildJobNameSuffix()));

        // A bare time with no day phrase becomes a daily rule, with ? in the day-of-week field
        // instead of a day list.
        var daily = Assert.Single(LegacyScheduleParser.Parse("23:15", out _));
        Assert.Equal("0 15 23 * * ?", daily.BuildCronExpression());
    }

    /// <summary>
    /// The cases are empty text, a phrase with no time, a day phrase with no time, and an hour of
    /// 25, which is outside 0-23.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("gece yarisi")]
    [InlineData("Hafta sonu")]
    [InlineData("Her gün 25:00")]
    public void Unreadable_schedule_text_gives_warnings_and_no_rules(string text)
    {
        Assert.Empty(LegacyScheduleParser.Parse(text, out var warnings));
        Assert.NotEmpty(warnings);
    }

    [Fact]
    public void A_cloud_and_local_customer_gets_both_targets_one_database_source_and_a_job_per_rule()
    {
        var entry = new LegacyCustomerCatalogEntry
        {
            CustomerName = "Ankara Gida",
            BucketName = "ank-gida",
            BackupKind = LegacyBackupKind.CloudAndLocal,
            ScheduleText = "Hafta ici 02:30, Hafta sonu 12:00",
        };
        // The first four positional arguments are service URL, bucket, access key and secret, and
        // they match the S3Compatible fields asserted below.
        var destination = new MigrationTargetConnection("s3.example.test", "tenant-bucket", "AK", "SK", true);
        var (tenant, subscription, machine) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());

        var result = LegacyBackupConfigurationBuilder.Build(entry, tenant, subscription, machine, destination, ["Muhasebe", "Stok"]);

        var configuration = result.Configuration;
        Assert.Empty(result.Warnings);
        // The cloud target comes first and the local one second, and job target ids are later
        // compared in this same order.
        Assert.Equal(2, configuration.StorageTargets.Count);
        var cloud = configuration.StorageTargets[0];
        Assert.True(cloud.IsPlatformManaged);
        Assert.Equal(StorageProviderKind.CalritixMinio, cloud.Provider);
        Assert.Equal(("s3.example.test", "tenant-bucket", "AK", "SK"), (cloud.S3Compatible.ServiceUrl, cloud.S3Compatible.BucketName, cloud.S3Compatible.AccessKeyId, cloud.S3Compatible.SecretAccessKey));
        Assert.Equal((tenant.ToString(), subscription.ToString(), machine.ToString()), (cloud.ObjectKey.TenantId, cloud.ObjectKey.SubscriptionId, cloud.ObjectKey.ClientId));
        Assert.Equal(StorageProviderKind.LocalFileSystem, configuration.StorageTargets[1].Provider);
        var source = Assert.Single(configuration.DatabaseSources);
        Assert.Equal(DatabaseProviderKind.SqlServer, source.Provider);
        Assert.Equal(["Muhasebe", "Stok"], source.Connection.DatabaseNames);
        // Each job name joins the customer name and a rule's suffix with " - ", giving one job per
        // parsed rule in parse order.
        Assert.Equal(["Ankara Gida - Hafta Ici 02:30", "Ankara Gida - Hafta Sonu 12:00"], configuration.Jobs.Select(j => j.Name));
        Assert.All(configuration.Jobs, job =>
        {
            Assert.Equal(BackupScheduleKind.Cron, job.ScheduleKind);
            Assert.Equal([source.Id], job.DatabaseSourceIds);
            Assert.Equal(configuration.StorageTargets.Select(t => t.Id), job.StorageTargetIds);
        });
    }

    [Fact]
    public void A_cloud_only_customer_without_database_names_gets_only_the_cloud_target_and_warnings()
    {
        // BackupKind is left unset and only a cloud target results. With an empty database list no
        // source is built, so no job is created even though the schedule text holds a time, and
        // two warnings are expected.
        var entry = new LegacyCustomerCatalogEntry { CustomerName = "X", BucketName = "x", ScheduleText = "Her gun 01:00" };

        var result = LegacyBackupConfigurationBuilder.Build(
            entry, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), new MigrationTargetConnection("e", "b", "a", "s", true), []);

        Assert.Single(result.Configuration.StorageTargets);
        Assert.Empty(result.Configuration.DatabaseSources);
        Assert.Empty(result.Configuration.Jobs);
        Assert.Equal(2, result.Warnings.Count);
    }
}
