/*
 * Judges the probed machine: one item per fact with whether it meets what the app needs, and
 * whether the local AI can run here (a 64-bit OS and enough memory for the ~1.1 GB model).
 */
namespace FortuneKit.Diagnostics;

/// <summary>診断の1項目。</summary>
public sealed record DiagnosticItem(string Label, string Value, bool IsOk);

public sealed record DiagnosticsReport(IReadOnlyList<DiagnosticItem> Items, bool CanRunLocalAi);

public interface IDiagnosticsService
{
    DiagnosticsReport Run();
}

public sealed class DiagnosticsService : IDiagnosticsService
{
    /// <summary>ローカルAIに求めるメモリ（モデル約1.1GBと本体・OSの分）。</summary>
    public const long LocalAiMemoryBytes = 8L * 1024 * 1024 * 1024;

    /// <summary>データ保存・PDF出力に求める空き容量。</summary>
    public const long RequiredFreeDiskBytes = 1L * 1024 * 1024 * 1024;

    private readonly IEnvironmentProbe _probe;

    public DiagnosticsService(IEnvironmentProbe probe) => _probe = probe;

    public DiagnosticsReport Run()
    {
        var env = _probe.Probe();
        var items = new[]
        {
            new DiagnosticItem("OS", env.OsDescription + (env.Is64BitOperatingSystem ? "（64ビット）" : "（32ビット）"), env.Is64BitOperatingSystem),
            new DiagnosticItem("メモリ", Gb(env.TotalMemoryBytes), env.TotalMemoryBytes >= LocalAiMemoryBytes),
            new DiagnosticItem("CPUコア数", env.ProcessorCount.ToString(), env.ProcessorCount >= 2),
            new DiagnosticItem("空き容量", env.FreeDiskBytes is { } free ? Gb(free) : "取得できません", env.FreeDiskBytes >= RequiredFreeDiskBytes),
            new DiagnosticItem("データ保存先", env.AppDataFolder + (env.CanWriteAppData ? "（書き込み可）" : "（書き込みできません）"), env.CanWriteAppData),
            new DiagnosticItem(".NET", env.DotNetVersion, true)
        };
        return new DiagnosticsReport(items, env.Is64BitOperatingSystem && env.TotalMemoryBytes >= LocalAiMemoryBytes);
    }

    private static string Gb(long bytes) => $"{bytes / (1024d * 1024 * 1024):0.0} GB";
}
