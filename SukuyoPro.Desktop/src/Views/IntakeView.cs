/*
 * Loads the markup; this view defines no code-behind behaviour.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class IntakeView : UserControl
{
    public IntakeView()
    {
        InitializeComponent();
    }
}
