namespace SukuyoPro.Application.Licensing;

/// <summary>
/// 宿曜占星術Pro ライセンス。
/// </summary>
public static class SukuyoLicensing
{
    /// <summary>ライセンス証明書の署名検証に使う公開鍵（SPKI・PEM ヘッダ付き）。</summary>
    public const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEZTA2MzP+Eji2j7RGC4btrQlPxYqk\n" +
        "KdogodTcvGpoWELSD2JkHazzbQSANAaT9sQas0FN7aWBlO5qck/PPzjj1w==\n" +
        "-----END PUBLIC KEY-----\n";
}
