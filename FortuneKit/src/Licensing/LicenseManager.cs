/*
 * Keeps this machine's license: reads the saved token, checks its signature against the public
 * key the app embeds and its machine binding against this machine, and on activation checks a new
 * token the same way before saving it (creating the folder). Status is read from the file on each
 * call, so a token saved earlier counts on the next start.
 */
namespace FortuneKit.Licensing;

/// <summary>ライセンスの状態。Detail は画面・CLI にそのまま出す説明文。</summary>
public sealed record LicenseStatus(bool IsActivated, string? LicenseKey, string Detail);

public interface ILicenseManager
{
    LicenseStatus GetStatus();

    /// <summary>トークンを検証し、有効ならこのPCに保存する。無効なら保存済みのキーは変えない。</summary>
    LicenseStatus Activate(string token);
}

public sealed class LicenseManager : ILicenseManager
{
    public const string OtherMachineDetail = "この認証キーは別のPC用です。申請コードを作ったPCで有効化してください。";

    private readonly ILicenseService _service;
    private readonly string _publicKeyPem;
    private readonly string _tokenPath;
    private readonly string _machineHash;

    /// <param name="machineBinding">紐付けテキスト。null ならこのPC（<see cref="MachineIdentity.CurrentBinding"/>）。</param>
    public LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath, string? machineBinding)
    {
        _service = service;
        _publicKeyPem = publicKeyPem;
        _tokenPath = tokenPath;
        _machineHash = MachineIdentity.Hash(machineBinding ?? MachineIdentity.CurrentBinding);
    }

    public LicenseStatus GetStatus()
    {
        if (!File.Exists(_tokenPath))
        {
            return new LicenseStatus(false, null, "未認証です（認証キーが保存されていません）。");
        }

        var status = Check(File.ReadAllText(_tokenPath));
        return status.IsActivated ? status : status with { Detail = "未認証です（保存された認証キーが無効です: " + status.Detail + "）。" };
    }

    public LicenseStatus Activate(string token)
    {
        var status = Check(token);
        if (!status.IsActivated)
        {
            return status;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_tokenPath))!);
        File.WriteAllText(_tokenPath, token.Trim());
        return status;
    }

    private LicenseStatus Check(string token)
    {
        var verification = _service.Verify(token, _publicKeyPem);
        if (!verification.IsValid)
        {
            return new LicenseStatus(false, null, verification.Detail);
        }

        var payload = verification.Payload!;
        return payload.MachineHashes.Count == 0 || payload.MachineHashes.Contains(_machineHash, StringComparer.OrdinalIgnoreCase)
            ? new LicenseStatus(true, payload.LicenseKey, $"認証済みです（ライセンスキー: {payload.LicenseKey}）。")
            : new LicenseStatus(false, null, OtherMachineDetail);
    }
}
