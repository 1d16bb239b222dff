using System.Net.Http.Json;
using System.Text.Json;

using Calritix.Backup.Application.Platform;

namespace Calritix.Backup.Infrastructure.Platform;

/// <summary>
/// Turns a refused platform API response into the message shown to the user: the body's Message,
/// else its Detail, else the status code with its reason phrase.
/// </summary>
public static class PlatformApiErrorReader
{
    public static async Task<string> ReadErrorMessageAsync(
        HttpResponseMessage response,
        JsonSerializerOptions jsonOptions,
        CancellationToken cancellationToken = default)
    {
        var (_, message) = await ReadErrorAsync(response, jsonOptions, cancellationToken).ConfigureAwait(false);
        return message;
    }

    /// <summary>
    /// Reads the body once and returns the parsed error (null when the body is empty or not JSON)
    /// together with the message, for callers that also look at the error code.
    /// </summary>
    internal static async Task<(PlatformErrorResponse? Error, string Message)> ReadErrorAsync(
        HttpResponseMessage response,
        JsonSerializerOptions jsonOptions,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(response);

        var fallbackMessage = $"Platform API isteği reddetti: {(int)response.StatusCode} {response.ReasonPhrase}";
        // Skips parsing only when the length is known to be zero; an unknown length (null) still
        // attempts to read JSON.
        if (response.Content.Headers.ContentLength == 0)
        {
            return (null, fallbackMessage);
        }

        PlatformErrorResponse? error;
        try
        {
            error = await response.Content.ReadFromJsonAsync<PlatformErrorResponse>(jsonOptions, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (JsonException)
        {
            return (null, fallbackMessage);
        }

        // Message is preferred over Detail; blank values of either count as absent.
        if (!string.IsNullOrWhiteSpace(error?.Message))
        {
            return (error, error.Message);
        }

        return (error, string.IsNullOrWhiteSpace(error?.Detail) ? fallbackMessage : error.Detail);
    }
}
