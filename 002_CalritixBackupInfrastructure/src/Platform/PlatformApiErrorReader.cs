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
        var fallbackMessage = $"Platform API isteği reddetti: {(int)response.StatusCode} {response.ReasonPhrase}";
        // Skips parsing only when the length is known to be zero; an unknown length (null) still
        // attempts to read JSON.
        if (response.Content.Headers.ContentLength == 0)
        {
            return fallbackMessage;
        }

        PlatformErrorResponse? error;
        try
        {
            error = await response.Content.ReadFromJsonAsync<PlatformErrorResponse>(jsonOptions, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (JsonException)
        {
            return fallbackMessage;
        }

        // Message is preferred over Detail; blank values of either count as absent.
        if (!string.IsNullOrWhiteSpace(error?.Message))
        {
            return error.Message;
        }

        return string.IsNullOrWhiteSpace(error?.Detail)
            ? fallbackMessage
            : error.Detail;
    }
}
