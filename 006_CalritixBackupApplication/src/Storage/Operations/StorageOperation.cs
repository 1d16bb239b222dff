using System;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage.Operations;

/// <summary>
/// Represents the result of a storage cleanup, upload, restore, or metadata operation.
/// </summary>
/// <param name="Succeeded">Indicates whether the operation completed successfully.</param>
/// <param name="Message">Operation status or error message.</param>
/// <param name="ObjectKey">Optional storage object key handled by the operation.</param>
/// <param name="SizeBytes">Optional uploaded byte count.</param>
public sealed record StorageOperationResult(bool Succeeded, string Message = "", string? ObjectKey = null, long? SizeBytes = null)
{
    /// <summary>
    /// Creates a successful storage operation result.
    /// </summary>
    /// <param name="message">Optional success message.</param>
    /// <param name="objectKey">Optional object key handled by the operation.</param>
    /// <param name="sizeBytes">Optional byte count associated with the operation.</param>
    /// <returns>A successful <see cref="StorageOperationResult"/> instance.</returns>
    public static StorageOperationResult Success(string message = "", string? objectKey = null, long? sizeBytes = null)
    {
        // Succeeded is fixed to true. A bare Success() call gives an empty Message, not null,
        // while ObjectKey and SizeBytes stay null unless the caller passes them.
        return new StorageOperationResult(true, message, objectKey, sizeBytes);
    }

    /// <summary>
    /// Creates a failed storage operation result.
    /// </summary>
    /// <param name="message">Error message describing the failure.</param>
    /// <param name="objectKey">Optional object key associated with the failure.</param>
    /// <returns>A failed <see cref="StorageOperationResult"/> instance.</returns>
    public static StorageOperationResult Failure(string message, string? objectKey = null)
    {
        // Failure has no byte-count parameter, so results built here always carry a null
        // SizeBytes. The message is required because it is the only failure detail a caller
        // receives. The object key is optional and can name the object that failed.
        return new StorageOperationResult(false, message, objectKey);
    }
}

/// <summary>
/// Represents a request to upload a file to remote storage.
/// </summary>
/// <param name="Target">Storage target and connection settings.</param>
/// <param name="SourceFilePath">Local file path to upload.</param>
/// <param name="ObjectKey">Remote storage object key.</param>
/// <param name="Overwrite">Indicates whether an existing object may be overwritten.</param>
/// <param name="Progress">Optional upload progress callback.</param>
public sealed record StorageUploadRequest(
    StorageTargetOptions Target,
    string SourceFilePath,
    string ObjectKey,
    bool Overwrite = false,
    IProgress<double>? Progress = null);
