/*
 * Lists the four display themes that presentation mode can show.
 */
namespace SukuyoPro.Presentation.ViewModels;

/// <summary>
/// プレゼンモードの表示テーマ。
/// </summary>
public enum PresentationTheme
{
    HonmeiBoard,
    ThisYearFortune,
    CycleFlow,
    SankuWheel
}
