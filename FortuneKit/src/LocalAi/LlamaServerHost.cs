/*
 * Runs the llama-server program (llama.cpp's HTTP server) for the local AI jobs. The program is
 * looked up next to the app (AppContext.BaseDirectory), then on PATH; the model path follows
 * LocalAiOptions. On the first request the host starts the program hidden with the model on
 * 127.0.0.1 and a free port, waits until GET /health answers 200, then sends OpenAI-style
 * POST /v1/chat/completions requests. A program that has exited is started again on the next
 * request; Dispose stops it.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;

namespace FortuneKit.LocalAi;

/// <summary>
/// Callers check IsAvailable, then call CompleteAsync, which starts the server on demand through
/// EnsureStartedAsync. _process and _baseUri are set together while the program is up and cleared
/// together by StopProcess.
/// </summary>
public sealed class LlamaServerHost(LocalAiOptions options) : IDisposable
{
    private static readonly TimeSpan StartTimeout = TimeSpan.FromMinutes(2);
    /// <summary>
    /// Starting is serialized, so concurrent first requests launch one server and the later ones
    /// reuse its address.
    /// </summary>
    private readonly SemaphoreSlim _startLock = new(1, 1);
    /// <summary>
    /// This client is shared by health checks and completions. The five-minute timeout allows for
    /// slow generation, while each health check gets its own two-second limit.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMinutes(5) };
    private Process? _process;
    private Uri? _baseUri;
    private bool _disposed;

    /// <summary>モデルファイルの置き場所（未配置でも、置くべき場所を返す）。</summary>
    public string ModelPath => options.ResolveModelPath();

    /// <summary>AIが無効化されておらず、モデルと llama-server の両方があるか（起動はしない）。</summary>
    public bool IsAvailable() => !options.IsDisabled() && File.Exists(ModelPath) && FindServerProgram() is not null;

    /// <summary>system と user の2通のメッセージを送り、アシスタントの返答本文を返す。失敗は例外になる。</summary>
    public async Task<string> CompleteAsync(string systemPrompt, string userText, double temperature, int maxTokens, CancellationToken cancellationToken = default)
    {
        // This may wait up to StartTimeout for a cold start before the request is sent.
        var baseUri = await EnsureStartedAsync(cancellationToken);
        var body = new
        {
            messages = new[] { new { role = "system", content = systemPrompt }, new { role = "user", content = userText } },
            temperature,
            max_tokens = maxTokens,
            stream = false,
        };
        using var response = await _http.PostAsJsonAsync(new Uri(baseUri, "v1/chat/completions"), body, cancellationToken);
        response.EnsureSuccessStatusCode();
        var json = await response.Content.ReadFromJsonAsync<JsonNode>(cancellationToken);
        // A reply missing any part of the choices[0].message.content path gives an empty string
        // rather than an exception.
        return json?["choices"]?[0]?["message"]?["content"]?.GetValue<string>() ?? "";
    }

    public void Dispose()
    {
        // The flag is set first so any later EnsureStartedAsync throws ObjectDisposedException
        // instead of launching a new server.
        _disposed = true;
        StopProcess();
        _http.Dispose();
    }

    /// <summary>アプリと同じフォルダ、次に PATH の各フォルダから llama-server を探す。</summary>
    internal static string? FindServerProgram()
    {
        var name = OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server";
        // Empty PATH entries are dropped. The app folder is put in front, so a copy shipped beside
        // the app wins over one on PATH.
        var folders = (Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Prepend(AppContext.BaseDirectory);
        return folders.Select(folder => Path.Combine(folder, name)).FirstOrDefault(File.Exists);
    }

    private async Task<Uri> EnsureStartedAsync(CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        await _startLock.WaitAsync(cancellationToken);
        try
        {
            // A live process with a known address is reused. A process that has exited falls
            // through and is replaced.
            if (_process is { HasExited: false } && _baseUri is not null)
            {
                return _baseUri;
            }

            // This clears a dead process left from an earlier start before a new one is launched.
            StopProcess();
            if (!IsAvailable())
            {
                throw new InvalidOperationException($"ローカルAIを起動できません（無効化されているか、モデル {ModelPath} または llama-server がありません）。");
            }

            var port = FreeLoopbackPort();
            var start = new ProcessStartInfo(FindServerProgram()!)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The arguments load the model, listen only on loopback at the chosen port, and set an
            // 8192-token context.
            foreach (var argument in new[] { "-m", ModelPath, "--host", "127.0.0.1", "--port", port.ToString(CultureInfo.InvariantCulture), "-c", "8192" })
            {
                start.ArgumentList.Add(argument);
            }

            // The output is drained and dropped so that a full pipe never stalls the server.
            var process = Process.Start(start) ?? throw new InvalidOperationException("llama-server を起動できませんでした。");
            // The empty handlers let the Begin…ReadLine calls below keep reading the redirected
            // pipes.
            process.OutputDataReceived += static (_, _) => { };
            process.ErrorDataReceived += static (_, _) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // _process is stored before the health wait, so the catch below can kill it if the
            // wait fails.
            _process = process;

            var baseUri = new Uri($"http://127.0.0.1:{port}/");
            await WaitForHealthAsync(process, baseUri, cancellationToken);
            _baseUri = baseUri;
            return baseUri;
        }
        catch
        {
            // Any failure, including a timeout or cancellation, kills the program and clears the
            // state, so the next request starts over.
            StopProcess();
            throw;
        }
        finally
        {
            _startLock.Release();
        }
    }

    private async Task WaitForHealthAsync(Process process, Uri baseUri, CancellationToken cancellationToken)
    {
        var deadline = DateTime.UtcNow + StartTimeout;
        while (DateTime.UtcNow < deadline)
        {
            // If the program exits during startup, for example because the model failed to load,
            // this fails at once with its exit code instead of waiting out the deadline.
            if (process.HasExited)
            {
                throw new InvalidOperationException($"llama-server が終了しました（終了コード {process.ExitCode}）。");
            }

            // Each probe is capped at two seconds but is still linked to the caller's token.
            using var attempt = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            attempt.CancelAfter(TimeSpan.FromSeconds(2));
            try
            {
                using var response = await _http.GetAsync(new Uri(baseUri, "health"), attempt.Token);
                if (response.IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || (ex is OperationCanceledException && !cancellationToken.IsCancellationRequested))
            {
                // Not listening yet, or still loading the model.
            }

            // The loop retries every 200 ms. A caller cancellation here throws out of the loop.
            await Task.Delay(200, cancellationToken);
        }

        throw new TimeoutException("llama-server が応答しませんでした。");
    }

    private void StopProcess()
    {
        // The fields are cleared before the kill, so the host counts as stopped even if killing
        // throws.
        var process = _process;
        _process = null;
        _baseUri = null;
        if (process is null)
        {
            return;
        }

        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                // After the kill, this waits at most five seconds for the process tree to exit.
                process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException)
        {
            // Already gone.
        }
        finally
        {
            process.Dispose();
        }
    }

    private static int FreeLoopbackPort()
    {
        // Binding to port 0 lets the OS pick a free loopback port. Disposing the listener releases
        // the port so llama-server can bind it.
        using var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        return ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
    }
}
