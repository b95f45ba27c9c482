/*
 * Lists the screens the presentation layer can route to and the product editions. The members have
 * implicit ordinals, so reordering or inserting a member changes the underlying numbers of every
 * later member.
 */
namespace SukuyoPro.Presentation.Navigation;

/// <summary>
/// 画面ルート型。
/// </summary>
public enum AppScreen
{
    FirstRunDiagnostics,
    ManualActivation,
    Dashboard,
    CustomerManagement,
    IntakeExecution,
    ChartWorkbench,
    ChartDetails,
    FortuneCycles,
    RuleSetComparison,
    Compatibility,
    ReadingTextEditor,
    PdfReport,
    RuleSetSettings,
    MasterDataManagement,
    Practice,
    AiAssistant,
    SocialPost,
    Settings,
    ReportStudio,
    LibraryViewer,
    LiveCockpit,
    MailReadingPack,
    PresentationMode
}

/// <summary>
/// 版名の内部型。Pro / Standard / Learning / Trial / Premium。
/// </summary>
public enum FortuneEditionKind
{
    Pro,
    Standard,
    Learning,
    Trial,
    Premium
}
