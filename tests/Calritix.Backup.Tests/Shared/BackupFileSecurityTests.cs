/*
 * Exercises the backup security helpers on real files inside a TempFolder: SHA-256 hashing and
 * verification, encrypted zip archives, whole-file encryption and password hashing. Each
 * encryption test writes an input, encrypts it, and checks that a wrong password throws
 * BackupPasswordException without leaving an output file. It then checks that the right password
 * restores the original content.
 */
using System.IO.Compression;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Security;

namespace Calritix.Backup.Tests.Shared;

public sealed class BackupFileSecurityTests
{
    [Fact]
    public async Task Sha256FileHasher_hashes_and_verifies_a_file()
    {
        using var folder = new TempFolder();
        var path = folder.File("data.txt", "abc");

        // The uppercase value in the next assertion also matches, so MatchesAsync compares hex
        // digests regardless of letter case, while 64 zeros must fail.
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", await Sha256FileHasher.ComputeHashAsync(path));
        Assert.True(await Sha256FileHasher.MatchesAsync(path, "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD"));
        Assert.False(await Sha256FileHasher.MatchesAsync(path, new string('0', 64)));
        // No expected hash means nothing to verify.
        Assert.True(await Sha256FileHasher.MatchesAsync(folder.File("missing.bin"), null));
    }

    [Fact]
    public async Task ZipAesEncryptor_round_trips_and_refuses_a_wrong_password()
    {
        using var folder = new TempFolder();
        var plain = folder.File("plain.zip");
        // Builds a plain zip with one entry in a subfolder, so the round trip checks both the
        // entry path and its non-ASCII text.
        using (var archive = ZipFile.Open(plain, ZipArchiveMode.Create))
        {
            using var writer = new StreamWriter(archive.CreateEntry("docs/a.txt").Open());
            writer.Write("gizli içerik");
        }

        var encrypted = folder.File("encrypted.zip");
        await ZipAesEncryptor.EncryptZipAsync(plain, encrypted, "Parola-1", compress: true);
        // Both files end in .zip, so detection here cannot rest on the extension.
        Assert.True(ZipAesEncryptor.IsEncryptedZip(encrypted));
        Assert.False(ZipAesEncryptor.IsEncryptedZip(plain));

        var wrong = folder.File("wrong.zip");
        // A wrong password must throw and leave nothing at the target path.
        await Assert.ThrowsAsync<BackupPasswordException>(() => ZipAesEncryptor.DecryptZipAsync(encrypted, wrong, "yanlış"));
        Assert.False(File.Exists(wrong));

        var decrypted = folder.File("decrypted.zip");
        await ZipAesEncryptor.DecryptZipAsync(encrypted, decrypted, "Parola-1");
        using var result = ZipFile.OpenRead(decrypted);
        using var reader = new StreamReader(result.GetEntry("docs/a.txt")!.Open());
        Assert.Equal("gizli içerik", reader.ReadToEnd());
    }

    [Theory]
    [InlineData(0)]
    [InlineData(200_000)]
    public async Task BackupFileEncryptor_round_trips_and_refuses_a_wrong_password(int size)
    {
        using var folder = new TempFolder();
        // Size 0 covers an empty input and 200,000 a large one; seeding Random with the size makes
        // the bytes repeatable between runs.
        var content = new byte[size];
        new Random(size).NextBytes(content);
        var plain = folder.File("data.zip");
        await File.WriteAllBytesAsync(plain, content);

        var encrypted = plain + ".cbenc";
        await BackupFileEncryptor.EncryptFileAsync(plain, encrypted, "Parola-1");
        Assert.True(BackupFileEncryptor.IsEncryptedFile(encrypted));
        // Random plain bytes must not be reported as encrypted.
        Assert.False(BackupFileEncryptor.IsEncryptedFile(plain));

        var wrong = folder.File("wrong.zip");
        await Assert.ThrowsAsync<BackupPasswordException>(() => BackupFileEncryptor.DecryptFileAsync(encrypted, wrong, "yanlış"));
        Assert.False(File.Exists(wrong));

        var decrypted = folder.File("decrypted.zip");
        await BackupFileEncryptor.DecryptFileAsync(encrypted, decrypted, "Parola-1");
        Assert.Equal(content, await File.ReadAllBytesAsync(decrypted));
    }

    [Fact]
    public void BackupPasswordHasher_verifies_only_the_hashed_password()
    {
        // The returned options are reused below, where their salt is corrupted to test failure
        // handling.
        var options = BackupPasswordHasher.Hash("Gezgin-Parola");

        Assert.True(BackupPasswordHasher.IsConfigured(options));
        Assert.True(BackupPasswordHasher.Verify("Gezgin-Parola", options));
        // A password that differs only in letter case must fail.
        Assert.False(BackupPasswordHasher.Verify("gezgin-parola", options));
        // A second hash of the same password uses a new salt.
        Assert.NotEqual(options.Hash, BackupPasswordHasher.Hash("Gezgin-Parola").Hash);
        // Corrupt stored values fail instead of throwing.
        options.Salt = "not base64!";
        Assert.False(BackupPasswordHasher.Verify("Gezgin-Parola", options));
    }
}
