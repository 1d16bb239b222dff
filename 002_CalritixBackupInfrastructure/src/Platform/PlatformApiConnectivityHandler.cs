namespace Calritix.Backup.Infrastructure.Platform;

/// <summary>
/// Turns a platform API that cannot be reached (no route, refused connection, TLS or DNS failure)
/// into an InvalidOperationException with a readable message, the one exception type the callers
/// of the platform clients catch. Responses, refusals included, pass through unchanged.
/// </summary>
public sealed class PlatformApiConnectivityHandler : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException exception)
        {
            var address = request.RequestUri?.GetLeftPart(UriPartial.Authority) ?? "(adres yok)";
            throw new InvalidOperationException(
                $"Platform API'ye ulaşılamadı ({address}): {exception.Message}",
                exception);
        }
    }
}
