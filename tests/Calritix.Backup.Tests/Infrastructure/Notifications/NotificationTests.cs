/*
 * Resolves the notification services from a service collection built for each test. Provisioning
 * comes from an encrypted settings file and the activated user's address from an activation
 * record. The real email sender delivers to the local SMTP sink, and the SMS and WhatsApp HTTP
 * clients are routed to a recording message handler. Each test triggers a notification, then
 * checks the recorded gateway requests, the warnings kept by the logging sink, or the .eml files
 * the sink wrote for this test's unique recipient. Dispose releases the container and the
 * temporary folder.
 */
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Sms;
using Calritix.Backup.Application.WhatsApp;
using Calritix.Backup.Infrastructure.Activation;
using Calritix.Backup.Infrastructure.Provisioning;
using Calritix.Backup.Infrastructure.Sms;
using Calritix.Backup.Infrastructure.WhatsApp;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Shared;
using Calritix.Platform.ActivationClient;
using Calritix.Platform.Common.Email;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MimeKit;

namespace Calritix.Backup.Tests.Infrastructure.Notifications;

/// <summary>
/// The notification services wired as 002's DI file wires them (lines 76-98 and 149), with the real
/// MailKit sender against the SMTP sink on 127.0.0.1 and the Vatan clients answered by a stand-in
/// gateway handler. Provisioning comes from a provisioning file, the activated user from the
/// activation record.
/// </summary>
public sealed class NotificationTests : IDisposable
{
    /// <summary>
    /// Written as the brand logo file, and compared byte for byte with the decoded inline image
    /// part of the email.
    /// </summary>
    private static readonly byte[] LogoBytes = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3];

    private readonly TempFolder folder = new();
    private readonly Gateway gateway = new();
    private readonly LogSink logs = new();
    private readonly ServiceProvider services;
    /// <summary>
    /// A fresh GUID makes the address unique, so Received picks out only this test's mail from the
    /// sink's shared folder.
    /// </summary>
    private readonly string recipient = $"admin-{Guid.NewGuid():N}@calritix.test";

    public NotificationTests()
    {
        var collection = new ServiceCollection();
        collection.AddLogging(builder => builder.AddProvider(logs));
        // A random 32-byte key encrypts the provisioning file, and the reader is given the same
        // key to decrypt it.
        var masterKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        var provisioningFile = folder.File(ProvisioningFileFormat.FileName, ProvisioningFileFormat.Encrypt($$$"""
            {"email":{"enabled":true,"smtpHost":"{{{TestServers.Host}}}","smtpPort":{{{TestServers.SmtpPort}}},"useSsl":false,"username":"","password":"","from":"backup@calritix.test"},
             "sms":{"enabled":true,"apiKey":"sms-key","senderName":"CALRITIX"},
             "whatsApp":{"enabled":true,"phone":"905550000000","regId":"reg-1"}}
            """, masterKey));
        collection.AddSingleton<IProvisioningSettingsReader>(new ProvisioningSettingsReader(
            Options.Create(new ProvisioningSettingsReaderOptions { FilePath = provisioningFile, MasterKey = masterKey })));
        // The activation record names the test's recipient as the activated user; the crash notice
        // is expected to go to that address.
        collection.AddSingleton<IServiceActivationInfoStore>(new FileServiceActivationInfoStore(Options.Create(
            new FileServiceActivationInfoStoreOptions { FilePath = folder.File("service-activation.json", $$"""{"activatedUserEmail":"{{recipient}}"}""") })));
        collection.AddTransient<EmailBackupNotificationService>();
        collection.AddTransient<SmsBackupNotificationService>();
        collection.AddTransient<WhatsAppBackupNotificationService>();
        collection.AddTransient<IBackupNotificationService, CompositeBackupNotificationService>();
        collection.AddTransient<ICrashNotificationService, CrashNotificationService>();
        // Both typed clients use the same recording handler, so SMS and WhatsApp requests land in
        // one list in send order.
        collection.AddHttpClient<ISmsSender, VatanSmsClient>().ConfigurePrimaryHttpMessageHandler(() => gateway);
        collection.AddHttpClient<IWhatsAppSender, VatanWhatsAppClient>().ConfigurePrimaryHttpMessageHandler(() => gateway);
        collection.AddTransient<IEmailSender, MailKitEmailSender>();
        services = collection.BuildServiceProvider();
    }

    public void Dispose()
    {
        services.Dispose();
        folder.Dispose();
    }

    /// <summary>
    /// phones switches SMS and WhatsApp on or off together. The blank SMS recipient must be
    /// dropped, as the phones assertion in the first test expects two numbers.
    /// </summary>
    private BackupConfiguration Configuration(bool phones)
    {
        var configuration = new BackupConfiguration();
        configuration.Email.IsEnabled = true;
        configuration.Email.ProductDisplayName = "Chrono Test";
        configuration.Email.BrandLogoFilePath = folder.File("logo.png");
        File.WriteAllBytes(configuration.Email.BrandLogoFilePath, LogoBytes);
        configuration.Email.DefaultRecipients = [new EmailRecipient(recipient)];
        configuration.Sms.IsEnabled = phones;
        configuration.Sms.DefaultRecipients = ["5551112233", " ", "5554445566"];
        configuration.WhatsApp.IsEnabled = phones;
        configuration.WhatsApp.DefaultRecipients = ["905551112233"];
        return configuration;
    }

    /// <summary>
    /// A failed run with one failed target whose name contains angle brackets, so the HTML escaping
    /// of the email can be checked.
    /// </summary>
    private static BackupRunResult FailedRun() => new(
        "run-42", BackupRunStatus.Failed,
        new DateTimeOffset(2025, 1, 31, 14, 0, 0, TimeSpan.FromHours(3)),
        new DateTimeOffset(2025, 1, 31, 14, 5, 0, TimeSpan.FromHours(3)),
        [],
        [new BackupTargetResult("t1", "Yerel <disk>", StorageProviderKind.LocalFileSystem, BackupTargetStatus.Failed, "Disk dolu")],
        "Hedefe yazılamadı");

    /// <summary>The messages the SMTP sink stored for this test's unique recipient.</summary>
    private List<MimeMessage> Received()
    {
        // Scans the sink's folder on the raw text of each file, then loads and deletes every match
        // so that later calls never count it twice.
        var messages = new List<MimeMessage>();
        foreach (var path in Directory.GetFiles(TestServers.MailFolder, "*.eml"))
        {
            if (File.ReadAllText(path).Contains(recipient, StringComparison.Ordinal))
            {
                messages.Add(MimeMessage.Load(path));
                File.Delete(path);
            }
        }

        return messages;
    }

    [Fact]
    public async Task Backup_result_goes_by_sms_and_whatsapp_then_by_email_with_the_inline_logo()
    {
        await services.GetRequiredService<IBackupNotificationService>().NotifyBackupCompletedAsync(Configuration(phones: true), FailedRun());

        // Exactly one request must reach the SMS bulk endpoint, with the provisioned key and
        // sender name.
        var sms = gateway.Requests.Single(request => request.Uri == "https://api2.vatansms.net/api/v1/1toN").Body.RootElement;
        Assert.Equal("sms-key", sms.GetProperty("api_key").GetString());
        Assert.Equal("CALRITIX", sms.GetProperty("sender").GetString());
        // The blank entry is gone and the other numbers keep their order.
        Assert.Equal(["5551112233", "5554445566"], sms.GetProperty("phones").EnumerateArray().Select(phone => phone.GetString()));
        // The expected text combines the product name, the failure status and the run's end time
        // in day.month.year hour:minute form.
        var text = "Chrono Test: Yedekleme BAŞARISIZ. (31.01.2025 14:05)";
        Assert.Equal(text, sms.GetProperty("message").GetString());

        var whatsApp = gateway.Requests.Single(request => request.Uri == "https://api2.vatansms.net/bulk/wp/nton");
        // WhatsApp goes through the SMS section's VatanSMS key.
        Assert.Equal("sms-key", whatsApp.ApiKeyHeader);
        var entry = Assert.Single(whatsApp.Body.RootElement.GetProperty("messages").EnumerateArray());
        // The WhatsApp target gains a leading "+", the reg id comes from the provisioning file,
        // and the text matches the SMS.
        Assert.Equal(("reg-1", "+905551112233", text), (entry.GetProperty("reg_id").GetString(), entry.GetProperty("target").GetString(), entry.GetProperty("message").GetString()));

        var mail = Assert.Single(Received());
        Assert.Equal("Chrono Test - Yedekleme başarısız", mail.Subject);
        Assert.Equal("backup@calritix.test", mail.From.Mailboxes.Single().Address);
        // The target name is HTML-escaped in the body.
        Assert.Contains("Yerel &lt;disk&gt;", mail.HtmlBody);
        Assert.Contains("src=\"cid:calritix-chrono-backup-logo\"", mail.HtmlBody);
        // The logo travels as an inline part whose Content-Id matches the cid reference in the
        // HTML.
        var logo = Assert.Single(mail.BodyParts.OfType<MimePart>(), part => part.ContentId == "calritix-chrono-backup-logo");
        Assert.Equal("image/png", logo.ContentType.MimeType);
        using var logoContent = new MemoryStream();
        logo.Content.DecodeTo(logoContent);
        Assert.Equal(LogoBytes, logoContent.ToArray());
    }

    [Fact]
    public async Task WhatsApp_send_date_keeps_its_format_under_any_culture()
    {
        // A culture whose time separator is not ':' must not change the gateway's send_date.
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        // The culture is cloned because InvariantCulture itself is read-only.
        culture.DateTimeFormat.TimeSeparator = ".";
        var previous = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = culture;
        try
        {
            await services.GetRequiredService<IWhatsAppSender>().SendAsync("wp-key", "reg-1", ["905551112233"], "deneme");
        }
        finally
        {
            // The previous culture is restored in finally so later code on this thread isn't
            // affected.
            CultureInfo.CurrentCulture = previous;
        }

        var sendDate = Assert.Single(gateway.Requests).Body.RootElement.GetProperty("send_date").GetString()!;
        // ParseExact with ':' separators fails if the culture leaked into send_date. The parsed
        // time must fall within the last minute.
        var parsed = DateTimeOffset.ParseExact(sendDate, "yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        Assert.InRange(DateTimeOffset.Now - parsed, TimeSpan.Zero, TimeSpan.FromMinutes(1));
    }

    [Fact]
    public async Task Configuration_change_email_reaches_the_smtp_server()
    {
        var notice = new ConfigurationChangeNotice(ConfigurationEntityKind.BackupJob, ConfigurationChangeKind.Updated, "Gece işi",
            [new ConfigurationFieldChange("Zamanlama", "0 2 * * *", "0 3 * * *")]);

        await services.GetRequiredService<IBackupNotificationService>().NotifyConfigurationChangedAsync(Configuration(phones: false), notice);

        // With phones off, no gateway request is made at all.
        Assert.Empty(gateway.Requests);
        var mail = Assert.Single(Received());
        Assert.Equal("Chrono Test - Yedekleme İşi Değiştirildi: Gece işi", mail.Subject);
        Assert.Contains("0 3 * * *", mail.HtmlBody);
        Assert.Contains("src=\"cid:calritix-chrono-backup-logo\"", mail.HtmlBody);
        Assert.Contains(mail.BodyParts, part => part.ContentId == "calritix-chrono-backup-logo");
    }

    [Fact]
    public async Task Crash_email_goes_to_the_activated_user()
    {
        await services.GetRequiredService<ICrashNotificationService>()
            .NotifyCrashAsync("Calritix Backup Service", new InvalidOperationException("beklenmedik durum"));

        var mail = Assert.Single(Received());
        // No configuration is passed, yet the mail reaches the activated user from the activation
        // record.
        Assert.Equal(recipient, mail.To.Mailboxes.Single().Address);
        Assert.EndsWith("Calritix Backup Service beklenmeyen şekilde çöktü", mail.Subject);
        Assert.Contains("beklenmedik durum", mail.TextBody);
    }

    [Fact]
    public async Task Gateway_errors_are_logged_and_the_email_still_goes()
    {
        // Every gateway request now gets HTTP 400.
        gateway.Status = HttpStatusCode.BadRequest;

        await services.GetRequiredService<IBackupNotificationService>().NotifyBackupCompletedAsync(Configuration(phones: true), FailedRun());

        // Both requests are still attempted, each failure is logged as one warning in
        // SMS-then-WhatsApp order, and the email is still sent.
        Assert.Equal(2, gateway.Requests.Count);
        Assert.Equal(["SMS bildirimi gönderilemedi.", "WhatsApp bildirimi gönderilemedi."],
            logs.Warnings.Select(warning => warning.Message));
        Assert.All(logs.Warnings, warning => Assert.Contains("HTTP 400", warning.Exception!.Message));
        Assert.Single(Received());
    }

    [Fact]
    public async Task No_email_when_the_options_turn_that_notice_off()
    {
        var configuration = Configuration(phones: false);
        // Turning off both flags must stop both the failure email and the configuration-change
        // email.
        configuration.Email.NotifyOnFailure = false;
        configuration.Email.NotifyOnConfigurationChange = false;
        var notifications = services.GetRequiredService<IBackupNotificationService>();

        await notifications.NotifyBackupCompletedAsync(configuration, FailedRun());
        await notifications.NotifyConfigurationChangedAsync(configuration,
            new ConfigurationChangeNotice(ConfigurationEntityKind.FileSource, ConfigurationChangeKind.Created, "Belgeler", []));

        Assert.Empty(Received());
    }

    private sealed record GatewayRequest(string Uri, string? ApiKeyHeader, JsonDocument Body);

    /// <summary>Answers the Vatan gateways: records each request and replies with Status.</summary>
    private sealed class Gateway : HttpMessageHandler
    {
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;

        public List<GatewayRequest> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var body = await request.Content!.ReadAsStringAsync(cancellationToken);
            Requests.Add(new GatewayRequest(request.RequestUri!.ToString(),
                request.Headers.TryGetValues("X-Api-Key", out var keys) ? keys.Single() : null, JsonDocument.Parse(body)));
            return new HttpResponseMessage(Status) { Content = new StringContent("{\"status\":\"ok\"}") };
        }
    }

    private sealed record LogEntry(string Message, Exception? Exception);

    /// <summary>
    /// Serves the same logger for every category and reports every level as enabled, but keeps only
    /// warnings, with the formatted message and the exception.
    /// </summary>
    private sealed class LogSink : ILoggerProvider, ILogger
    {
        public List<LogEntry> Warnings { get; } = [];

        public ILogger CreateLogger(string categoryName) => this;

        /// <summary>
        /// Scopes are ignored; returning null is allowed.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (logLevel == LogLevel.Warning)
            {
                Warnings.Add(new LogEntry(formatter(state, exception), exception));
            }
        }

        public void Dispose()
        {
        }
    }
}
