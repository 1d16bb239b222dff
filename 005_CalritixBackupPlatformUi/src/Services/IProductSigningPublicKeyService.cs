/*
 * Declares one call that fetches a product's public signing key as PEM text, looked up by product
 * code.
 */
namespace Calritix.Backup.Platform.Ui.Services;

public interface IProductSigningPublicKeyService
{
    Task<string> GetPublicKeyPemAsync(
        string productCode,
        CancellationToken cancellationToken = default);
}
