/*
 * Code-behind that only runs InitializeComponent for its markup.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class FortuneCyclesView : UserControl
{
    public FortuneCyclesView()
    {
        InitializeComponent();
    }
}
