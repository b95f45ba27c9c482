/*
 * Fetches the local AI model once. The file named by ModelDownloadUrl is streamed to
 * "<model>.part" while its SHA-256 is computed; only when its size equals ModelSizeBytes and its
 * hash equals ModelSha256 is it moved to the model path the host uses. A refused or broken
 * download leaves no partial file behind, and never a model.
 */
using System.Security.Cryptography;

namespace FortuneKit.LocalAi;

public sealed class LocalModelDownloader(LocalAiOptions options)
{
    /// <summary>モデルの置き場所（LlamaServerHost.ModelPath と同じ）。</summary>
    public string TargetPath => options.ResolveModelPath();

    public bool IsModelPresent() => File.Exists(TargetPath);

    /// <summary>モデルを取得する。既にあれば何もせず true。サイズかハッシュが違えば捨てて false。progress は 0〜1。</summary>
    public async Task<bool> DownloadAsync(IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        var target = TargetPath;
        if (File.Exists(target))
        {
            return true;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        var partial = target + ".part";
        try
        {
            using var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            using var response = await http.GetAsync(options.ModelDownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();

            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            long written = 0;
            await using (var source = await response.Content.ReadAsStreamAsync(cancellationToken))
            await using (var file = new FileStream(partial, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buffer = new byte[1 << 16];
                int read;
                while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
                {
                    written += read;
                    if (written > options.ModelSizeBytes)
                    {
                        return false;
                    }

                    hash.AppendData(buffer, 0, read);
                    await file.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                    progress?.Report((double)written / options.ModelSizeBytes);
                }
            }

            if (written != options.ModelSizeBytes
                || !Convert.ToHexString(hash.GetHashAndReset()).Equals(options.ModelSha256, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            File.Move(partial, target);
            return true;
        }
        finally
        {
            File.Delete(partial);
        }
    }
}
