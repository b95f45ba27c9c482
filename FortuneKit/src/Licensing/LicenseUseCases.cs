/*
 * The license steps the app offers: make a manual activation request code for this machine,
 * activate a signed token, and read the current license status.
 */
using System.Buffers.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FortuneKit.Licensing;

/// <summary>申請コード（販売者へ送る1行の文字列）と、その中身。</summary>
public sealed record ManualActivationRequest(string LicenseKey, string MachineHash, string RequestCode);

/// <summary>
/// 申請コードは UTF-8 JSON {"licenseKey","machineHash"} の Base64URL（パディングなし）。
/// 販売者側の LicenseCli.DecodeRequest がこれを読む。
/// </summary>
public sealed class CreateManualActivationRequestUseCase
{
    public ManualActivationRequest Execute(string licenseKey, string machineBinding)
    {
        var machineHash = MachineIdentity.Hash(machineBinding);
        var json = JsonSerializer.SerializeToUtf8Bytes(new RequestBody(licenseKey, machineHash));
        return new ManualActivationRequest(licenseKey, machineHash, Base64Url.EncodeToString(json));
    }

    private sealed record RequestBody(
        [property: JsonPropertyName("licenseKey")] string LicenseKey,
        [property: JsonPropertyName("machineHash")] string MachineHash);
}

public sealed class ActivateLicenseUseCase(ILicenseManager manager)
{
    /// <summary>署名・このPCとの紐付けを確認して保存する。失敗時は Detail に理由。</summary>
    public LicenseStatus Execute(string token) => manager.Activate(token);
}

public sealed class GetLicenseStatusUseCase(ILicenseManager manager)
{
    public LicenseStatus Execute() => manager.GetStatus();
}
