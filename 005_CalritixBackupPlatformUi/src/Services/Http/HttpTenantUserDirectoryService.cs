/*
 * Wraps the platform API's tenant-user endpoints for the UI: listing users, switching a user's
 * active status, and updating name, email and admin role. Each public method first calls
 * PrepareClient, which sets up the shared HttpClient on first use and returns a linked
 * cancellation source that carries the per-call timeout. Any non-success status becomes an
 * InvalidOperationException, with its message read by PlatformApiErrorReader. Private records
 * define the JSON sent and received, and ToRow maps responses to UI rows.
 */
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;
using System.Net.Http.Json;
using System.Text.Json;

namespace Calritix.Backup.Platform.Ui.Services.Http;

/// <summary>
/// Tenant kullanıcı listesi ve üye durum/rol değişiklikleri GET/POST/PUT /api/tenant-users üzerinden.
/// </summary>
public sealed class HttpTenantUserDirectoryService : ITenantUserDirectoryService
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading for every body, response and
    /// error read here.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly IOptions<PlatformApiOptions> optionsAccessor;

    public HttpTenantUserDirectoryService(HttpClient httpClient, IOptions<PlatformApiOptions> options)
    {
        this.httpClient = httpClient;
        optionsAccessor = options;
    }

    public async Task<IReadOnlyList<TenantUserRow>> ListAsync(CancellationToken cancellationToken = default)
    {
        // The using keeps the linked source and its timer alive through the request and body read,
        // then releases them.
        using var timeoutCancellation = PrepareClient(cancellationToken);
        using var response = await httpClient.GetAsync("/api/tenant-users", timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));

        var items = await response.Content.ReadFromJsonAsync<List<TenantUserResponse>>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false)
            ?? [];
        return items.Select(ToRow).ToList();
    }

    public async Task ChangeStatusAsync(Guid userId, bool isActive, string? reason, string? note, Guid changedByPlatformUserId, Guid? subscriptionId = null, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new ChangeTenantUserStatusRequestBody(isActive, reason, note, changedByPlatformUserId, subscriptionId);
        // The reply body is not read, so success is judged by the status code alone.
        using var response = await httpClient.PostAsJsonAsync($"/api/tenant-users/{userId}/status", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
    }

    public async Task<string?> ChangeRoleAsync(Guid userId, string fullName, string email, bool isTenantAdmin, uint version, Guid changedByPlatformUserId, CancellationToken cancellationToken = default)
    {
        using var timeoutCancellation = PrepareClient(cancellationToken);
        var body = new UpdateTenantUserRequestBody(fullName, email, isTenantAdmin, version, changedByPlatformUserId);
        // The version the caller last read goes back with the update, and a rejected update
        // surfaces as the exception below.
        using var response = await httpClient.PutAsJsonAsync($"/api/tenant-users/{userId}", body, JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await ReadErrorAsync(response, timeoutCancellation.Token).ConfigureAwait(false));
        var result = await response.Content.ReadFromJsonAsync<TenantUserUpdateResultResponse>(JsonOptions, timeoutCancellation.Token).ConfigureAwait(false);
        // Null when the body is null or names no one; otherwise it is the full name of the other
        // admin the server reports as demoted.
        return result?.DemotedOtherAdminFullName;
    }

    private CancellationTokenSource PrepareClient(CancellationToken cancellationToken)
    {
        var options = optionsAccessor.Value;
        // This is checked on every call, so a missing setting fails before any request is sent.
        if (options.BaseAddress is null)
            throw new InvalidOperationException("Platform API adresi ayarlanmadı.");

        // Only the first call sets the address. The HttpClient timeout is turned off so that the
        // cancellation source below alone limits each call.
        if (httpClient.BaseAddress is null)
        {
            httpClient.BaseAddress = options.BaseAddress;
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
        }

        var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Unless TimeoutSeconds is above zero, 30 seconds is used: 0 gives 30 seconds and 10 gives
        // 10. The caller's token can still cancel earlier.
        cancellationSource.CancelAfter(TimeSpan.FromSeconds(options.TimeoutSeconds is > 0 ? options.TimeoutSeconds : 30));
        return cancellationSource;
    }

    private static Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        => PlatformApiErrorReader.ReadErrorMessageAsync(response, JsonOptions, cancellationToken);

    /// <summary>
    /// Guids become strings for the UI row, and the other fields are copied unchanged.
    /// </summary>
    private static TenantUserRow ToRow(TenantUserResponse u) => new()
    {
        UserId = u.Id.ToString(),
        TenantId = u.TenantId.ToString(),
        TenantTitle = u.TenantTitle,
        FullName = u.FullName,
        Email = u.Email,
        Phone = u.Phone,
        IsTenantAdmin = u.IsTenantAdmin,
        IsActive = u.IsActive,
        RegisteredAtUtc = u.RegisteredAtUtc,
        Version = u.Version
    };

    private sealed record TenantUserResponse(
        Guid Id, Guid TenantId, string? TenantTitle, string? FullName,
        string Email, string? Phone, bool IsTenantAdmin, bool IsActive,
        DateTimeOffset RegisteredAtUtc, uint Version);

    private sealed record ChangeTenantUserStatusRequestBody(
        bool IsActive, string? Reason, string? Note, Guid ChangedByPlatformUserId, Guid? SubscriptionId = null);

    private sealed record UpdateTenantUserRequestBody(
        string FullName, string? Email, bool IsTenantAdmin, uint Version, Guid ChangedByPlatformUserId);

    /// <summary>
    /// The updated user is carried here, but ChangeRoleAsync returns only the demoted admin's name.
    /// </summary>
    private sealed record TenantUserUpdateResultResponse(
        TenantUserResponse User, string? DemotedOtherAdminFullName);
}
