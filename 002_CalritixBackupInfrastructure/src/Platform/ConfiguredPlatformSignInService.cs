using System.Security.Cryptography;
using System.Text;

using Calritix.Backup.Application.Platform;

using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Platform;

/// <summary>
/// Signs in against the users listed in PlatformIdentityOptions: the e-mail address matches
/// ignoring case and the SHA-256 of the password (hex) must equal PasswordSha256Hash. A success
/// issues a random access token valid for AccessTokenLifetimeMinutes.
/// </summary>
public sealed class ConfiguredPlatformSignInService : IPlatformSignInService
{
    private readonly IOptions<PlatformIdentityOptions> options;

    public ConfiguredPlatformSignInService(IOptions<PlatformIdentityOptions> options)
    {
        this.options = options;
    }

    public Task<PlatformSignInResponse> SignInAsync(PlatformSignInRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var identity = options.Value;
        var emailAddress = request.EmailAddress?.Trim() ?? string.Empty;
        var user = identity.Users.FirstOrDefault(candidate =>
            string.Equals(candidate.EmailAddress.Trim(), emailAddress, StringComparison.OrdinalIgnoreCase));

        // The same message for an unknown address and a wrong password, so the answer does not
        // tell which addresses exist.
        if (user is null || !PasswordMatches(request.Password ?? string.Empty, user.PasswordSha256Hash))
        {
            throw new InvalidOperationException("E-posta adresi veya parola hatalı.");
        }

        var lifetimeMinutes = identity.AccessTokenLifetimeMinutes > 0 ? identity.AccessTokenLifetimeMinutes : 60;
        var response = new PlatformSignInResponse(
            CreateUserId(user.EmailAddress),
            Base64Url(RandomNumberGenerator.GetBytes(32)),
            DateTimeOffset.UtcNow.AddMinutes(lifetimeMinutes),
            user.EmailAddress.Trim(),
            [user.Role]);
        return Task.FromResult(response);
    }

    private static bool PasswordMatches(string password, string expectedHexHash)
    {
        byte[] expected;
        try
        {
            expected = Convert.FromHexString(expectedHexHash.Trim());
        }
        catch (FormatException)
        {
            return false;
        }

        var actual = SHA256.HashData(Encoding.UTF8.GetBytes(password));
        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }

    /// <summary>
    /// The configured users carry no id, so one is derived from the address: the same user gets
    /// the same id on every sign-in.
    /// </summary>
    private static Guid CreateUserId(string emailAddress)
        => new(SHA256.HashData(Encoding.UTF8.GetBytes(emailAddress.Trim().ToUpperInvariant())).AsSpan(0, 16));

    private static string Base64Url(byte[] bytes)
        => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
