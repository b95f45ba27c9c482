/*
 * Loads this view's markup; it adds no behaviour in code.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class CustomersView : UserControl
{
    public CustomersView()
    {
        InitializeComponent();
    }
}
