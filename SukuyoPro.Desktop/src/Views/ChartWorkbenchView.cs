/*
 * Code-behind for the chart tabs. Both selectors clamp the requested index into the tab range and
 * fall back to tab 0 when the premium-only tab is requested without premium. The chart details
 * screen always opens tab 1 (the details).
 */
using System.Windows;
using System.Windows.Controls;
using SukuyoPro.Presentation.Navigation;

namespace SukuyoPro.Desktop.Views;

public partial class ChartWorkbenchView : UserControl
{
    // Premium 限定タブの位置
    private const int PremiumWheelTabIndex = 2;

    public ChartWorkbenchView()
    {
        InitializeComponent();
    }

    public void SelectTabFor(AppScreen screen, int requestedIndex)
    {
        ChartTabs.SelectedIndex = screen == AppScreen.ChartDetails
            ? 1
            : ResolveIndex(requestedIndex);
    }

    public void SelectTab(int index)
    {
        ChartTabs.SelectedIndex = ResolveIndex(index);
    }

    private int ResolveIndex(int index)
    {
        var clamped = Math.Clamp(index, 0, ChartTabs.Items.Count - 1);
        return clamped == PremiumWheelTabIndex && !AppEdition.IsPremium ? 0 : clamped;
    }
}
