/*
 * Social post drafts. The offline composer lists the topic summary's points under a fixed title,
 * adds a closing line and the hashtags. The llama-server generator sends the topic summary (with
 * the forbidden terms already masked) to the local AI and falls back to the composer when the answer
 * is empty or the AI is unavailable or fails. Forbidden terms (customer names) and
 * each of their whitespace-separated parts are masked as ○○ in every draft, on both paths.
 */
using System.Text;
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

public sealed class OfflineSocialPostComposer
{
    public string Compose(SocialPostRequest request)
    {
        var text = new StringBuilder("【今日の宿曜占星術メモ】\n");
        foreach (var point in request.TopicSummary.Split(['\r', '\n', '／'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            text.Append("・").Append(point).Append('\n');
        }

        text.Append("生まれ持った宿を知ると、自分らしい進み方が見えてきます。鑑定のご相談はお気軽にどうぞ。\n\n");
        text.Append(SocialPostText.Hashtags(request.HashtagSeeds));
        return SocialPostText.Mask(text.ToString(), SocialPostText.ExpandForbidden(request.ForbiddenTerms)).ReplaceLineEndings();
    }
}

public sealed class LlamaServerSocialPostGenerator(LlamaServerHost host, OfflineSocialPostComposer fallback) : ISocialPostGenerator
{
    private const string SystemPrompt =
        "あなたは宿曜占星術の鑑定士のSNS投稿を手伝う日本語の編集者です。渡された鑑定の要点をもとに、特定の個人が分からない一般的な話題として、" +
        "読んだ人が前向きになれる投稿文を敬体で120〜200字ほど書いてください。人名や相談者を思わせる表現は書かないこと。" +
        "断定的な予言や不安をあおる表現はしないこと。ハッシュタグは付けないこと。出力は投稿文の本文のみとすること。";

    public async Task<SocialPostDraftDto> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
    {
        if (!host.IsAvailable())
        {
            return new SocialPostDraftDto(fallback.Compose(request), "テンプレートで投稿案を作成しました（このPCではローカルAIを利用できません）。");
        }

        var forbidden = SocialPostText.ExpandForbidden(request.ForbiddenTerms);
        try
        {
            var topic = SocialPostText.Mask(request.TopicSummary, forbidden);
            var body = (await host.CompleteAsync(SystemPrompt, topic, 0.7, 400, cancellationToken)).Trim();
            if (body.Length > 0)
            {
                var draft = SocialPostText.Mask(body + "\n\n" + SocialPostText.Hashtags(request.HashtagSeeds), forbidden);
                return new SocialPostDraftDto(draft.ReplaceLineEndings(), "ローカルAIで投稿案を作成しました（相談者名は含めていません）。");
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // The composer below takes over.
        }

        return new SocialPostDraftDto(fallback.Compose(request), "テンプレートで投稿案を作成しました（ローカルAIの応答を利用できませんでした）。");
    }
}

internal static class SocialPostText
{
    /// <summary>禁止語そのものと、その空白区切りの各部分（姓・名）。長いものから並べる。</summary>
    public static IReadOnlyList<string> ExpandForbidden(IEnumerable<string> terms) => terms
        .SelectMany(term => term.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Prepend(term.Trim()))
        .Where(term => term.Length > 0)
        .Distinct(StringComparer.Ordinal)
        .OrderByDescending(term => term.Length)
        .ToList();

    public static string Mask(string text, IReadOnlyList<string> forbidden) =>
        forbidden.Aggregate(text, (current, term) => current.Replace(term, "○○", StringComparison.Ordinal));

    public static string Hashtags(IEnumerable<string> seeds) => string.Join(" ", seeds
        .Select(seed => string.Concat(seed.Where(c => !char.IsWhiteSpace(c))))
        .Where(tag => tag.Length > 0)
        .Distinct(StringComparer.Ordinal)
        .Select(tag => "#" + tag));
}
