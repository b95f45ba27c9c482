/*
 * Lists the script chapter kinds, with CoreTraits as the zero default.
 */
namespace SukuyoPro.Application.Readings;

public enum ScriptChapterKind
{
    CoreTraits = 0,
    CycleFlow,
    ThemeDeepDive,
    Summary
}
