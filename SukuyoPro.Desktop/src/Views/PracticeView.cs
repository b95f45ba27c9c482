/*
 * Code-behind for the practice tabs (0 予約・売上, 1 開運カレンダー, 2 ツール). SelectTab clamps any
 * index into the existing tab range.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class PracticeView : UserControl
{
    public PracticeView()
    {
        InitializeComponent();
    }

    public void SelectTab(int index)
    {
        PracticeTabs.SelectedIndex = Math.Clamp(index, 0, PracticeTabs.Items.Count - 1);
    }
}
