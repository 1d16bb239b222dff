/*
 * Exercises the platform API clients against an in-memory HttpMessageHandler that answers by path
 * or query and records every request with its body. Each client gets an HttpClient whose outer
 * handler is the connectivity handler, so the tests run through the same pipeline the clients use.
 * They cover sign-in feeding a session store that the bearer-token handler reads, refusal and
 * conflict replies turned into exceptions, health and first-admin bootstrap calls, the
 * error-message reader on its own, and a sign-in service that checks users listed in its options.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Tests.Infrastructure.Platform;

public sealed class PlatformClientTests
{
    /// <summary>
    /// Only the path matters to the fake handler, which answers without any network, so this
    /// address is never connected to.
    /// </summary>
    private static readonly Uri BaseAddress = new("http://127.0.0.1:5010/");

    [Fact]
    public async Task Sign_in_stores_a_session_whose_token_the_authorized_client_carries()
    {
        // Only the sign-in path returns a session; any other path, such as the tenants call below,
        // gets an empty JSON array.
        var server = new FakePlatformApi(request => request.RequestUri!.AbsolutePath switch
        {
            "/api/auth/sign-in" => FakePlatformApi.Json(HttpStatusCode.OK,
                """{"userId":"6f1c2a8e-1d0b-4a53-9a0e-3c5d1b7e2f10","accessToken":"token-1","expiresAt":"2030-01-01T00:00:00Z","emailAddress":"admin@calritix.test","roles":["Admin"]}"""),
            _ => FakePlatformApi.Json(HttpStatusCode.OK, "[]"),
        });
        // The in-memory options store is set before the client is built and read again through
        // Current to form the tenants URI.
        var options = new InMemoryPlatformApiOptionsStore();
        options.Set(new PlatformApiOptions { BaseAddress = BaseAddress });
        var sessions = new InMemoryPlatformSessionStore();

        var authClient = new PlatformAuthClient(new HttpClient(Connectivity(server)), options);
        // The sign-in response is what gets stored; the bearer handler later reads its token from
        // this same session store.
        sessions.Set(await authClient.SignInAsync(new PlatformSignInRequest("admin@calritix.test", "Parola.1")));
        // The bearer handler wraps the connectivity handler, which wraps the fake, so the token is
        // added before the request is recorded.
        using var authorized = new HttpClient(new PlatformBearerTokenHandler(sessions) { InnerHandler = Connectivity(server) });
        await authorized.GetAsync(new Uri(options.Current.BaseAddress!, "/api/tenants"));

        // Requests[0] is the sign-in and Requests[1] the tenants call, in send order, because both
        // HttpClients share one fake.
        var (signIn, signInBody) = server.Requests[0];
        Assert.Equal(HttpMethod.Post, signIn.Method);
        // The sign-in request itself must go out without an Authorization header.
        Assert.Null(signIn.Headers.Authorization);
        using var body = JsonDocument.Parse(signInBody!);
        Assert.Equal("admin@calritix.test", body.RootElement.GetProperty("emailAddress").GetString());
        Assert.Equal("Parola.1", body.RootElement.GetProperty("password").GetString());
        // With only email and password given, the body still carries forceSignOutExistingSession,
        // set to false.
        Assert.False(body.RootElement.GetProperty("forceSignOutExistingSession").GetBoolean());
        // The role string in the response ends up as the enum value on the stored session.
        Assert.Equal([PlatformUserRole.Admin], sessions.Current!.Roles);
        Assert.Equal("Bearer token-1", server.Requests[1].Request.Headers.Authorization?.ToString());
    }

    [Fact]
    public async Task Sign_in_refusals_become_the_exceptions_the_console_catches()
    {
        // The query string picks the reply: a sign-in path whose query contains busy gets a 409
        // with a concurrent-session code and expiry, anything else a 401 whose message is empty
        // and whose detail holds the text.
        var server = new FakePlatformApi(request => request.RequestUri!.Query.Contains("busy")
            ? FakePlatformApi.Json(HttpStatusCode.Conflict,
                """{"message":"Oturum açık","detail":"","code":"CONCURRENT_SESSION_ACTIVE","conflictingSessionExpiresAtUtc":"2030-01-01T10:00:00+00:00"}""")
            : FakePlatformApi.Json(HttpStatusCode.Unauthorized, """{"message":"","detail":"Parola hatalı."}"""));
        // Local factory so each case can set its own SignInPath, which is how the query above
        // reaches the fake.
        PlatformAuthClient Client(string signInPath) => new(
            new HttpClient(Connectivity(server)),
            Options.Create(new PlatformApiOptions { BaseAddress = BaseAddress, SignInPath = signInPath }));

        var conflict = await Assert.ThrowsAsync<PlatformConcurrentSessionException>(
            () => Client("/api/auth/sign-in?busy").SignInAsync(new PlatformSignInRequest("a@calritix.test", "x")));
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(
            () => Client("/api/auth/sign-in").SignInAsync(new PlatformSignInRequest("a@calritix.test", "x")));
        // Here a real SocketsHttpHandler is aimed at a loopback port nothing listens on, and the
        // connection failure must surface as InvalidOperationException with the message checked
        // below.
        var unreachable = await Assert.ThrowsAsync<InvalidOperationException>(() => new PlatformAuthClient(
                new HttpClient(new PlatformApiConnectivityHandler { InnerHandler = new SocketsHttpHandler() }),
                Options.Create(new PlatformApiOptions { BaseAddress = new Uri($"http://127.0.0.1:{ClosedPort()}/") }))
            .SignInAsync(new PlatformSignInRequest("a@calritix.test", "x")));

        // The expiry comes from the conflictingSessionExpiresAtUtc field of the 409 body.
        Assert.Equal(new DateTimeOffset(2030, 1, 1, 10, 0, 0, TimeSpan.Zero), conflict.ActiveSessionExpiresAtUtc);
        // The 401 body has an empty message, so the exception text falls back to detail.
        Assert.Equal("Parola hatalı.", refused.Message);
        Assert.StartsWith("Platform API'ye ulaşılamadı", unreachable.Message);
    }

    [Fact]
    public async Task Health_check_and_first_admin_bootstrap_talk_to_the_platform_api()
    {
        // Captured by the fake's lambda, so changing it between calls changes what the health
        // endpoint returns.
        var healthBody = "";
        var server = new FakePlatformApi(request => request.RequestUri!.AbsolutePath switch
        {
            "/api/health" => FakePlatformApi.Json(HttpStatusCode.OK, healthBody),
            "/api/auth/bootstrap-status" => FakePlatformApi.Json(HttpStatusCode.OK, """{"needsBootstrap":true}"""),
            _ => FakePlatformApi.Json(HttpStatusCode.Conflict, """{"message":"İlk yönetici zaten var.","detail":""}"""),
        });
        var options = Options.Create(new PlatformApiOptions { BaseAddress = BaseAddress });
        var health = new PlatformHealthClient(new HttpClient(Connectivity(server)), options);
        var bootstrap = new PlatformBootstrapClient(new HttpClient(Connectivity(server)), options);

        // The first call gets an empty body, which the client must treat as healthy with its own
        // default message instead of failing to parse.
        var emptyBodyHealth = await health.CheckAsync();
        healthBody = """{"isHealthy":false,"message":"Veritabanına ulaşılamıyor."}""";
        var reportedHealth = await health.CheckAsync();
        var needsBootstrap = await bootstrap.NeedsBootstrapAsync();
        // Any path other than health and bootstrap-status gets a 409, so creating the first admin
        // is refused with the server's message.
        var refusal = await Assert.ThrowsAsync<InvalidOperationException>(
            () => bootstrap.CreateFirstAdminAsync("owner@calritix.test", "Parola.1", "Sahip"));

        Assert.Equal(new PlatformHealthStatus(true, "Platform API erişilebilir."), emptyBodyHealth);
        Assert.Equal(new PlatformHealthStatus(false, "Veritabanına ulaşılamıyor."), reportedHealth);
        Assert.True(needsBootstrap);
        Assert.Equal("İlk yönetici zaten var.", refusal.Message);
        // [^1] is the last recorded request, which is the create-admin call.
        var (createRequest, createBody) = server.Requests[^1];
        Assert.Equal("/api/auth/bootstrap-admin", createRequest.RequestUri!.AbsolutePath);
        using var body = JsonDocument.Parse(createBody!);
        Assert.Equal("owner@calritix.test", body.RootElement.GetProperty("emailAddress").GetString());
        Assert.Equal("Sahip", body.RootElement.GetProperty("displayName").GetString());
    }

    /// <summary>
    /// The rows walk the fallbacks: a JSON message wins over detail, while HTML and an empty body
    /// yield no message, so the reader builds one from the status code and reason phrase, here 502
    /// Bad Gateway.
    /// </summary>
    [Theory]
    [InlineData("""{"message":"Kiracı bulunamadı.","detail":"ayrıntı"}""", "Kiracı bulunamadı.")]
    [InlineData("<html>Bad gateway</html>", "Platform API isteği reddetti: 502 Bad Gateway")]
    [InlineData("", "Platform API isteği reddetti: 502 Bad Gateway")]
    public async Task Error_reader_prefers_message_then_detail_then_the_status_line(string body, string expected)
    {
        // The content type claims JSON even for the HTML row, so the reader must cope with a body
        // that does not parse.
        using var response = new HttpResponseMessage(HttpStatusCode.BadGateway)
        {
            ReasonPhrase = "Bad Gateway",
            Content = new StringContent(body, Encoding.UTF8, "application/json"),
        };

        var message = await PlatformApiErrorReader.ReadErrorMessageAsync(
            response, new JsonSerializerOptions(JsonSerializerDefaults.Web), CancellationToken.None);

        Assert.Equal(expected, message);
    }

    [Fact]
    public async Task Configured_sign_in_accepts_only_a_listed_user_with_the_right_password()
    {
        // One configured user with a mixed-case email and an upper-case hex SHA-256 of the
        // password.
        var service = new ConfiguredPlatformSignInService(Options.Create(new PlatformIdentityOptions
        {
            AccessTokenLifetimeMinutes = 15,
            Users =
            [
                new PlatformIdentityUserOptions
                {
                    EmailAddress = "Owner@Calritix.test",
                    // SHA-256 of "Parola.1"
                    PasswordSha256Hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes("Parola.1"))),
                    Role = PlatformUserRole.SuperAdmin,
                },
            ],
        }));

        // Signing in with the lower-case form of the email succeeds, so email matching ignores
        // case.
        var response = await service.SignInAsync(new PlatformSignInRequest("owner@calritix.test", "Parola.1"));
        var again = await service.SignInAsync(new PlatformSignInRequest("owner@calritix.test", "Parola.1"));

        Assert.Equal([PlatformUserRole.SuperAdmin], response.Roles);
        // Two sign-ins for one user keep the same UserId but must get different access tokens.
        Assert.Equal(response.UserId, again.UserId);
        Assert.NotEqual(response.AccessToken, again.AccessToken);
        // With a 15-minute lifetime, the expiry measured right after sign-in must lie between 14
        // and 15 minutes ahead.
        Assert.InRange(response.ExpiresAt - DateTimeOffset.UtcNow, TimeSpan.FromMinutes(14), TimeSpan.FromMinutes(15));
        // A password differing only in case is rejected, so the password check is case-sensitive.
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => service.SignInAsync(new PlatformSignInRequest("owner@calritix.test", "parola.1")));
        // An email not listed in the options is rejected even with a correct password.
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => service.SignInAsync(new PlatformSignInRequest("other@calritix.test", "Parola.1")));
    }

    /// <summary>
    /// Wraps any inner handler in the connectivity handler, so its behaviour applies to the fake
    /// too.
    /// </summary>
    private static PlatformApiConnectivityHandler Connectivity(HttpMessageHandler inner) => new() { InnerHandler = inner };

    /// <summary>
    /// Binds a listener to port 0 so the system picks a free port, then stops it, leaving a port
    /// with no listener for the unreachable case.
    /// </summary>
    private static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Answers as the platform API would and keeps every request with its body.</summary>
    private sealed class FakePlatformApi(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
    {
        /// <summary>
        /// Each entry pairs the request with its body read as text, or null when it had no content.
        /// </summary>
        public List<(HttpRequestMessage Request, string? Body)> Requests { get; } = [];

        public static HttpResponseMessage Json(HttpStatusCode status, string body)
            => new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read here, before answering, so asserts can inspect it later without
            // reading the request content again.
            var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add((request, body));
            return respond(request);
        }
    }
}
