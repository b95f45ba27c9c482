/*
 * The update check after the main window opens. The program has no update feed (no address and no
 * version list anywhere), so there is nothing to ask: the check ends at once without network access,
 * writes a trace line saying so and, unless asked to stay silent, tells the user in a message box.
 * It never blocks start-up.
 */
using System.Diagnostics;
using System.Windows;

namespace FortuneKit.Wpf;

public static class UpdatePrompt
{
    public static void StartBackgroundCheck(Window owner, string productId, bool silent)
    {
        const string message = "更新確認先が設定されていないため、更新の確認は行いません。";
        Trace.TraceInformation($"{productId}: {message}");
        if (!silent)
        {
            owner.Dispatcher.BeginInvoke(() => MessageBox.Show(owner, message, "更新の確認", MessageBoxButton.OK, MessageBoxImage.Information));
        }
    }
}
