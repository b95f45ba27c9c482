/*
 * Gives the first-run screen its lines (one per diagnostic item, marked OK or 要確認) and the AI
 * mode recommended for this machine.
 */
namespace FortuneKit.Diagnostics;

public sealed record FirstRunDiagnosticsResult(IReadOnlyList<string> Lines, string RecommendedAiMode);

public sealed class RunFirstDiagnosticsUseCase
{
    public const string LocalAiMode = "ローカルAI（このPC内で動作・外部送信なし）";
    public const string FixedAnswerMode = "定型回答（このPCではAIを使わずに動作します）";

    private readonly IDiagnosticsService _diagnostics;

    public RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics) => _diagnostics = diagnostics;

    public FirstRunDiagnosticsResult Execute()
    {
        var report = _diagnostics.Run();
        var lines = report.Items.Select(i => $"{(i.IsOk ? "【OK】" : "【要確認】")} {i.Label}: {i.Value}").ToList();
        return new FirstRunDiagnosticsResult(lines, report.CanRunLocalAi ? LocalAiMode : FixedAnswerMode);
    }
}
