using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Gateway provider parametre editöründeki tek satır. <c>Key</c> provider parametresinin
/// adı; <c>Value</c> platform yöneticisinin girdiği raw metin.
/// </summary>
public sealed class PaymentGatewayParameterRow : ViewModelBase
{
    /// <summary>
    /// Matched case-insensitively as substrings of Key, so "ApiKey" counts, and so does any name
    /// merely containing one, like "keyboard".
    /// </summary>
    private static readonly string[] SensitiveKeyMarkers =
    [
        "key", "salt", "password", "pwd", "secret", "token", "sifre", "şifre",
    ];

    private string key = string.Empty;
    private string value = string.Empty;

    public string Key
    {
        get => this.key;
        set
        {
            if (this.SetProperty(ref this.key, value))
            {
                // IsSensitive and DisplayValue both derive from Key, so bindings must be told they
                // changed too.
                this.OnPropertyChanged(nameof(this.IsSensitive));
                this.OnPropertyChanged(nameof(this.DisplayValue));
            }
        }
    }

    public string Value
    {
        get => this.value;
        set
        {
            if (this.SetProperty(ref this.value, value))
            {
                // The mask has a fixed length, so it hides how long the secret is; an empty value
                // still shows as empty.
                this.OnPropertyChanged(nameof(this.DisplayValue));
            }
        }
    }

    /// <summary>
    /// Anahtar adı bir sır/şifre/anahtar (secret/key/password/token/salt…) mı?
    /// Buna göre değer masked gösterilir.
    /// </summary>
    public bool IsSensitive => SensitiveKeyMarkers.Any(
        marker => this.Key.Contains(marker, StringComparison.OrdinalIgnoreCase));

    /// <summary>Grid'deki sütun cell placeholder'ı — <see cref="IsSensitive"/> durumunda <c>Value</c> masked edilir.</summary>
    public string DisplayValue => this.IsSensitive && this.Value.Length > 0 ? "••••••••" : this.Value;
}
