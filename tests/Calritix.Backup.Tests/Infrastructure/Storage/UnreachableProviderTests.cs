/*
 * Covers the cloud-drive and network-share providers without reaching the real services. OneDrive
 * and Google Drive targets that have no connected account give an unsucceeded result containing
 * "not connected yet" for upload, download and delete, and throw for connection tests and listing.
 * Stored OneDrive tokens are checked on two paths: an empty but readable cache, and a value that
 * is not base64. Google Drive sign-in is checked without client credentials. A network share with
 * no credentials is used as a plain local folder. Each test builds its own StorageTestKit over a
 * temporary folder.
 */
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Shared;

namespace Calritix.Backup.Tests.Infrastructure.Storage;

/// <summary>
/// OneDrive (Microsoft Graph), Google Drive and Windows network shares with credentials cannot be
/// reached here; these tests cover what runs without the service.
/// </summary>
public sealed class UnreachableProviderTests
{
    [Theory]
    [InlineData(StorageProviderKind.OneDriveBusiness)]
    [InlineData(StorageProviderKind.OneDrivePersonal)]
    [InlineData(StorageProviderKind.GoogleDrive)]
    public async Task Drive_target_without_a_connected_account_fails_every_operation(StorageProviderKind kind)
    {
        using var folder = new TempFolder();
        var provider = new StorageTestKit(folder.Path).Resolver.Resolve(kind);
        // The empty configure leaves the target with no stored token or account.
        var target = StorageTestKit.Target(kind, _ => { });

        var upload = await provider.UploadAsync(new StorageUploadRequest(target, folder.File("a.bak", "x"), "a.bak"));
        var download = await provider.DownloadAsync(new StorageDownloadRequest(target, "a.bak", folder.File("b.bak")));
        var delete = await provider.DeleteAsync(new StorageDeleteRequest(target, "a.bak"));

        Assert.All([upload, download, delete], result =>
        {
            Assert.False(result.Succeeded);
            Assert.Contains("not connected yet", result.Message, StringComparison.Ordinal);
        });
        // Connection tests and listing throw, unlike the three operations above that return
        // results.
        await Assert.ThrowsAsync<InvalidOperationException>(() => provider.TestAsync(target));
        await Assert.ThrowsAsync<InvalidOperationException>(() => provider.ListAsync(new StorageListRequest(target)));
    }

    [Fact]
    public async Task OneDrive_reads_a_stored_token_cache_through_the_MSAL_cache_callbacks()
    {
        using var folder = new TempFolder();
        var provider = new StorageTestKit(folder.Path).Resolver.Resolve(StorageProviderKind.OneDriveBusiness);
        // Base64 of "{}" is readable but holds no accounts, so it reaches the account lookup. "not
        // base64!" fails earlier, when the stored value is read.
        var emptyCache = StorageTestKit.Target(StorageProviderKind.OneDriveBusiness, t => t.CloudDrive.RefreshToken = Convert.ToBase64String("{}"u8.ToArray()));
        var notBase64 = StorageTestKit.Target(StorageProviderKind.OneDriveBusiness, t => t.CloudDrive.RefreshToken = "not base64!");

        // Delete is used here only because it needs a signed-in account, which makes the token
        // handling run.
        var fromEmptyCache = await provider.DeleteAsync(new StorageDeleteRequest(emptyCache, "a.bak"));
        var fromBadToken = await provider.DeleteAsync(new StorageDeleteRequest(notBase64, "a.bak"));

        Assert.Contains("No cached OneDrive account was found", fromEmptyCache.Message, StringComparison.Ordinal);
        Assert.Contains("could not be decrypted", fromBadToken.Message, StringComparison.Ordinal);
    }

    [Fact]
    public async Task Google_Drive_sign_in_needs_a_client_id_and_secret()
    {
        using var folder = new TempFolder();
        var authenticator = Assert.IsAssignableFrom<IInteractiveStorageAuthenticator>(
            new StorageTestKit(folder.Path).Resolver.Resolve(StorageProviderKind.GoogleDrive));

        // The target carries no client id or secret. The attempt is expected to fail and hand back
        // no refresh token.
        var result = await authenticator.ConnectAsync(StorageTestKit.Target(StorageProviderKind.GoogleDrive, _ => { }));

        Assert.False(result.Succeeded);
        Assert.Null(result.RefreshToken);
    }

    [Fact]
    public async Task Network_share_without_credentials_works_on_a_plain_path_and_needs_a_share_path()
    {
        using var folder = new TempFolder();
        var provider = new StorageTestKit(folder.Path).Resolver.Resolve(StorageProviderKind.NetworkShare);
        // The share path is a folder inside the temporary folder, reached like any local path
        // because no credentials are set.
        var target = StorageTestKit.Target(StorageProviderKind.NetworkShare, t => t.NetworkShare.SharePath = Path.Combine(folder.Path, "share"));

        var upload = await provider.UploadAsync(new StorageUploadRequest(target, folder.File("a.bak", "yedek"), "gunluk/a.bak"));
        var listed = await provider.ListAsync(new StorageListRequest(target, null));

        Assert.True(upload.Succeeded, upload.Message);
        // The nested key comes back with a forward slash and relative to the share path, whatever
        // the local path separator is.
        Assert.Equal("gunluk/a.bak", Assert.Single(listed).ObjectKey);
        var noPath = await Assert.ThrowsAsync<InvalidOperationException>(
            () => provider.TestAsync(StorageTestKit.Target(StorageProviderKind.NetworkShare, _ => { })));
        Assert.Equal("Network share path is required.", noPath.Message);
    }
}
