/*
 * Checks that the encrypted provisioning file written on the console side can be read back by the
 * client-side settings reader with the same master key. The first test round-trips one full
 * settings object through CreateEncFileContent, the reader's typed getters and Diagnose. The
 * theory spoils one condition at a time (another key, altered cipher text, no file, no key) and
 * expects the getters to return null while Diagnose reports failure and whether the file exists.
 */
using System.Security.Cryptography;
using Calritix.Backup.Infrastructure.Provisioning;
using Calritix.Backup.Platform.Ui.Provisioning;
using Calritix.Backup.Tests.Shared;
using Client = Calritix.Backup.Application.Provisioning;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Tests.Infrastructure.Platform;

public sealed class ProvisioningFileTests
{
    // A key made for the test only; the product's key is the console's MasterKeyProvider.
    private static readonly string TestMasterKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    [Fact]
    public void File_written_by_the_console_is_read_back_by_the_clients()
    {
        using var folder = new TempFolder();
        // The encrypter and the reader take the same base64 master key of 32 random bytes.
        var content = ProvisioningEncrypterService.CreateEncFileContent(Settings(), TestMasterKey);
        var filePath = folder.File(ProvisioningFileFormat.FileName, content);

        var reader = Reader(filePath, TestMasterKey);

        // The SMTP password must not appear as plain text anywhere in the file content.
        Assert.DoesNotContain("smtp-secret", content);
        Assert.Equal("client-api-key", reader.TryReadGeneralSettings()!.PlatformApiKey);
        Assert.Equal(14, reader.TryReadGeneralSettings()!.BackupRetentionHoldDays);
        // Each section is compared as a whole record, so any field lost in the round trip fails
        // the check.
        Assert.Equal(new Client.ProvisioningEmailSettings(true, "smtp.calritix.test", 465, true, "mailer", "smtp-secret", "yedek@calritix.test"), reader.TryReadEmailSettings());
        Assert.Equal(new Client.ProvisioningStorageSettings(true, "backups", "s3.calritix.test", "AK", "SK", true, 100, 64, 2), reader.TryReadStorageSettings());
        Assert.Equal(new Client.ProvisioningSmsSettings(true, "vatan-key", "CALRITIX"), reader.TryReadSmsSettings());
        // WhatsApp goes through the SMS section's VatanSMS key.
        Assert.Equal(new Client.ProvisioningWhatsAppSettings(true, "vatan-key", "905551112233", "reg-7"), reader.TryReadWhatsAppSettings());
        // A readable file diagnoses as success with an empty, not null, error message.
        var diagnosis = reader.Diagnose();
        Assert.True(diagnosis.Success);
        Assert.Equal(string.Empty, diagnosis.ErrorMessage);
    }

    [Theory]
    [InlineData("wrong key")]
    [InlineData("damaged")]
    [InlineData("missing")]
    [InlineData("no key set")]
    public void File_that_cannot_be_opened_reads_as_absent(string fault)
    {
        using var folder = new TempFolder();
        var content = ProvisioningEncrypterService.CreateEncFileContent(Settings(), TestMasterKey);
        // For the missing case null content is passed, and Diagnose is expected below to report
        // that no file exists.
        var filePath = folder.File(ProvisioningFileFormat.FileName, fault switch
        {
            "damaged" => content.Replace("\"cipherText\":\"", "\"cipherText\":\"AAAA"),
            "missing" => null,
            _ => content,
        });
        // The wrong-key case uses a fresh random key; the no-key case passes null as MasterKey.
        var reader = Reader(filePath, fault switch
        {
            "wrong key" => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
            "no key set" => null,
            _ => TestMasterKey,
        });

        Assert.Null(reader.TryReadGeneralSettings());
        Assert.Null(reader.TryReadEmailSettings());
        Assert.Null(reader.TryReadWhatsAppSettings());
        var diagnosis = reader.Diagnose();
        Assert.False(diagnosis.Success);
        // FileExists is false only for the missing case; in the other three the file is there but
        // cannot be opened.
        Assert.Equal(fault != "missing", diagnosis.FileExists);
        // Every failure must come with a non-empty error message.
        Assert.NotEmpty(diagnosis.ErrorMessage);
    }

    private static ProvisioningSettingsReader Reader(string filePath, string? masterKey)
        => new(Options.Create(new ProvisioningSettingsReaderOptions { FilePath = filePath, MasterKey = masterKey }));

    /// <summary>
    /// Fills all five sections so the round-trip test covers each getter; the WhatsApp section has
    /// no API key of its own.
    /// </summary>
    private static ProvisioningFileSettings Settings() => new()
    {
        General = new ProvisioningGeneralSettings
        {
            PlatformApiBaseUrl = "https://api.calritix.test",
            PlatformApiKey = "client-api-key",
            KillSwitchPolicy = "StopOnFailures",
            KillSwitchMaxConsecutiveFailuresBeforeStop = 3,
            ProductCode = "CBK",
            ProductVersion = "1.0.0",
            BackupRetentionHoldDays = 14,
        },
        Email = new ProvisioningEmailSettings
        {
            Enabled = true,
            SmtpHost = "smtp.calritix.test",
            SmtpPort = 465,
            UseSsl = true,
            Username = "mailer",
            Password = "smtp-secret",
            From = "yedek@calritix.test",
        },
        Storage = new ProvisioningStorageSettings
        {
            Enabled = true,
            BucketName = "backups",
            Endpoint = "s3.calritix.test",
            AccessKey = "AK",
            SecretKey = "SK",
            UseSsl = true,
            ChunkedUploadThresholdMb = 100,
            MultipartChunkSizeMb = 64,
            ParallelUploadCount = 2,
        },
        Sms = new ProvisioningSmsSettings { Enabled = true, ApiKey = "vatan-key", SenderName = "CALRITIX" },
        WhatsApp = new ProvisioningWhatsAppSettings { Enabled = true, Phone = "905551112233", RegId = "reg-7" },
    };
}
