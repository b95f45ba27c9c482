/*
 * Code-behind for the compatibility tabs. SelectTab clamps any index into the existing tab range.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class CompatibilityView : UserControl
{
    public CompatibilityView()
    {
        InitializeComponent();
    }

    public void SelectTab(int index)
    {
        CompatTabs.SelectedIndex = Math.Clamp(index, 0, CompatTabs.Items.Count - 1);
    }
}
