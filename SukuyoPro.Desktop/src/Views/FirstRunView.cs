/*
 * Loads the view's markup and has no other code-behind logic.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class FirstRunView : UserControl
{
    public FirstRunView()
    {
        InitializeComponent();
    }
}
