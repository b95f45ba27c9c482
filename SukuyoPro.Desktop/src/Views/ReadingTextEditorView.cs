/*
 * Loads the markup of the reading text editor; it adds no behaviour in code.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class ReadingTextEditorView : UserControl
{
    public ReadingTextEditorView()
    {
        InitializeComponent();
    }
}
