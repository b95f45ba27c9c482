/*
 * Loads the markup of the PDF report screen; it adds no behaviour in code.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class PdfReportView : UserControl
{
    public PdfReportView()
    {
        InitializeComponent();
    }
}
