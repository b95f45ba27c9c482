/*
 * The local AI settings the app fixes once: its data folder name, the two environment variables
 * (one turns the AI off, one points at a model file elsewhere) and the one model download the app
 * knows (file name, address, SHA-256, size). The model lives at
 * <LocalApplicationData>/<AppName>/models/<ModelFileName> unless the model variable names a file.
 */
namespace FortuneKit.LocalAi;

public sealed record LocalAiOptions(
    string AppName,
    string DisableEnvironmentVariable,
    string ModelPathEnvironmentVariable,
    string ModelFileName,
    string ModelDownloadUrl,
    string ModelSha256,
    long ModelSizeBytes)
{
    /// <summary>モデルの置き場所。環境変数があればそのパス、無ければ既定の場所（ファイルの有無は問わない）。</summary>
    internal string ResolveModelPath()
    {
        var configured = Environment.GetEnvironmentVariable(ModelPathEnvironmentVariable);
        return string.IsNullOrWhiteSpace(configured)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName, "models", ModelFileName)
            : Path.GetFullPath(configured.Trim());
    }

    /// <summary>無効化の環境変数に何か値が入っていればAIは使わない。</summary>
    internal bool IsDisabled() => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(DisableEnvironmentVariable));
}
