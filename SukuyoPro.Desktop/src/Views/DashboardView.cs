/*
 * Only loads the markup; all content and bindings live there.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
