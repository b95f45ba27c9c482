/*
 * Loads the markup of the AiAssistantView; the view binds the shell view model it inherits.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class AiAssistantView : UserControl
{
    public AiAssistantView()
    {
        InitializeComponent();
    }
}
