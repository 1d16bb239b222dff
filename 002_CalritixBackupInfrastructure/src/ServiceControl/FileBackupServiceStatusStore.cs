using System.Text.Json;
using Calritix.Backup.Application.ServiceControl;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.ServiceControl;

/// <summary>
/// Holds the service status in memory and mirrors every change to a JSON file. The file is only a
/// copy: a failed write is ignored and never reaches the caller.
/// </summary>
public sealed class FileBackupServiceStatusStore : IBackupServiceStatusStore
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly FileBackupServiceStatusStoreOptions options;
    private readonly object sync = new();
    private BackupServiceStatus current;

    public FileBackupServiceStatusStore(IOptions<FileBackupServiceStatusStoreOptions> options)
    {
        this.options = options.Value;
        // A new store starts idle with no run; a run left in the file by an earlier process is not
        // carried over, because that process no longer runs it.
        current = new BackupServiceStatus(BackupServiceState.Idle, null, DateTimeOffset.UtcNow, string.Empty);
    }

    public BackupServiceStatus Current
    {
        get
        {
            lock (sync)
            {
                return current;
            }
        }
    }

    public void SetState(BackupServiceState state, string? message)
    {
        Update(status => status with { State = state, Message = message ?? string.Empty });
    }

    /// <summary>
    /// A run in progress makes the service busy; the snapshot's message becomes the status
    /// message.
    /// </summary>
    public void SetCurrentRun(BackupRunSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        Update(status => status with { State = BackupServiceState.Busy, CurrentRun = snapshot, Message = snapshot.Message });
    }

    public void ClearCurrentRun(BackupServiceState state, string? message)
    {
        Update(status => status with { State = state, CurrentRun = null, Message = message ?? string.Empty });
    }

    /// <summary>
    /// Refreshes CheckedAt; a null message keeps the current one.
    /// </summary>
    public void Touch(string? message = null)
    {
        Update(status => message is null ? status : status with { Message = message });
    }

    private void Update(Func<BackupServiceStatus, BackupServiceStatus> change)
    {
        lock (sync)
        {
            current = change(current) with { CheckedAt = DateTimeOffset.UtcNow };
            TryWrite(current);
        }
    }

    private void TryWrite(BackupServiceStatus status)
    {
        try
        {
            var directoryPath = Path.GetDirectoryName(options.FilePath);
            if (!string.IsNullOrWhiteSpace(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            var temporaryFilePath = options.FilePath + ".tmp";
            File.WriteAllText(temporaryFilePath, JsonSerializer.Serialize(status, SerializerOptions));
            File.Move(temporaryFilePath, options.FilePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Durum dosyası yazılamazsa bellekteki durum geçerli kalır.
        }
    }
}
