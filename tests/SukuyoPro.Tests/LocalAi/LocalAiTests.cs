/*
 * The local AI jobs through the real host. The llama-server stand-in is built into the test
 * output folder, where the host looks for the program first; the model path variable points at
 * a file in a temp folder. The environment variables are set per test and restored, so every
 * test that touches them lives in this one class (xunit runs a class's tests one at a time).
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
    private const string Guidance = "このPCでは軽量AIが利用できないため、AIによる回答はできません。";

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
    public async Task StandInPolishesTheReadingText()
    {
        using var host = HostWithModel();
        var text = "【本命宿】\nあなたの本命宿は昴宿です。";

        var result = await new PolishReadingTextUseCase(Polisher(host)).ExecuteAsync(text);

        Assert.Equal(text, result.Text);
        Assert.Equal("ローカルAIで鑑定文を整えました。", result.Mode);
    }

    [Fact]
    public async Task StandInAnswersTheChatQuestion()
    {
        using var host = HostWithModel();

        var answer = await new AskAiAssistantUseCase(new LocalAiChatService(host, Guidance)).ExecuteAsync("【ガイド】…", "六害宿とは何ですか？");

        Assert.Equal("六害宿とは何ですか？", answer.Answer);
        Assert.Equal("ローカルAIが回答しました。", answer.Mode);
    }

    [Fact]
    public async Task StandInDraftsTheSocialPostWithoutTheCustomerName()
    {
        using var host = HostWithModel();
        var social = new GenerateSocialPostUseCase(new LlamaServerSocialPostGenerator(host, new OfflineSocialPostComposer()));

        var draft = await social.ExecuteAsync("本命宿: 昴宿／テーマ: 花子さんの総合運", ["占い", "宿曜占星術"], ["サンプル 花子"]);

        Assert.StartsWith("本命宿: 昴宿", draft.Text);
        Assert.EndsWith("#占い #宿曜占星術", draft.Text);
        Assert.DoesNotContain("花子", draft.Text);
        Assert.DoesNotContain("サンプル", draft.Text);
        Assert.StartsWith("ローカルAIで投稿案を作成しました", draft.Mode);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task WithoutTheLocalAiEachJobFallsBack(bool modelPresentButDisabled)
    {
        if (modelPresentButDisabled)
        {
            WriteModel();
            Environment.SetEnvironmentVariable(DisableVariable, "1");
        }

        using var host = new LlamaServerHost(Options());
        Assert.False(host.IsAvailable());

        var polish = new PolishReadingTextUseCase(Polisher(host));
        var polished = await polish.ExecuteAsync("【本命宿】  \n昴宿です。。\n\n\n\n次へ、、進みます。");
        Assert.Equal(string.Join(Environment.NewLine, "【本命宿】", "昴宿です。", "", "次へ、進みます。", "", Trailer), polished.Text);
        Assert.Equal(polished.Text, (await polish.ExecuteAsync(polished.Text)).Text);
        Assert.StartsWith("オフライン整形で鑑定文を整えました（このPCでは", polished.Mode);

        var answer = await new AskAiAssistantUseCase(new LocalAiChatService(host, Guidance)).ExecuteAsync("【ガイド】…", "六害宿とは？");
        Assert.Equal(Guidance, answer.Answer);
        Assert.StartsWith("定型の案内を表示しました（このPCでは", answer.Mode);

        var social = new GenerateSocialPostUseCase(new LlamaServerSocialPostGenerator(host, new OfflineSocialPostComposer()));
        var draft = await social.ExecuteAsync("本命宿: 昴宿／テーマ: サンプルさんの総合運", ["占い", "宿曜 占星術"], ["サンプル　花子"]);
        Assert.Contains("・本命宿: 昴宿", draft.Text);
        Assert.EndsWith("#占い #宿曜占星術", draft.Text);
        Assert.DoesNotContain("花子", draft.Text);
        Assert.DoesNotContain("サンプル", draft.Text);
        Assert.StartsWith("テンプレートで投稿案を作成しました（このPCでは", draft.Mode);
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

        Assert.Equal(ModelPath, downloader.TargetPath);
        Assert.Equal(kept, downloader.IsModelPresent());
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

    private LlamaServerHost HostWithModel()
    {
        WriteModel();
        var host = new LlamaServerHost(Options());
        Assert.True(host.IsAvailable());
        return host;
    }

    private void WriteModel()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ModelPath)!);
        File.WriteAllText(ModelPath, "stand-in model");
    }

    private static LlamaServerTextPolisher Polisher(LlamaServerHost host) =>
        new(host, "鑑定文を整えてください。", new OfflineTextPolisher(Trailer));

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
