/*
 * The ports the local AI helper offers the application: polishing a reading text, answering an
 * assistant question and drafting a social post, plus the records they exchange. Each result
 * carries a Mode: a Japanese line for the user telling whether the local AI or the offline path
 * produced it. FortuneKit.LocalAi implements these ports with llama-server and offline fallbacks.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定文を整える（ローカルAI、使えなければオフライン整形）。</summary>
public interface ILocalTextPolisher
{
    Task<LocalTextPolishResultDto> PolishAsync(string text, CancellationToken cancellationToken = default);
}

/// <summary>AIヘルパーの回答（ローカルAI、使えなければ定型の案内）。</summary>
public interface ILocalAiChat
{
    Task<AiAssistantAnswerDto> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default);
}

/// <summary>SNS投稿案を作る（ローカルAI、使えなければテンプレート）。禁止語は下書きに残さない。</summary>
public interface ISocialPostGenerator
{
    Task<SocialPostDraftDto> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default);
}

/// <summary>整えた鑑定文と、どの経路で整えたかの表示文。</summary>
public sealed record LocalTextPolishResultDto(string Text, string Mode);

/// <summary>アシスタントの回答と、どの経路で答えたかの表示文。</summary>
public sealed record AiAssistantAnswerDto(string Answer, string Mode);

/// <summary>投稿案の材料：鑑定の要点、ハッシュタグの元になる語、下書きに出してはならない語（相談者名など）。</summary>
public sealed record SocialPostRequest(string TopicSummary, IReadOnlyList<string> HashtagSeeds, IReadOnlyList<string> ForbiddenTerms);

/// <summary>投稿案の本文と、どの経路で作ったかの表示文。</summary>
public sealed record SocialPostDraftDto(string Text, string Mode);
