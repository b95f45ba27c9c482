/*
 * The license jobs end to end: the seller's LicenseCli (linked from 006) makes keys, issues a
 * token for a request code made on this machine and issues batch keys; LicenseManager activates,
 * saves and reads them back, and refuses other machines, tampered tokens and tokens whose parts
 * are not base64url (the shell's activation test covers a token without the two parts).
 * Every file goes to a temp folder.
 */
using FortuneKit.Licensing;
using SukuyoPro.Desktop;

namespace SukuyoPro.Tests.Licensing;

public sealed class LicenseActivationTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("sukuyo-lic-").FullName;
    private readonly string _privateKey;
    private readonly string _publicKey;
    private readonly string _tokenPath;

    public LicenseActivationTests()
    {
        LicenseCli.GenerateKeys(_dir);
        _privateKey = Path.Combine(_dir, "license-private-key.pem");
        _publicKey = File.ReadAllText(Path.Combine(_dir, "license-public-key.pem"));
        _tokenPath = Path.Combine(_dir, "appdata", "license-premium.token");
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private LicenseManager Manager(string? machineBinding = null) =>
        new(new LicenseService(), _publicKey, _tokenPath, machineBinding);

    /// <summary>As App's --license-request does: a request for this machine, then the seller's --license-issue.</summary>
    private string IssueForThisMachine()
    {
        var request = new CreateManualActivationRequestUseCase()
            .Execute("PRO-LICENSE", $"{Environment.MachineName}|{Environment.UserName}");
        var outPath = Path.Combine(_dir, "token.txt");
        LicenseCli.IssueToken(_privateKey, request.RequestCode, "purchase", outPath);
        return File.ReadAllText(outPath);
    }

    [Fact]
    public void TokenIssuedForThisMachinesRequest_Activates_AndStaysActiveOnTheNextStart()
    {
        var token = IssueForThisMachine();

        var result = new ActivateLicenseUseCase(Manager()).Execute(token.Trim());

        Assert.True(result.IsActivated, result.Detail);
        Assert.Equal("PRO-LICENSE", result.LicenseKey);
        Assert.Equal(token.Trim(), File.ReadAllText(_tokenPath));
        Assert.True(new GetLicenseStatusUseCase(Manager()).Execute().IsActivated);
    }

    [Fact]
    public void SameTokenOnAnotherMachine_IsRefusedAndNotSaved()
    {
        var result = Manager("OTHER-PC|someone").Activate(IssueForThisMachine());

        Assert.False(result.IsActivated);
        Assert.Equal(LicenseManager.OtherMachineDetail, result.Detail);
        Assert.False(File.Exists(_tokenPath));
    }

    [Fact]
    public void TamperedToken_IsRefused_AndTheSavedLicenseStays()
    {
        var token = IssueForThisMachine();
        Assert.True(Manager().Activate(token).IsActivated);
        var parts = token.Split('.');
        var payload = System.Text.Encoding.UTF8.GetString(System.Buffers.Text.Base64Url.DecodeFromChars(parts[0]));
        var forged = System.Buffers.Text.Base64Url.EncodeToString(System.Text.Encoding.UTF8.GetBytes(payload.Replace("PRO-LICENSE", "PRO-LICENSE-2"))) + "." + parts[1];

        var result = Manager().Activate(forged);

        Assert.False(result.IsActivated);
        Assert.Equal(LicenseService.BadSignatureDetail, result.Detail);
        Assert.Equal("PRO-LICENSE", Manager().GetStatus().LicenseKey);
    }

    [Fact]
    public void MalformedToken_IsRefusedAsBadFormat()
    {
        var result = Manager().Activate("a.b");

        Assert.False(result.IsActivated);
        Assert.Equal(LicenseService.BadFormatDetail, result.Detail);
    }

    [Fact]
    public void BatchKeys_VerifyOnAnyMachine()
    {
        var tsv = Path.Combine(_dir, "keys.tsv");
        LicenseCli.GenerateBatch(_privateKey, 3, tsv, "SKY");

        var rows = File.ReadAllLines(tsv);
        Assert.Equal("serial\tlicense_key", rows[0]);
        Assert.Equal(4, rows.Length);
        var cols = rows[3].Split('\t');
        Assert.Equal("SKY-00003", cols[0]);
        var result = Manager("OTHER-PC|someone").Activate(cols[1]);
        Assert.True(result.IsActivated, result.Detail);
        Assert.Equal(cols[0], result.LicenseKey);
    }
}
