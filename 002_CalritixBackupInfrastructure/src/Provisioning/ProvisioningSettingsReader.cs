using System.Security.Cryptography;
using System.Text.Json;

using Calritix.Backup.Application.Provisioning;

using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Provisioning;

/// <summary>
/// Reads calritix-provisioning.enc, written by the platform console's settings screen. The file is
/// read and decrypted on every call, so a replaced file takes effect without a restart. A missing,
/// damaged or foreign-key file reads as absent: every TryRead returns null and Diagnose says why.
/// </summary>
public sealed class ProvisioningSettingsReader : IProvisioningSettingsReader
{
    private readonly ProvisioningSettingsReaderOptions options;

    public ProvisioningSettingsReader(IOptions<ProvisioningSettingsReaderOptions> options)
    {
        this.options = options.Value;
    }

    public ProvisioningEmailSettings? TryReadEmailSettings() => TryLoad(out _)?.Email;

    public ProvisioningStorageSettings? TryReadStorageSettings() => TryLoad(out _)?.Storage;

    public ProvisioningGeneralSettings? TryReadGeneralSettings() => TryLoad(out _)?.General;

    public ProvisioningSmsSettings? TryReadSmsSettings() => TryLoad(out _)?.Sms;

    /// <summary>
    /// The console's WhatsApp section has no key of its own: WhatsApp goes through the same
    /// VatanSMS account, so the SMS section's API key is used.
    /// </summary>
    public ProvisioningWhatsAppSettings? TryReadWhatsAppSettings()
    {
        var document = TryLoad(out _);
        if (document?.WhatsApp is not { } whatsApp)
        {
            return null;
        }

        return new ProvisioningWhatsAppSettings(
            whatsApp.Enabled,
            document.Sms?.ApiKey ?? string.Empty,
            whatsApp.Phone ?? string.Empty,
            whatsApp.RegId ?? string.Empty);
    }

    public ProvisioningDiagnosticsResult Diagnose()
    {
        var document = TryLoad(out var errorMessage);
        return new ProvisioningDiagnosticsResult(
            document is not null,
            File.Exists(options.FilePath),
            options.FilePath,
            errorMessage,
            document?.Email ?? new ProvisioningEmailSettings(false, string.Empty, 0, false, string.Empty, string.Empty, string.Empty),
            document?.Storage ?? new ProvisioningStorageSettings(false, string.Empty, string.Empty, string.Empty, string.Empty, false, 0, 0, 0));
    }

    private ProvisioningDocument? TryLoad(out string errorMessage)
    {
        if (!File.Exists(options.FilePath))
        {
            errorMessage = $"Provizyon dosyası bulunamadı: {options.FilePath}";
            return null;
        }

        if (string.IsNullOrWhiteSpace(options.MasterKey))
        {
            errorMessage = "Provizyon ana anahtarı ayarlanmadı; dosya çözülemiyor.";
            return null;
        }

        try
        {
            var json = ProvisioningFileFormat.Decrypt(File.ReadAllText(options.FilePath), options.MasterKey);
            var document = JsonSerializer.Deserialize<ProvisioningDocument>(json, ProvisioningFileFormat.SerializerOptions);
            errorMessage = document is null ? "Provizyon dosyası boş." : string.Empty;
            return document;
        }
        catch (Exception exception) when (exception is CryptographicException or FormatException or JsonException
                                              or IOException or UnauthorizedAccessException)
        {
            errorMessage = $"Provizyon dosyası okunamadı (anahtar uyuşmuyor ya da dosya bozuk): {exception.Message}";
            return null;
        }
    }

    private sealed class ProvisioningDocument
    {
        public ProvisioningGeneralSettings? General { get; set; }

        public ProvisioningEmailSettings? Email { get; set; }

        public ProvisioningStorageSettings? Storage { get; set; }

        public ProvisioningSmsSettings? Sms { get; set; }

        public WhatsAppSection? WhatsApp { get; set; }
    }

    private sealed record WhatsAppSection(bool Enabled, string? Phone, string? RegId);
}
