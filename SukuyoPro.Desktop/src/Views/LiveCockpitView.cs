/*
 * Code-behind for the live cockpit: while the view is shown, a one-second timer calls
 * LiveCockpit.Tick so the session's elapsed time keeps moving.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SukuyoPro.Presentation.ViewModels;

namespace SukuyoPro.Desktop.Views;

public partial class LiveCockpitView : UserControl
{
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };

    public LiveCockpitView()
    {
        InitializeComponent();
        _timer.Tick += (_, _) => (DataContext as ShellViewModel)?.LiveCockpit.Tick();
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) => _timer.Stop();
    }
}
