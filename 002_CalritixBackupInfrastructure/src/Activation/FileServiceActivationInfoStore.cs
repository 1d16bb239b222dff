using System.Text.Json;

using Calritix.Platform.ActivationClient;

using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Activation;

/// <summary>
/// Reads the activation record the service keeps as one JSON file. A missing or unreadable file
/// reads as "not activated" (null), never as an exception.
/// </summary>
public sealed class FileServiceActivationInfoStore : IServiceActivationInfoStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly FileServiceActivationInfoStoreOptions options;

    public FileServiceActivationInfoStore(IOptions<FileServiceActivationInfoStoreOptions> options)
    {
        this.options = options.Value;
    }

    public ServiceActivationInfo? TryRead()
    {
        try
        {
            if (!File.Exists(options.FilePath))
            {
                return null;
            }

            // A stored JSON literal null also yields null here.
            return JsonSerializer.Deserialize<ServiceActivationInfo>(File.ReadAllText(options.FilePath), JsonOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }
}
