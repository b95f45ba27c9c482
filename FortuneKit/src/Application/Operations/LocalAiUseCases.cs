/*
 * The three local AI use cases the shell calls: polish the reading text in the editor, answer an
 * assistant question for a given system prompt, and draft a social post from the current chart's
 * topic summary. Each hands its work to its port and passes the port's Mode on for the status line.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定文の仕上げ（ReadingTextEditor の PolishReadingTextCommand）。</summary>
public sealed class PolishReadingTextUseCase(ILocalTextPolisher polisher)
{
    public Task<LocalTextPolishResultDto> ExecuteAsync(string text, CancellationToken cancellationToken = default) =>
        polisher.PolishAsync(text, cancellationToken);
}

/// <summary>AIヘルパーへの質問（SendChatCommand）。systemPrompt はシェルの BuildAssistantSystemPrompt が作る。</summary>
public sealed class AskAiAssistantUseCase(ILocalAiChat chat)
{
    public Task<AiAssistantAnswerDto> ExecuteAsync(string systemPrompt, string question, CancellationToken cancellationToken = default) =>
        chat.AskAsync(systemPrompt, question.Trim(), cancellationToken);
}

/// <summary>SNS投稿案の作成（GenerateSocialPostCommand）。鑑定結果が無い（topicSummary が null）ときは作らない。</summary>
public sealed class GenerateSocialPostUseCase(ISocialPostGenerator generator)
{
    public async Task<SocialPostDraftDto> ExecuteAsync(
        string? topicSummary,
        IReadOnlyList<string> hashtagSeeds,
        IReadOnlyList<string>? forbiddenTerms,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(topicSummary))
        {
            return new SocialPostDraftDto("", "鑑定結果がありません。先に鑑定を実行してから投稿案を作成してください。");
        }

        return await generator.GenerateAsync(new SocialPostRequest(topicSummary, hashtagSeeds, forbiddenTerms ?? []), cancellationToken);
    }
}
