using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calritix.Backup.Application.Sms;

namespace Calritix.Backup.Infrastructure.Sms;

/// <summary>
/// Posts one SMS text to many numbers in a single VatanSMS "1toN" request. The API key travels in
/// the JSON body, as in the key check of the platform console (api/v1/user/information).
/// </summary>
public sealed class VatanSmsClient(HttpClient httpClient) : ISmsSender
{
    private const string SendEndpoint = "https://api2.vatansms.net/api/v1/1toN";

    /// <summary>
    /// Relaxed escaping keeps Turkish letters unescaped in the body, as in the WhatsApp client.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public async Task SendAsync(
        string apiKey,
        string senderName,
        IReadOnlyList<string> phoneNumbers,
        string message,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(senderName);
        ArgumentException.ThrowIfNullOrWhiteSpace(message);
        ArgumentNullException.ThrowIfNull(phoneNumbers);

        // As in the WhatsApp client, an empty list sends nothing.
        if (phoneNumbers.Count == 0)
        {
            return;
        }

        // The notices carry Turkish letters, so the message goes as "turkce" (not "normal") and as
        // an information message ("bilgi"), not a commercial one. Numbers are sent as given.
        var request = new VatanSmsRequest(
            ApiKey: apiKey,
            Sender: senderName,
            MessageType: "turkce",
            Message: message,
            MessageContentType: "bilgi",
            Phones: phoneNumbers);
        var json = JsonSerializer.Serialize(request, SerializerOptions);

        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, SendEndpoint)
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json")
        };

        using var response = await httpClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check so that a failure carries the server's reply.
        var responseDetail = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                $"VatanSMS SMS gönderimi başarısız (HTTP {(int)response.StatusCode}): {responseDetail}");
        }
    }

    private sealed record VatanSmsRequest(
        [property: JsonPropertyName("api_key")] string ApiKey,
        [property: JsonPropertyName("sender")] string Sender,
        [property: JsonPropertyName("message_type")] string MessageType,
        [property: JsonPropertyName("message")] string Message,
        [property: JsonPropertyName("message_content_type")] string MessageContentType,
        [property: JsonPropertyName("phones")] IReadOnlyList<string> Phones);
}
