/*
 * Signs and checks license tokens. A token is the signed payload (license key, the machine hashes
 * it is bound to, the reason it was issued, the issue time) in the compact form
 * base64url(payload JSON) + "." + base64url(P-256 ECDSA SHA-256 signature over the JSON bytes):
 * one line of ASCII that survives copying, mail and the command line. An empty machine list means
 * the key works on any machine.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>署名済みトークンに載る内容。</summary>
public sealed record LicensePayload(
    string LicenseKey,
    IReadOnlyList<string> MachineHashes,
    string Reason,
    DateTimeOffset IssuedAt);

/// <summary>発行した認証キー。Compact がお客様へ渡す1行の文字列。</summary>
public sealed record SignedLicenseToken(LicensePayload Payload, string Compact);

/// <summary>署名検証の結果。無効なときは Payload が null で Detail に理由が入る。</summary>
public sealed record LicenseVerification(bool IsValid, LicensePayload? Payload, string Detail);

public interface ILicenseService
{
    /// <summary>Compact 形式のトークンを公開鍵（SPKI PEM）で検証する。マシン照合はしない。</summary>
    LicenseVerification Verify(string compact, string publicKeyPem);
}

public sealed class LicenseService : ILicenseService
{
    public const string BadFormatDetail = "認証キーの形式が正しくありません。";
    public const string BadSignatureDetail = "認証キーの署名が正しくありません（改ざんされたか、この製品用のキーではありません）。";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public SignedLicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa privateKey, string reason)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(licenseKey);
        var payload = new LicensePayload(licenseKey, machineHashes.ToArray(), reason, DateTimeOffset.UtcNow);
        var body = JsonSerializer.SerializeToUtf8Bytes(payload, Json);
        var signature = privateKey.SignData(body, HashAlgorithmName.SHA256);
        return new SignedLicenseToken(payload, Base64Url.EncodeToString(body) + "." + Base64Url.EncodeToString(signature));
    }

    public LicenseVerification Verify(string compact, string publicKeyPem)
    {
        var parts = (compact ?? "").Trim().Split('.');
        if (parts.Length != 2 || !TryDecode(parts[0], out var body) || !TryDecode(parts[1], out var signature))
        {
            return new LicenseVerification(false, null, BadFormatDetail);
        }

        using (var ecdsa = ECDsa.Create())
        {
            ecdsa.ImportFromPem(publicKeyPem);
            if (!ecdsa.VerifyData(body, signature, HashAlgorithmName.SHA256))
            {
                return new LicenseVerification(false, null, BadSignatureDetail);
            }
        }

        LicensePayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<LicensePayload>(body, Json);
        }
        catch (JsonException)
        {
            payload = null;
        }

        return payload is null || string.IsNullOrWhiteSpace(payload.LicenseKey) || payload.MachineHashes is null
            ? new LicenseVerification(false, null, BadFormatDetail)
            : new LicenseVerification(true, payload, "署名を確認しました。");
    }

    private static bool TryDecode(string text, out byte[] bytes)
    {
        try
        {
            bytes = Base64Url.DecodeFromChars(text);
            return bytes.Length > 0;
        }
        catch (FormatException)
        {
            bytes = [];
            return false;
        }
    }
}
