/*
 * Asks once at start-up whether to fetch the local AI model when it is missing (and the AI is not
 * turned off), then downloads it with a progress window that can be cancelled. Declining, cancelling
 * or a failed download only means the AI jobs use their offline fallbacks; the app goes on.
 */
using System.Windows;
using System.Windows.Controls;
using FortuneKit.LocalAi;

namespace FortuneKit.Wpf;

public static class ModelDownloadDialog
{
    /// <summary>True when the model is there afterwards.</summary>
    public static bool EnsureModel(LocalAiOptions options)
    {
        if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(options.DisableEnvironmentVariable))) return false;
        var downloader = new LocalModelDownloader(options);
        if (downloader.IsModelPresent()) return true;

        var sizeText = $"{options.ModelSizeBytes / (1024.0 * 1024 * 1024):0.0} GB";
        var answer = MessageBox.Show(
            $"ローカルAIのモデル（約{sizeText}）がまだありません。今ダウンロードしますか？\n"
            + "ダウンロードしない場合も、AIを使う機能は代替の文面・回答で動きます。",
            "ローカルAIモデル", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (answer != MessageBoxResult.Yes) return false;

        var ok = Download(downloader);
        if (!ok)
        {
            MessageBox.Show("モデルを取得できませんでした。AIを使う機能は代替の文面・回答で動きます。",
                "ローカルAIモデル", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        return ok;
    }

    private static bool Download(LocalModelDownloader downloader)
    {
        using var cts = new CancellationTokenSource();
        bool ok = false, done = false;
        var status = new TextBlock { Text = "ダウンロードを準備しています…", Margin = new Thickness(0, 0, 0, 8) };
        var bar = new ProgressBar { Minimum = 0, Maximum = 1, Height = 18 };
        var cancel = new Button { Content = "中止", Margin = new Thickness(0, 10, 0, 0), Padding = new Thickness(12, 3, 12, 3), HorizontalAlignment = HorizontalAlignment.Right };
        var window = new Window
        {
            Title = "ローカルAIモデルのダウンロード",
            Width = 460,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = new StackPanel { Margin = new Thickness(16), Children = { status, bar, cancel } },
        };
        cancel.Click += (_, _) => cts.Cancel();
        // Closing the window cancels the download; it closes once the download has stopped.
        window.Closing += (_, e) =>
        {
            if (done) return;
            cts.Cancel();
            e.Cancel = true;
        };
        window.Loaded += async (_, _) =>
        {
            try
            {
                ok = await downloader.DownloadAsync(new Progress<double>(p =>
                {
                    bar.Value = p;
                    status.Text = $"ダウンロード中… {p:P0}";
                }), cts.Token);
            }
            catch (Exception)
            {
                ok = false;
            }

            done = true;
            window.Close();
        };

        // The dialog is shown before the main window; closing it must not end the application.
        var app = System.Windows.Application.Current;
        var mode = app?.ShutdownMode ?? ShutdownMode.OnLastWindowClose;
        if (app is not null) app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        try
        {
            window.ShowDialog();
        }
        finally
        {
            if (app is not null) app.ShutdownMode = mode;
        }

        return ok;
    }
}
