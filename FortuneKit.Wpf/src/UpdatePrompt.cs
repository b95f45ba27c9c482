/*
 * The update check after the main window opens. The program has no update feed (no address and no
 * version list anywhere), so there is nothing to ask: the check ends at once without network access
 * and writes a trace line saying so. Its only caller asks it to stay silent. It never blocks start-up.
 */
using System.Diagnostics;
using System.Windows;

namespace FortuneKit.Wpf;

public static class UpdatePrompt
{
    public static void StartBackgroundCheck(Window owner, string productId, bool silent)
    {
        Trace.TraceInformation($"{productId}: 更新確認先が設定されていないため、更新の確認は行いません。");
    }
}
