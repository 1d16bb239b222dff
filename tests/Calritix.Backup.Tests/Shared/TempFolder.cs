/*
 * Gives each test its own uniquely named folder under the system temp path, creates files and
 * subfolders in it, and deletes the tree on dispose.
 */
namespace Calritix.Backup.Tests.Shared;

/// <summary>A fresh folder under the system temp path, deleted on dispose.</summary>
internal sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateDirectory(
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calritix-tests-" + Guid.NewGuid().ToString("N"))).FullName;

    public string File(string name, string? content = null)
    {
        var path = System.IO.Path.Combine(Path, name);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        // Without content only the path is returned, so it can name an output that does not exist
        // yet.
        if (content is not null)
        {
            System.IO.File.WriteAllText(path, content);
        }

        return path;
    }

    public void Dispose()
    {
        // An IOException here is ignored so cleanup does not fail the test.
        try
        {
            Directory.Delete(Path, recursive: true);
        }
        catch (IOException)
        {
        }
    }
}
