/*
 * Checks two pieces of local state: secrets sealed under a key file kept in a given directory and
 * bound to a purpose string, and a JSON record of which user activated the service. The first test
 * protects the same bytes twice and then opens them with matching and mismatching purpose and key
 * directory. The second reads the activation store before the file exists, after a valid record is
 * written, and after the file is overwritten with text that is not JSON.
 */
using System.Security.Cryptography;
using System.Text;
using Calritix.Backup.Infrastructure.Activation;
using Calritix.Backup.Tests.Shared;
using Calritix.Platform.Common.Security;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Tests.Infrastructure.Platform;

public sealed class LocalSecretAndActivationTests
{
    [Fact]
    public void Local_secret_opens_only_with_its_key_file_and_purpose()
    {
        using var folder = new TempFolder();
        var keyDirectory = Path.Combine(folder.Path, "keys");
        var secret = Encoding.UTF8.GetBytes("refresh-token");

        var protectedData = LocalSecretProtector.Protect("Purpose.A", secret, keyDirectory, ServiceSecretKeyLocation.SecureDirectory);
        var second = LocalSecretProtector.Protect("Purpose.A", secret, keyDirectory, ServiceSecretKeyLocation.SecureDirectory);

        // Two Protect calls into the same directory leave exactly one file there, so the key is
        // made once and then reused.
        var keyFile = Assert.Single(Directory.GetFiles(keyDirectory));
        if (!OperatingSystem.IsWindows())
        {
            // On Unix the key file must be readable and writable by its owner alone; Windows has
            // no such mode, so the check is skipped there.
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(keyFile));
        }

        // Sealing equal input twice gives different output, so the result is not a fixed function
        // of purpose and secret; the next assert shows the second result still opens.
        Assert.NotEqual(protectedData, second);
        Assert.Equal(secret, LocalSecretProtector.Unprotect("Purpose.A", second, keyDirectory));
        Assert.ThrowsAny<CryptographicException>(() => LocalSecretProtector.Unprotect("Purpose.B", protectedData, keyDirectory));
        // A different key directory, which holds some other key or none, must fail to open the
        // data too.
        Assert.ThrowsAny<CryptographicException>(() => LocalSecretProtector.Unprotect("Purpose.A", protectedData, Path.Combine(folder.Path, "other")));
    }

    [Fact]
    public void Activation_record_gives_the_activated_users_email_and_an_unreadable_one_gives_none()
    {
        using var folder = new TempFolder();
        var filePath = folder.File("service-activation.json");
        var store = new FileServiceActivationInfoStore(Options.Create(new FileServiceActivationInfoStoreOptions { FilePath = filePath }));

        // Read before the file exists; the assert below expects null rather than an exception.
        var beforeActivation = store.TryRead();
        File.WriteAllText(filePath, """{"activatedUserEmail":"owner@calritix.test","activatedAtUtc":"2026-01-02T03:04:05+00:00"}""");
        var activated = store.TryRead();
        // Overwriting with text that is not valid JSON; the last assert expects TryRead to return
        // null rather than throw.
        File.WriteAllText(filePath, "{ bozuk");

        Assert.Null(beforeActivation);
        Assert.Equal("owner@calritix.test", activated?.ActivatedUserEmail);
        Assert.Null(store.TryRead());
    }
}
