namespace Calritix.Backup.Platform.Domain.Abstractions;

/// <summary>
/// TCMB resmi kur kaynağı.
/// Dönüş: para birimi kodu (ör. "USD") → TRY değeri.
/// </summary>
public interface ITcmbExchangeRateClient
{
    /// <summary>
    /// Keys are currency codes and values are the TRY amount for one unit. When asOfDate is null,
    /// the rates are taken without a date.
    /// </summary>
    Task<IReadOnlyDictionary<string, decimal>> FetchRatesToTryAsync(DateOnly? asOfDate = null, CancellationToken cancellationToken = default);
}
