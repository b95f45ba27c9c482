/*
 * Loads the markup of presentation mode; it adds no behaviour in code.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class PresentationModeView : UserControl
{
    public PresentationModeView()
    {
        InitializeComponent();
    }
}
