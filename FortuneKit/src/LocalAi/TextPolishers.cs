/*
 * Reading-text polishing. LlamaServerTextPolisher asks the local AI to rewrite the text with the
 * app's system prompt and keeps the answer when it is not empty; otherwise, or when the AI is
 * unavailable or fails, the offline polisher does a fixed cleanup (line ends, blank lines, doubled
 * punctuation) and appends its trailer sentence once. The result's Mode says which of the two did the work.
 */
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

public sealed class LlamaServerTextPolisher(LlamaServerHost host, string systemPrompt, OfflineTextPolisher fallback) : ILocalTextPolisher
{
    public async Task<LocalTextPolishResultDto> PolishAsync(string text, CancellationToken cancellationToken = default)
    {
        if (!host.IsAvailable())
        {
            return new LocalTextPolishResultDto(fallback.Polish(text), "オフライン整形で鑑定文を整えました（このPCではローカルAIを利用できません）。");
        }

        try
        {
            var polished = (await host.CompleteAsync(systemPrompt, text, 0.2, Math.Clamp(text.Length * 2, 256, 4096), cancellationToken)).Trim();
            if (polished.Length > 0)
            {
                return new LocalTextPolishResultDto(polished, "ローカルAIで鑑定文を整えました。");
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // The offline polisher below takes over.
        }

        return new LocalTextPolishResultDto(fallback.Polish(text), "オフライン整形で鑑定文を整えました（ローカルAIの応答を利用できませんでした）。");
    }
}

public sealed class OfflineTextPolisher(string trailer)
{
    /// <summary>行末の空白・3行以上の空行・重なった句読点を整え、末尾に注意書きを1回だけ付ける。</summary>
    public string Polish(string text)
    {
        var lines = text.ReplaceLineEndings("\n").Split('\n')
            .Select(line => Regex.Replace(Regex.Replace(line, "[ \t\u3000]+$", ""), "[ \t]{2,}", " "));
        var body = string.Join("\n", lines);
        body = Regex.Replace(body, "\n{3,}", "\n\n");
        body = Regex.Replace(body, "([。、])\\1+", "$1").Replace("、。", "。").Trim();
        if (!body.Contains(trailer, StringComparison.Ordinal))
        {
            body = body.Length == 0 ? trailer : body + "\n\n" + trailer;
        }

        return body.ReplaceLineEndings();
    }
}
