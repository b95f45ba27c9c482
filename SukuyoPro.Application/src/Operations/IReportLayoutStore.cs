/*
 * Declares whole-object load and save of the shared report layout settings.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>レポート共通レイアウト設定の保存・復元境界。</summary>
public interface IReportLayoutStore
{
    ReportLayoutSettings Load();
    void Save(ReportLayoutSettings settings);
}
