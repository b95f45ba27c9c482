/*
 * Loads the markup of the ActivationView; the view binds the shell view model it inherits.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class ActivationView : UserControl
{
    public ActivationView()
    {
        InitializeComponent();
    }
}
