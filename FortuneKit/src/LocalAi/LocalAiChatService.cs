/*
 * The AI helper's answers. With the local AI available the question goes to llama-server with
 * the shell's system prompt; when the AI is unavailable, fails or answers nothing, the answer is
 * the fixed guidance text the app passes in. The Mode says which one the user got.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

public sealed class LocalAiChatService(LlamaServerHost host, string unavailableGuidance) : ILocalAiChat
{
    public async Task<AiAssistantAnswerDto> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default)
    {
        if (!host.IsAvailable())
        {
            return new AiAssistantAnswerDto(unavailableGuidance, "定型の案内を表示しました（このPCではローカルAIを利用できません）。");
        }

        try
        {
            var answer = (await host.CompleteAsync(systemPrompt, question, 0.3, 512, cancellationToken)).Trim();
            if (answer.Length > 0)
            {
                return new AiAssistantAnswerDto(answer, "ローカルAIが回答しました。");
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // The guidance below takes over.
        }

        return new AiAssistantAnswerDto(unavailableGuidance, "定型の案内を表示しました（ローカルAIの応答を利用できませんでした）。");
    }
}
