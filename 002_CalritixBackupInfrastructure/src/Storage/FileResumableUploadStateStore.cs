/*
 * Stores resumable upload checkpoints as JSON files under a configured directory, with one file
 * for each target and object key pair. GetFilePath builds every path. Saves write a .tmp sibling
 * first, then swap it into place. Find, save and delete swallow I/O and access errors, so an
 * unreadable or missing checkpoint acts as if none exists.
 */
using Calritix.Backup.Application.Storage;

using Microsoft.Extensions.Options;

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Calritix.Backup.Infrastructure.Storage;

public sealed class FileResumableUploadStateStore : IResumableUploadState
{
	private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

	private readonly FileResumableUploadStateStoreOptions options;

	public FileResumableUploadStateStore(IOptions<FileResumableUploadStateStoreOptions> options)
	{
		this.options = options.Value;
	}

	public async Task<ResumableUploadCheckpoint?> FindAsync(string targetId, string objectKey, CancellationToken cancellationToken = default)
	{
		string filePath = GetFilePath(targetId, objectKey);
		if (!File.Exists(filePath))
		{
			return null;
		}

		try
		{
			await using FileStream stream = File.OpenRead(filePath);
			return await JsonSerializer.DeserializeAsync<ResumableUploadCheckpoint>(stream, SerializerOptions, cancellationToken).ConfigureAwait(false);
		}
		catch (IOException)
		{
			return null;
		}
		catch (UnauthorizedAccessException)
		{
			return null;
		}
		catch (JsonException)
		{
			// Malformed or truncated JSON counts as no checkpoint, so the upload starts over.
			return null;
		}
	}

	public async Task SaveAsync(ResumableUploadCheckpoint checkpoint, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(checkpoint);

		try
		{
			var filePath = this.GetFilePath(
				checkpoint.TargetId,
				checkpoint.ObjectKey
			);

			Directory.CreateDirectory(
				Path.GetDirectoryName(filePath)!
			);

			var temporaryFilePath =
				filePath + ".tmp";

			await using (
				var stream =
					File.Create(temporaryFilePath)
			)
			{
				await JsonSerializer.SerializeAsync(
					stream,
					checkpoint,
					SerializerOptions,
					cancellationToken
				).ConfigureAwait(false);
			}

			// File.Replace needs the destination file to already exist, so a first save takes the
			// plain Move branch.
			if (File.Exists(filePath))
			{
				try
				{
					// Passing null for the backup path means no backup copy is kept.
					File.Replace(
						temporaryFilePath,
						filePath,
						null
					);
				}
				catch
					(IOException)
				{
					// If Replace throws an IOException, Move with overwrite puts the new file in
					// place instead.
					File.Move(
						temporaryFilePath,
						filePath,
						overwrite: true
					);
				}
			}
			else
			{
				File.Move(
					temporaryFilePath,
					filePath
				);
			}
		}
		catch
			(Exception exception)
			when (
				exception is IOException or
				UnauthorizedAccessException
			)
		{
			// Resumable-upload state should fail open.
		}
	}

	public Task DeleteAsync(string targetId, string objectKey, CancellationToken cancellationToken = default)
	{
		try
		{
			string filePath = GetFilePath(targetId, objectKey);
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}
		catch (IOException)
		{
			// Resumable-upload state is advisory.
		}
		catch (UnauthorizedAccessException)
		{
			// Resumable-upload state is advisory.
		}

		return Task.CompletedTask;
	}

	private string GetFilePath(string targetId, string objectKey)
	{
		// The target id is split on invalid file name characters, and empty pieces are dropped.
		// For example, "a/b" and "a//b" both become "a_b".
		var safeTargetId =
			string.Join(
				"_",
				targetId.Split(
					Path.GetInvalidFileNameChars(),
					StringSplitOptions.RemoveEmptyEntries
				)
			);
		// SHA-256 gives a fixed 64 hex character name, whatever the length or characters of the
		// key.
		var objectKeyHash =
			Convert.ToHexStringLower(
				SHA256.HashData(
					Encoding.UTF8.GetBytes(objectKey)
				)
			);
		return Path.Combine(
			options.DirectoryPath,
			safeTargetId,
			objectKeyHash + ".json"
		);
	}
}

public sealed class FileResumableUploadStateStoreOptions
{
	public string DirectoryPath { get; set; } =
		Path.Combine(
			global::Calritix.Platform.Common.Paths.CalritixAppPaths.GetServicePersistentDataRoot(
				"Backup"),
			"resumable-uploads");
}
