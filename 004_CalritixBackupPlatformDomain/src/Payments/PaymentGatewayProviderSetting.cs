/*
 * Holds configuration for one online payment provider: a code, a display name, an enabled flag and
 * a string-to-string parameter map. Create and Update both copy the caller's parameters through
 * NormalizeParameters into a new dictionary that the entity owns, and Parameters exposes that
 * dictionary read-only. Code is set only at creation.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Payments;

public sealed class PaymentGatewayProviderSetting : Entity<PaymentGatewayProviderSettingId>
{
    /// <summary>
    /// Update replaces this field as a whole and never mutates it in place, so a Parameters view
    /// read earlier keeps the old values.
    /// </summary>
    private Dictionary<string, string> parameters = [];

    public string Code { get; private set; } = string.Empty;

    public string DisplayName { get; private set; } = string.Empty;

    private PaymentGatewayProviderSetting() { }

    private PaymentGatewayProviderSetting(
        PaymentGatewayProviderSettingId id,
        string code,
        string displayName,
        bool isEnabled,
        Dictionary<string, string> parameters)
        : base(id)
    {
        Code = code;
        DisplayName = displayName;
        IsEnabled = isEnabled;
        this.parameters = parameters;
    }

    public bool IsEnabled { get; private set; }

    public IReadOnlyDictionary<string, string> Parameters => parameters;

    public static PaymentGatewayProviderSetting Create(
        string code, string displayName, bool isEnabled, IReadOnlyDictionary<string, string>? parameters) =>
        new(
            PaymentGatewayProviderSettingId.New(),
            Guard.NotEmpty(code, nameof(code)),
            Guard.NotEmpty(displayName, nameof(displayName)),
            isEnabled,
            NormalizeParameters(parameters));

    /// <summary>
    /// The name and parameters are checked before anything is assigned, so if either check throws,
    /// the entity is unchanged.
    /// </summary>
    public void Update(string displayName, bool isEnabled, IReadOnlyDictionary<string, string>? parameters)
    {
        var validDisplayName = Guard.NotEmpty(displayName, nameof(displayName));
        var validParameters = NormalizeParameters(parameters);
        DisplayName = validDisplayName;
        IsEnabled = isEnabled;
        this.parameters = validParameters;
    }

    /// <summary>
    /// Null input yields an empty map. Each key passes through Guard.NotEmpty and null values
    /// become empty strings, so {"apiKey": null} becomes {"apiKey": ""}.
    /// </summary>
    private static Dictionary<string, string> NormalizeParameters(IReadOnlyDictionary<string, string>? parameters)
    {
        var normalized = new Dictionary<string, string>();
        if (parameters is null)
        {
            return normalized;
        }

        foreach (var kvp in parameters)
        {
            var key = Guard.NotEmpty(kvp.Key, "Parameter key");
            normalized[key] = kvp.Value ?? string.Empty;
        }

        return normalized;
    }
}
