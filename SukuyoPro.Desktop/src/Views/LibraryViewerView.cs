/*
 * Only initializes components from markup; nothing else happens here.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class LibraryViewerView : UserControl
{
    public LibraryViewerView()
    {
        InitializeComponent();
    }
}
