/*
 * Loads the rule set comparison's markup; it adds no behaviour in code.
 */
using System.Windows.Controls;

namespace SukuyoPro.Desktop.Views;

public partial class RuleSetComparisonView : UserControl
{
    public RuleSetComparisonView()
    {
        InitializeComponent();
    }
}
