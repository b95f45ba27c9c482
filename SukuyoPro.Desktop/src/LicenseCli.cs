/*
 * Runs the seller-side license commands: it writes a new P-256 ECDSA key pair as PEM files, turns
 * a customer request code into a signed key bound to one machine hash, and issues numbered batches
 * of keys with no machine binding into a TSV list. IssueToken and GenerateBatch each load the
 * private key from a PEM path and leave the signing to LicenseService. DecodeRequest, GetProp and
 * FromBase64Url unpack the request code. Every message goes through Log, which appends to a log
 * file in the temp folder and then writes to the console.
 */
using System.IO;
using System.Security.Cryptography;
using FortuneKit.Licensing;

namespace SukuyoPro.Desktop;

internal static class LicenseCli
{
    // --- 1) 鍵ペア生成（初回のみ・秘密鍵は絶対に配布しない）---
    public static void GenerateKeys(string dir)
    {
        // Creating the folder first lets the writes below succeed on a fresh path, and
        // CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(Path.GetFullPath(dir));
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var priv = ecdsa.ExportPkcs8PrivateKeyPem();
        var pub = ecdsa.ExportSubjectPublicKeyInfoPem();
        var privPath = Path.Combine(dir, "license-private-key.pem");
        var pubPath = Path.Combine(dir, "license-public-key.pem");
        // Both files are overwritten if they exist, so a second run replaces the pair, and keys
        // signed with the old private key will not verify against the new public key.
        File.WriteAllText(privPath, priv);
        File.WriteAllText(pubPath, pub);
        Log("秘密鍵を書き出しました（販売者のみ保管・配布禁止）: " + privPath);
        Log("公開鍵を書き出しました（アプリへ埋め込む）: " + pubPath);
        Log("");
        Log("=== 公開鍵PEM（SukuyoLicensing.PublicKeyPem へ貼り付け）===");
        Log(pub);
    }

    // --- 2) 顧客申請コード(licenseKey+machineHash) → 認証キー(署名) 発行 ---
    public static void IssueToken(string privateKeyPath, string requestCode, string reason, string outPath)
    {
        // A failed check is only logged before returning, so the caller gets no exception and no
        // failure signal.
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。"); return;
        }
        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。"); return;
        }

        // ImportFromPem takes the curve from the key file, so no curve is named here.
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));

        // CLI は既定ポリシーで発行する。
        var (licenseKey, machineHash) = DecodeRequest(requestCode.Trim());
        var service = new LicenseService();
        // Passing the single machine hash as a one-element list binds the key to that machine,
        // unlike the empty list that GenerateBatch passes.
        var signed = service.IssueToken(licenseKey, [machineHash], ecdsa, reason);

        // Without an output path the key only goes to the log.
        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, signed.Compact);
            Log("認証キーを書き出しました: " + outPath);
        }
        Log("=== 認証キー（顧客へ返送）===");
        Log(signed.Compact);
        Log("");
        Log($"対象マシンハッシュ: {machineHash} / ライセンスキー: {licenseKey} / 事由: {reason}");
    }

    // --- 3) 汎用ライセンスキー一括生成（PC非固定・完全オフライン認証）---
    // TSV名簿（serial + license_key）を作る。
    public static void GenerateBatch(string privateKeyPath, int count, string outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。"); return;
        }
        // The D5 format below pads the counter to five digits, so prefix A with i = 42 gives
        // A-00042, and i = 100000 gives A-100000.
        if (count <= 0 || count > 100000)
        {
            Log("エラー: --count は1〜100000で指定してください。"); return;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));
        var service = new LicenseService();

        // The header is the first row, so the file holds count plus one lines.
        var rows = new List<string> { "serial\tlicense_key" };
        for (int i = 1; i <= count; i++)
        {
            var serial = $"{prefix}-{i:D5}";
            // 汎用キー（マシンハッシュなし = PC非固定）
            var token = service.IssueToken(serial, [], ecdsa, "batch");
            rows.Add(serial + "\t" + token.Compact);
        }

        // The default name carries the local time to the second, so runs started in different
        // seconds do not overwrite each other's lists.
        var path = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath;
        File.WriteAllText(path, string.Join(Environment.NewLine, rows) + Environment.NewLine);
        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log("書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: " + path);
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    // 申請コード(Base64URL JSON) から licenseKey と machineHash を取り出す。
    // 未知フィールドは無視する。
    private static (string LicenseKey, string MachineHash) DecodeRequest(string requestCode)
    {
        // The request code is Base64URL-encoded UTF-8 JSON. A missing or non-string field comes
        // back as an empty string, not as an error.
        var json = System.Text.Encoding.UTF8.GetString(FromBase64Url(requestCode));
        using var doc = System.Text.Json.JsonDocument.Parse(json);
        var root = doc.RootElement;
        var licenseKey = GetProp(root, "licenseKey", "LicenseKey");
        var machineHash = GetProp(root, "machineHash", "MachineHash");
        return (licenseKey, machineHash);
    }

    /// <summary>
    /// Each name is tried in order, and the first one that holds a JSON string wins, so camelCase
    /// beats PascalCase when both are present.
    /// </summary>
    private static string GetProp(System.Text.Json.JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var el) && el.ValueKind == System.Text.Json.JsonValueKind.String)
                return el.GetString() ?? "";
        }
        return "";
    }

    private static byte[] FromBase64Url(string value)
    {
        // This maps the URL-safe alphabet back to standard Base64 and restores the padding. A
        // 22-character input gets (4 - 22 % 4) % 4 = 2 '=' signs, and a length already divisible
        // by 4 gets none.
        var s = value.Replace('-', '+').Replace('_', '/');
        s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
        return Convert.FromBase64String(s);
    }

    private static void Log(string message)
    {
        // WPF アプリ(LicenseCli は内部クラス)なので標準出力は無いことがある。
        // %TEMP%\sukuyo-license-cli.log にも必ず書き出す（実行後にここを読む）。
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "sukuyo-license-cli.log"), message + Environment.NewLine);
        Console.WriteLine(message);
    }
}
