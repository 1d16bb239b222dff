/*
 * Lists tenant machines, changes whether one is active, and deletes one through the platform HTTP
 * API, turning list responses into UI rows. Each public method first calls PrepareClient, which
 * gives the shared client its base address on first use and returns a linked cancellation source
 * that fires after the configured timeout. Each method then sends its request and turns any
 * non-success status into an InvalidOperationException whose message is read from the error body.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public sealed class HttpTenantMachineDirectoryService : ITenantMachineDirectoryService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading, and these same
    /// options are used for request bodies, list responses and error bodies.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpTenantMachineDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<TenantMachineRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        // Disposing the linked source when the method ends stops its timer and unlinks it from the
        // caller's token.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient
            .GetAsync("/api/tenant-machines", timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }

        var dto = await response.Content.ReadFromJsonAsync<List<TenantMachineResponse>>(
                JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);

        // A body of JSON null deserializes to null, which becomes an empty list here instead of an
        // exception.
        return (dto ?? [])
            .Select(ToRow)
            .ToList();
    }

    public async Task ChangeStatusAsync(
        Guid machineId,
        bool isActive,
        string reason,
        string? note,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new ChangeTenantMachineStatusRequestBody(
            isActive,
            reason,
            note,
            changedByPlatformUserId);

        using var response = await httpClient
            .PostAsJsonAsync($"/api/tenant-machines/{machineId}/status", body,
                JsonOptions, timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    public async Task DeleteAsync(
        Guid machineId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient
            .DeleteAsync(
                $"/api/tenant-machines/{machineId}?changedByPlatformUserId={changedByPlatformUserId}",
                timeoutCancellation.Token)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        }
    }

    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        // The configured address is checked on every call, even after the client has one, so a
        // missing setting fails before any request is sent.
        if (options.BaseAddress is null)
        {
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");
        }

        // Only a client with no address is configured here, so an address already on the client is
        // kept even if the options differ. The infinite client timeout leaves the per-call timer
        // below as the only time limit.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        }

        // Cancelling the caller's token also cancels this linked source, so either the caller or
        // the timer can stop the request.
        var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A TimeoutSeconds of 0 or -5 gives 30 seconds, and 10 gives 10 seconds.
        timeoutCancellation.CancelAfter(
            TimeSpan.FromSeconds(options.TimeoutSeconds > 0 ? options.TimeoutSeconds : 30));
        return timeoutCancellation;
    }

    private static Task<string> ReadErrorAsync(
        HttpResponseMessage response, CancellationToken cancellationToken)
        => PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Both Guids become strings for the row, and the other fields are copied unchanged.
    /// </summary>
    private static TenantMachineRow ToRow(TenantMachineResponse m) => new()
    {
        MachineId = m.Id.ToString(),
        TenantId = m.TenantId.ToString(),
        TenantTitle = m.TenantTitle,
        MachineName = m.MachineName,
        Fingerprint = m.Fingerprint,
        ResponsiblePersonName = m.ResponsiblePersonName,
        ResponsiblePersonContact = m.ResponsiblePersonContact,
        IsActive = m.IsActive,
        RegisteredAtUtc = m.RegisteredAtUtc,
        Version = m.Version
    };

    /// <summary>
    /// Shape of each item in the list response; a JSON null for a string property that is not
    /// marked nullable still deserializes as null.
    /// </summary>
    private sealed record TenantMachineResponse(
        Guid Id,
        Guid TenantId,
        string TenantTitle,
        string MachineName,
        string Fingerprint,
        string? ResponsiblePersonName,
        string? ResponsiblePersonContact,
        bool IsActive,
        DateTimeOffset RegisteredAtUtc,
        uint Version);

    private sealed record ChangeTenantMachineStatusRequestBody(
        bool IsActive,
        string? Reason,
        string? Note,
        Guid ChangedByPlatformUserId);
}
