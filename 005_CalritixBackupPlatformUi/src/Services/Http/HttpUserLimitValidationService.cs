/*
 * Builds one user-limit row per tenant by fetching the tenant list from the platform API and then
 * each tenant's limit status in turn. ListAsync maps numeric policies and status codes to display
 * text, and falls back to the raw value when no label is known. GetAsync makes every request and
 * throws InvalidOperationException with the API's error message on any non-success status.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;
using System.Net.Http.Json;
using System.Text.Json;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpUserLimitValidationService : IUserLimitValidationService
{
    /// <summary>
    /// Web defaults use camelCase names and case-insensitive matching, so JSON such as currentUsers
    /// binds to the records below.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private static readonly IReadOnlyDictionary<int, string> PolicyDisplayNames =
        new Dictionary<int, string>
        {
            [0] = "Uyar",
            [1] = "Durdur"
        };

    private static readonly IReadOnlyDictionary<string, string> StatusDisplayNames =
        new Dictionary<string, string>
        {
            ["WithinLimit"] = "Normal",
            ["OverLimitWarning"] = "Limit Aşıldı - Uyarı",
            ["OverLimitBlocked"] = "Limit Aşıldı - Durduruldu"
        };

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpUserLimitValidationService(
        HttpClient httpClient,
        IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    private sealed record TenantSummaryResponse(
        Guid TenantId,
        string Title);

    private sealed record UserLimitStatusResponse(
        int CurrentUsers,
        int MaxUsers,
        int EffectivePolicy,
        double EffectiveMaxOveragePercentage,
        string Status);

    public async Task<IReadOnlyList<UserLimitValidationRow>> ListAsync(
        CancellationToken cancellationToken = default)
    {
        // A null body gives an empty list, so no rows are returned rather than an error, and the
        // status calls then run one after another, one per tenant.
        var tenants = await GetAsync<List<TenantSummaryResponse>>(
            "/api/tenants",
            cancellationToken
        ).ConfigureAwait(false)
            ?? new List<TenantSummaryResponse>();

        var rows = new List<UserLimitValidationRow>();

        foreach (var tenant in tenants)
        {
            var status = await GetAsync<UserLimitStatusResponse>(
                $"/api/tenants/{tenant.TenantId}/user-limit-status",
                cancellationToken
            ).ConfigureAwait(false);

            // Tenants whose status body is null are skipped, so there can be fewer rows than
            // tenants.
            if (status is null)
            {
                continue;
            }

            rows.Add(new UserLimitValidationRow
            {
                TenantId = tenant.TenantId.ToString(),
                TenantTitle = tenant.Title,
                CurrentUsers = status.CurrentUsers,
                MaxUsers = status.MaxUsers,
                PolicyText = PolicyDisplayNames.TryGetValue(status.EffectivePolicy, out var p)
                    ? p
                    : status.EffectivePolicy.ToString(),
                StatusText = StatusDisplayNames.TryGetValue(status.Status, out var s)
                    ? s
                    : status.Status
            });
        }

        return rows;
    }

    private async Task<T> GetAsync<T>(string requestUri, CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // The base address is set only while the client has none, and the client's own timeout is
        // turned off so that the linked token below is the only time limit.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A TimeoutSeconds of zero or less falls back to 30 seconds, and the linked source also
        // cancels when the caller's token does.
        timeoutCancellation.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));

        using var response = await httpClient.GetAsync(requestUri, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await Infrastructure.Platform.PlatformApiErrorReader.ReadErrorMessageAsync(
                    response,
                    JsonOptions,
                    timeoutCancellation.Token
                ).ConfigureAwait(false));
        }

        return await response.Content.ReadFromJsonAsync<T>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
    }
}
