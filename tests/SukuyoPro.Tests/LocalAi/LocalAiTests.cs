/*
 * The local AI jobs the shell tests do not run: polishing the reading text through the real host,
 * with the llama-server stand-in and offline, and the model download. The stand-in is built into
 * the test output folder, where the host looks for the program first; the model path variable
 * points at a file in a temp folder. The variables are set per test and restored (the assembly
 * runs one test at a time). The AI chat and the social post are tested through the shell.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using FortuneKit.Application.Operations;
using FortuneKit.LocalAi;

namespace SukuyoPro.Tests.LocalAi;

public sealed class LocalAiTests : IDisposable
{
    private const string DisableVariable = "SUKUYO_PRO_DISABLE_LLM";
    private const string ModelVariable = "SUKUYO_PRO_LLM_MODEL";
    private const string Trailer = "本鑑定は宿曜占星術上の傾向整理としてお読みください。";

    private readonly string _folder = Directory.CreateTempSubdirectory("sukuyo-localai-").FullName;
    private readonly string? _savedDisable = Environment.GetEnvironmentVariable(DisableVariable);
    private readonly string? _savedModel = Environment.GetEnvironmentVariable(ModelVariable);

    public LocalAiTests()
    {
        Environment.SetEnvironmentVariable(DisableVariable, null);
        Environment.SetEnvironmentVariable(ModelVariable, ModelPath);
    }

    private string ModelPath => Path.Combine(_folder, "models", "model.gguf");

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(DisableVariable, _savedDisable);
        Environment.SetEnvironmentVariable(ModelVariable, _savedModel);
        Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public async Task PolishUsesTheOfflineCleanupWithoutAModel_AndTheStandInWithOne()
    {
        using var host = new LlamaServerHost(Options());
        var polish = new PolishReadingTextUseCase(new LlamaServerTextPolisher(host, "鑑定文を整えてください。", new OfflineTextPolisher(Trailer)));

        var offline = await polish.ExecuteAsync("【本命宿】  \n昴宿です。。\n\n\n\n次へ、、進みます。");
        Assert.Equal(string.Join(Environment.NewLine, "【本命宿】", "昴宿です。", "", "次へ、進みます。", "", Trailer), offline.Text);
        Assert.Equal(offline.Text, (await polish.ExecuteAsync(offline.Text)).Text);
        Assert.StartsWith("オフライン整形で鑑定文を整えました（このPCでは", offline.Mode);

        WriteModel();
        var text = "【本命宿】\nあなたの本命宿は昴宿です。";
        var polished = await polish.ExecuteAsync(text);
        Assert.Equal(text, polished.Text);
        Assert.Equal("ローカルAIで鑑定文を整えました。", polished.Mode);
    }

    [Theory]
    [InlineData(0, false, true)]
    [InlineData(-1, false, false)]
    [InlineData(1, false, false)]
    [InlineData(0, true, false)]
    public async Task DownloadKeepsTheModelOnlyWhenSizeAndHashMatch(int sizeOffset, bool wrongHash, bool kept)
    {
        var content = RandomNumberGenerator.GetBytes(200_000);
        var sha = Convert.ToHexStringLower(SHA256.HashData(wrongHash ? [.. content, 0] : content));
        var port = FreePort();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            context.Response.ContentLength64 = content.Length;
            await context.Response.OutputStream.WriteAsync(content);
            context.Response.Close();
        });
        var downloader = new LocalModelDownloader(Options($"http://127.0.0.1:{port}/model.gguf", sha, content.Length + sizeOffset));

        Assert.Equal(kept, await downloader.DownloadAsync());

        Assert.Equal(kept ? ["model.gguf"] : [], Directory.GetFiles(Path.GetDirectoryName(ModelPath)!).Select(Path.GetFileName));
        if (kept)
        {
            Assert.Equal(content, File.ReadAllBytes(ModelPath));
        }
    }

    private static LocalAiOptions Options(string url = "http://127.0.0.1:9/none", string sha = "", long size = 0) => new(
        AppName: "SukuyoProTests",
        DisableEnvironmentVariable: DisableVariable,
        ModelPathEnvironmentVariable: ModelVariable,
        ModelFileName: "model.gguf",
        ModelDownloadUrl: url,
        ModelSha256: sha,
        ModelSizeBytes: size);

    private void WriteModel()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ModelPath)!);
        File.WriteAllText(ModelPath, "stand-in model");
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
