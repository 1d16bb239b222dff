/*
 * Records how far an upload of one source file to one target object got, plus provider state, so
 * the upload can resume.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage;

public sealed record ResumableUploadCheckpoint(
    StorageProviderKind Provider,
    string TargetId,
    string ObjectKey,
    string SourceFilePath,
    long SourceFileLength,
    DateTimeOffset SourceFileLastWriteUtc,
    long BytesCompleted,
    IReadOnlyDictionary<string, string> ProviderState,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset UpdatedAtUtc)
{
    /// <summary>
    /// Both the length and the last write time must match exactly, so a file touched but unchanged
    /// in size still fails.
    /// </summary>
    public bool MatchesSourceFile(long currentLength, DateTimeOffset currentLastWriteUtc)
        => SourceFileLength == currentLength && SourceFileLastWriteUtc == currentLastWriteUtc;
}
