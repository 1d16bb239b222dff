/*
 * Requests a pairing code for a phone number, then polls the pairing service until it reports the
 * device connected, and shows progress through bindable properties. RequestCodeAsync resets the
 * state and sends the code request. On success it starts PollUntilConnectedAsync without awaiting
 * it and passes its cancellation token along. Both methods share pollCancellation, so a new
 * request or a call to CancelPolling stops any earlier loop. ApiKey must be set before a request,
 * and CanRequestCode depends on both Phone and IsBusy.
 */
using System.Net.Http;
using System.Net.Http.Json;

using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// Drives the in-app WhatsApp pairing flow using VatanSMS's API:
/// POST https://api2.vatansms.net/wp/login/code (requests a pairing code
/// and a registration id) followed by POST
/// https://api2.vatansms.net/wp/device/check (polled until the user has
/// completed the pairing on their phone).
///
/// Reuses the SMS API Key already entered in the Provizyon > SMS section;
/// the key is sent in the X-Api-Key header.
/// </summary>
public sealed class WhatsAppPairingViewModel : ViewModelBase
{
    private const string LoginCodeEndpoint = "https://api2.vatansms.net/wp/login/code";

    private const string DeviceCheckEndpoint = "https://api2.vatansms.net/wp/device/check";

    /// <summary>
    /// How often the pairing status is re-checked once a code has been
    /// issued - 3 seconds.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Cap on how many times the pairing status is checked before polling
    /// gives up and asks the user to try again.
    /// </summary>
    private const int MaxPollAttempts = 60;

    private string phone = string.Empty;

    private string code = string.Empty;

    private string regId = string.Empty;

    private string statusMessage = string.Empty;

    private bool isBusy;

    private bool isPaired;

    /// <summary>
    /// Belongs to the latest RequestCodeAsync call and is replaced on each request after the old
    /// one is cancelled, so an earlier poll loop stops at its next await.
    /// </summary>
    private CancellationTokenSource? pollCancellation;

    /// <summary>Set from Provizyon > SMS's API Key field before calling <see cref="RequestCodeAsync"/>.</summary>
    public string ApiKey { get; set; } = string.Empty;

    public string Phone
    {
        get => this.phone;
        set
        {
            if (this.SetProperty(ref this.phone, value))
            {
                // CanRequestCode is computed rather than stored, so its change has to be raised
                // whenever Phone or IsBusy changes.
                this.OnPropertyChanged(nameof(this.CanRequestCode));
            }
        }
    }

    public string Code
    {
        get => this.code;
        private set
        {
            if (this.SetProperty(ref this.code, value))
            {
                this.OnPropertyChanged(nameof(this.HasCode));
            }
        }
    }

    /// <summary>
    /// Recomputed and notified from the Code setter; it is false for an empty or whitespace code.
    /// </summary>
    public bool HasCode => !string.IsNullOrWhiteSpace(this.Code);

    public string RegId
    {
        get => this.regId;
        private set => this.SetProperty(ref this.regId, value);
    }

    public string StatusMessage
    {
        get => this.statusMessage;
        private set => this.SetProperty(ref this.statusMessage, value);
    }

    public bool IsBusy
    {
        get => this.isBusy;
        private set
        {
            if (this.SetProperty(ref this.isBusy, value))
            {
                this.OnPropertyChanged(nameof(this.CanRequestCode));
            }
        }
    }

    public bool IsPaired
    {
        get => this.isPaired;
        private set => this.SetProperty(ref this.isPaired, value);
    }

    public bool CanRequestCode => !this.IsBusy && !string.IsNullOrWhiteSpace(this.Phone);

    public async Task RequestCodeAsync()
    {
        if (string.IsNullOrWhiteSpace(this.ApiKey))
        {
            this.StatusMessage = "Önce Provizyon sekmesindeki SMS bölümüne bir API Key girin - WhatsApp eşleştirmesi de aynı anahtarı kullanıyor.";
            return;
        }

        if (string.IsNullOrWhiteSpace(this.Phone))
        {
            this.StatusMessage = "Önce bir telefon numarası girin.";
            return;
        }

        // The previous loop is cancelled before a fresh source is created, so a stale loop cannot
        // overwrite the status or pairing flags of the new attempt.
        this.pollCancellation?.Cancel();
        this.pollCancellation = new CancellationTokenSource();
        var cancellationToken = this.pollCancellation.Token;

        // Code and RegId are cleared first, so the old code stops showing while the new one is
        // being fetched.
        this.IsBusy = true;
        this.IsPaired = false;
        this.Code = string.Empty;
        this.RegId = string.Empty;
        this.StatusMessage = "Eşleştirme kodu isteniyor...";

        try
        {
            using var client = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, LoginCodeEndpoint);
            request.Headers.Add("X-Api-Key", this.ApiKey);
            // Phone is trimmed before sending, and the poll sends the same trimmed value, so both
            // calls refer to one number.
            request.Content = JsonContent.Create(new LoginCodeRequest(this.Phone.Trim()));

            // ConfigureAwait(true) resumes on the captured context, so the property setters below
            // raise change notifications on the caller's context.
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(true);

            // On an error status, the numeric code and the raw body are both shown; for example, a
            // 401 reply appears as "(HTTP 401)" followed by the body text.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(true);
                this.StatusMessage = $"Kod alınamadı (HTTP {(int)response.StatusCode}): {body}";
                return;
            }

            var parsed = await response.Content
                .ReadFromJsonAsync<LoginCodeResponse>(cancellationToken)
                .ConfigureAwait(true);

            // A missing data object or an empty registration id stops here, because polling needs
            // RegId to identify the pairing.
            if (parsed?.Data is null || string.IsNullOrWhiteSpace(parsed.Data.RegId))
            {
                this.StatusMessage = "Kod alındı ama yanıt beklenmeyen bir şekildeydi - VatanSMS API şeması değişmiş olabilir.";
                return;
            }

            this.Code = parsed.Data.Code;
            this.RegId = parsed.Data.RegId;
            this.StatusMessage = "Kod alındı - telefonunda WhatsApp > Bağlı Cihazlar > Cihaz Bağla > Telefon numarasıyla bağla'ya gidip kodu gir.";

            // The poll runs on after this method returns, so the finally block clears IsBusy while
            // polling continues; the user can then request again, which cancels this loop.
            _ = this.PollUntilConnectedAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancelled by a newer request or by CancelPolling - leave the
            // status line alone.
        }
        catch (Exception ex)
        {
            this.StatusMessage = "Kod alınamadı: " + ex.Message;
        }
        finally
        {
            // Runs on every path out of the try, including the early returns and failures, so
            // CanRequestCode turns true again whenever Phone is filled.
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Polls device/check every 3 seconds until the server confirms the
    /// pairing (is_connect = true) or MaxPollAttempts is reached.
    /// </summary>
    private async Task PollUntilConnectedAsync(CancellationToken cancellationToken)
    {
        // Each iteration waits before it checks, so the first check comes about 3 seconds after
        // the code arrives. At 60 attempts and 3 seconds each, at least 180 seconds pass before
        // the timeout message, plus request time.
        for (var attempt = 1; attempt <= MaxPollAttempts && !cancellationToken.IsCancellationRequested; attempt++)
        {
            try
            {
                await Task.Delay(PollInterval, cancellationToken).ConfigureAwait(true);

                using var client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Post, DeviceCheckEndpoint);
                // RegId and Phone are read from the properties on each attempt; a newer request
                // clears them only after cancelling this loop.
                request.Headers.Add("X-Api-Key", this.ApiKey);
                request.Content = JsonContent.Create(new DeviceCheckRequest(this.RegId, this.Phone.Trim()));

                using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(true);

                // A non-success status or an is_connect of false counts as not yet paired and
                // falls through to the waiting message.
                if (response.IsSuccessStatusCode)
                {
                    var parsed = await response.Content
                        .ReadFromJsonAsync<DeviceCheckResponse>(cancellationToken)
                        .ConfigureAwait(true);

                    if (parsed?.Data?.IsConnect == true)
                    {
                        this.IsPaired = true;
                        this.StatusMessage = "Eşleşme tamamlandı.";
                        return;
                    }
                }

                // For example, the fifth unsuccessful check shows attempt 5 of 60.
                this.StatusMessage = $"Eşleşme bekleniyor... (deneme {attempt}/{MaxPollAttempts})";
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns directly and skips the timeout message below, so the status
                // set by a newer request stays in place.
                return;
            }
            catch (Exception ex)
            {
                // A transient poll failure shouldn't kill the whole loop -
                // report it and keep trying until the cap is reached.
                this.StatusMessage = "Kontrol sırasında hata: " + ex.Message;
            }
        }

        // Reached when the attempts run out, or when cancellation is seen at the loop condition
        // without an exception.
        if (!this.IsPaired)
        {
            this.StatusMessage = "Eşleşme süresi doldu - 'Kod İste' ile yeniden deneyebilirsiniz.";
        }
    }

    /// <summary>Stops an in-flight poll loop.</summary>
    public void CancelPolling() => this.pollCancellation?.Cancel();

    /// <summary>
    /// These records map properties to the service's JSON names. The login response reads regId,
    /// while the device check request sends reg_id.
    /// </summary>
    private sealed record LoginCodeRequest(
        [property: System.Text.Json.Serialization.JsonPropertyName("phone")] string Phone);

    private sealed record LoginCodeResponse(
        [property: System.Text.Json.Serialization.JsonPropertyName("data")] LoginCodeData? Data,
        [property: System.Text.Json.Serialization.JsonPropertyName("status")] int Status);

    private sealed record LoginCodeData(
        [property: System.Text.Json.Serialization.JsonPropertyName("code")] string Code,
        [property: System.Text.Json.Serialization.JsonPropertyName("regId")] string RegId);

    private sealed record DeviceCheckRequest(
        [property: System.Text.Json.Serialization.JsonPropertyName("reg_id")] string RegId,
        [property: System.Text.Json.Serialization.JsonPropertyName("phone")] string Phone);

    private sealed record DeviceCheckResponse(
        [property: System.Text.Json.Serialization.JsonPropertyName("data")] DeviceCheckData? Data,
        [property: System.Text.Json.Serialization.JsonPropertyName("status")] int Status);

    private sealed record DeviceCheckData(
        [property: System.Text.Json.Serialization.JsonPropertyName("is_connect")] bool IsConnect,
        [property: System.Text.Json.Serialization.JsonPropertyName("message")] string Message);
}
