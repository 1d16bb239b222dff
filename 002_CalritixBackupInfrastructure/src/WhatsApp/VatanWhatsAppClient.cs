/*
 * Sends one WhatsApp text to a list of phone numbers as a single JSON POST to a fixed bulk
 * endpoint, authenticated with an API key header. SendAsync checks its arguments, builds one
 * request record with the current send time and one message entry per number, serializes it, and
 * posts it. A non-success status throws with the response body and the sent JSON; success returns
 * a summary string with the same details.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calritix.Backup.Application.WhatsApp;

namespace Calritix.Backup.Infrastructure.WhatsApp;

public sealed class VatanWhatsAppClient(HttpClient httpClient) : IWhatsAppSender
{
    private const string SendEndpoint = "https://api2.vatansms.net/bulk/wp/nton";
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public async Task<string> SendAsync(
        string apiKey,
        string regId,
        IReadOnlyList<string> phoneNumbers,
        string message,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(regId);
        ArgumentException.ThrowIfNullOrWhiteSpace(message);
        ArgumentNullException.ThrowIfNull(phoneNumbers);

        // An empty list returns an empty string and makes no HTTP call.
        if (phoneNumbers.Count == 0)
        {
            return string.Empty;
        }

        var request = new VatanWhatsAppRequest(
            SendDate: DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
            Messages: phoneNumbers
                .Select(phone => new VatanWhatsAppMessage(
                    RegId: regId,
                    Target: phone.StartsWith('+') ? phone : $"+{phone}",
                    Message: message))
                .ToArray());
		var json = JsonSerializer.Serialize(request, SerializerOptions);

		using var httpRequest = new HttpRequestMessage(HttpMethod.Post, SendEndpoint)
		{
			Content = new StringContent(json, Encoding.UTF8, "application/json")
		};
		httpRequest.Headers.Add("X-Api-Key", apiKey);

		using var response = await httpClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
		// The body is read before the status check so that the exception can include it.
		var responseDetail = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

		if (!response.IsSuccessStatusCode)

		{
			throw new InvalidOperationException(
				$"VatanSMS WhatsApp gönderimi başarısız (HTTP {(int)response.StatusCode}): {responseDetail} | Gönderilen JSON: {json}");
			
		}
		// Includes the numeric code and its enum name, for example "HTTP 200 OK: ...".
		return $"HTTP {(int)response.StatusCode} {response.StatusCode}: {responseDetail} | Gönderilen JSON: {json}";
        
    }

    /// <summary>
    /// Private records whose attributes set the snake_case JSON field names.
    /// </summary>
    private sealed record VatanWhatsAppRequest(
        [property: JsonPropertyName("send_date")] string SendDate,
        [property: JsonPropertyName("messages")] IReadOnlyList<VatanWhatsAppMessage> Messages);

    private sealed record VatanWhatsAppMessage(
        [property: JsonPropertyName("reg_id")] string RegId,
        [property: JsonPropertyName("target")] string Target,
        [property: JsonPropertyName("message")] string Message);
}
