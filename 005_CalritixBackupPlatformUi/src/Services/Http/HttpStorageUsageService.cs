using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// Reads the per-tenant sync and backup usage report. Byte counts become gigabytes (1024³) and the
/// API's quota policy and status codes become the Turkish grid labels here.
/// </summary>
public sealed class HttpStorageUsageService : IStorageUsageService
{
    private const double BytesPerGigabyte = 1024.0 * 1024.0 * 1024.0;

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Keys are the API's numeric StorageQuotaPolicy values; any other value is shown as its number.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> PolicyDisplayNames =
        new Dictionary<int, string>
        {
            [0] = "Uyar",
            [1] = "Durdur"
        };

    /// <summary>
    /// Keys are the API's StorageQuotaStatus names; an unknown status is shown unchanged.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> StatusDisplayNames =
        new Dictionary<string, string>
        {
            ["WithinQuota"] = "Normal",
            ["OverQuotaWarning"] = "Kota Aşıldı - Uyarı",
            ["OverQuotaBlocked"] = "Kota Aşıldı - Durduruldu"
        };

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpStorageUsageService(
        HttpClient httpClient,
        IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    private sealed record StorageUsageResponse(
        Guid TenantId,
        string CompanyName,
        string ApplicationCode,
        long SyncUsedBytes,
        long SyncQuotaBytes,
        long? BackupUsedBytes,
        long? BackupQuotaBytes,
        int? QuotaPolicyOverride,
        string? Status);

    public async Task<IReadOnlyList<StorageUsageRow>> ListAsync(
        CancellationToken cancellationToken = default)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // The client is configured only on first use; BaseAddress and Timeout cannot be changed
        // once a request has been sent.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A TimeoutSeconds of zero or less falls back to 30 seconds.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));

        using var response = await httpClient.GetAsync("/api/storage-usage", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await PlatformApiErrorReader.ReadErrorMessageAsync(
                    response,
                    JsonOptions,
                    timeoutCancellation.Token
                ).ConfigureAwait(false));
        }

        // A null body is treated as an empty report rather than an error.
        var usage = await response.Content.ReadFromJsonAsync<List<StorageUsageResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
                    ?? new List<StorageUsageResponse>();

        return usage.Select(ToRow).ToList();
    }

    /// <summary>
    /// TenantId becomes the Guid's string, as on TenantRow, so reports can group by it. A missing
    /// backup quota, policy override or status stays null.
    /// </summary>
    private static StorageUsageRow ToRow(StorageUsageResponse u) => new()
    {
        TenantId = u.TenantId.ToString(),
        CompanyName = u.CompanyName,
        ApplicationCode = u.ApplicationCode,
        SyncUsedGb = u.SyncUsedBytes / BytesPerGigabyte,
        SyncQuotaGb = u.SyncQuotaBytes / BytesPerGigabyte,
        BackupUsedGb = u.BackupUsedBytes / BytesPerGigabyte,
        BackupQuotaGb = u.BackupQuotaBytes / BytesPerGigabyte,
        QuotaPolicyOverrideText = u.QuotaPolicyOverride is int policy
            ? PolicyDisplayNames.TryGetValue(policy, out var p) ? p : policy.ToString()
            : null,
        StatusText = u.Status is string status
            ? StatusDisplayNames.TryGetValue(status, out var s) ? s : status
            : null
    };
}
