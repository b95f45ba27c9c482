/*
 * Loads the markup of the mail reading pack; it adds no behaviour in code.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView()
    {
        InitializeComponent();
    }
}
