namespace Calritix.Backup.Infrastructure.Backup;

public sealed partial class DownloadedFileRansomwareScanner
{
    /// <summary>
    /// Shannon entropy, in bits per byte (0 to 8), of the file's first sampleBytes bytes. Null when
    /// the file is empty or cannot be read. Encrypted or random data comes close to 8; text and
    /// most uncompressed formats stay well below.
    /// </summary>
    internal static double? TryComputeEntropy(string filePath, int sampleBytes)
    {
        if (sampleBytes <= 0)
        {
            return null;
        }

        try
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var buffer = new byte[(int)Math.Min(sampleBytes, Math.Max(stream.Length, 1))];
            var total = 0;
            int read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }

            if (total == 0)
            {
                return null;
            }

            Span<int> counts = stackalloc int[256];
            foreach (var value in buffer.AsSpan(0, total))
            {
                counts[value]++;
            }

            var entropy = 0d;
            foreach (var count in counts)
            {
                if (count == 0)
                {
                    continue;
                }

                var probability = (double)count / total;
                entropy -= probability * Math.Log2(probability);
            }

            return entropy;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
