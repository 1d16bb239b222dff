/*
 * Maps a StorageProviderKind to the IStorageProvider that serves it.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage;

public interface IStorageProviderResolver
{
    IStorageProvider Resolve(StorageProviderKind provider);
}
