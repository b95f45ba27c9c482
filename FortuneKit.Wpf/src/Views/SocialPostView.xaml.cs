/*
 * Loads the markup of the SocialPostView; the view binds the shell view model it inherits.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class SocialPostView : UserControl
{
    public SocialPostView()
    {
        InitializeComponent();
    }
}
