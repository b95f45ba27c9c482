/*
 * Holds the app's fixed platform settings: the per-user local data folder and the files kept in
 * it, the public key that checks license signatures, where the database lives and which key opens
 * it, the local AI model settings, the backup file markers, and the fixed Japanese texts for the
 * text polisher and the chat fallback. Every path hangs off LocalAppDataRoot. CreateDataOptions
 * lets two environment variables replace the default database folder and the default key.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace SukuyoPro.Desktop;

internal static class SukuyoAppPlatform
{
    public const string AppDataFolderName = "SukuyoPro";
    // 認証キーの署名検証用公開鍵（対応する秘密鍵は販売者のみ保管）。
    public const string LicensePublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEZTA2MzP+Eji2j7RGC4btrQlPxYqk
        KdogodTcvGpoWELSD2JkHazzbQSANAaT9sQas0FN7aWBlO5qck/PPzjj1w==
        -----END PUBLIC KEY-----

        """;

    /// <summary>
    /// This is computed on each access, so every path below follows the current user's local
    /// application data folder.
    /// </summary>
    public static string LocalAppDataRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        AppDataFolderName);

    public static string LicenseTokenPath => Path.Combine(
        LocalAppDataRoot,
        "license-premium.token");

    public static string AppStatePath => Path.Combine(
        LocalAppDataRoot,
        "app-state.json");

    public static string PractitionerProfilePath => Path.Combine(
        LocalAppDataRoot,
        "practitioner-profile.json");

    public static string ReportLayoutPath => Path.Combine(
        LocalAppDataRoot,
        "report-layout.json");

    public static string CockpitNoteStorePath => Path.Combine(
        LocalAppDataRoot,
        "cockpit-notes.json");

    public static string MailTemplateStorePath => Path.Combine(
        LocalAppDataRoot,
        "mail-templates.json");

    public static SqliteDataOptions CreateDataOptions()
    {
        // A blank or whitespace-only variable counts as unset. A set value is trimmed so that
        // surrounding spaces never reach the folder path.
        var configuredDir = Environment.GetEnvironmentVariable("SUKUYO_PRO_DATA_DIR");
        var dataDir = string.IsNullOrWhiteSpace(configuredDir)
            ? Path.Combine(LocalAppDataRoot, "Data")
            : configuredDir.Trim();
        // Only the folder can be configured; the database file name stays fixed.
        var databasePath = Path.Combine(dataDir, "sukuyo-pro.db");
        var configuredKey = Environment.GetEnvironmentVariable("SUKUYO_PRO_DB_KEY");
        // The key follows the same rule: a value given in the environment wins, and otherwise one
        // is derived from the machine.
        var databaseKey = string.IsNullOrWhiteSpace(configuredKey)
            ? DeriveLocalDevelopmentKey()
            : configuredKey.Trim();
        return new SqliteDataOptions(databasePath, databaseKey);
    }

    private static string DeriveLocalDevelopmentKey()
    {
        // SHA-256 of user name, machine name and a fixed suffix, hex-encoded to 64 uppercase
        // characters. It is the same on every run for the same user on the same machine, and
        // different under another account or on another PC.
        var seed = Environment.UserName + "|" + Environment.MachineName + "|SukuyoPro";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
    }

    /// <summary>
    /// Created once. The model file name, size and SHA-256 all describe one specific download, so
    /// changing the download address means updating all three together.
    /// </summary>
    public static LocalAiOptions LocalAi { get; } = new(
        AppName: AppDataFolderName,
        DisableEnvironmentVariable: "SUKUYO_PRO_DISABLE_LLM",
        ModelPathEnvironmentVariable: "SUKUYO_PRO_LLM_MODEL",
        ModelFileName: "qwen2.5-1.5b-instruct-q4_k_m.gguf",
        ModelDownloadUrl: "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
        ModelSha256: "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e",
        ModelSizeBytes: 1_117_320_736L);

    public static BackupFormatOptions BackupFormat { get; } = new(
        Magic: "SUKUYO_BACKUP_V1",
        MetadataFileName: "SukuyoProBackup",
        TempFilePrefix: "sukuyo-pro");

    /// <summary>
    /// The prompt tells the model to keep the meaning, the technical terms, the 27 mansion names
    /// and the 【...】 headings unchanged, and to return only the polished text.
    /// </summary>
    public const string PolisherSystemPrompt =
        "あなたは宿曜占星術の鑑定文を整える日本語の編集者です。渡された鑑定文を、意味・事実・占いの判断を一切変えずに、より自然で読みやすい敬体の日本語へ整えてください。" +
        "本命宿・三九の秘法・業宿・胎宿・六害宿・凌犯期間・甘露日・金剛峯日・羅刹日・七科分宿・躍動-破壊-再生・九曜流年法などの占い専門用語は意味を解釈し直さず、そのままの表記で残すこと。27宿の宿名（昴宿・畢宿など）の表記も変えないこと。" +
        "新しい主張・断定・運勢の予言・誇張は決して追加しないこと。同じ内容を繰り返さないこと。セクション見出し【...】と文章の構成はそのまま保つこと。" +
        "出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。";

    public const string OfflinePolisherTrailer = "本鑑定は宿曜占星術上の傾向整理としてお読みください。";

    public const string ChatUnavailableGuidance =
        "このPCでは軽量AIが利用できないため、AIによる回答はできません。" +
        "操作方法は「お読みください」ガイド、宿曜占星術の用語（本命宿・三九の秘法・業宿・胎宿・六害宿・凌犯期間・甘露日など）は「流派・マスタ」→「用語辞典」をご覧ください。";
}
