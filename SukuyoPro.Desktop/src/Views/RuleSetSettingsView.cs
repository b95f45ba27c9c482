/*
 * Code-behind for the rule set tabs: the master data screen opens the master tab, the rule set
 * screen the rule set tab; the glossary tab is opened by hand.
 */
using System.Windows.Controls;
using SukuyoPro.Presentation.Navigation;

namespace SukuyoPro.Desktop.Views;

public partial class RuleSetSettingsView : UserControl
{
    private const int MasterTabIndex = 1;

    public RuleSetSettingsView()
    {
        InitializeComponent();
    }

    public void SelectTabFor(AppScreen screen)
    {
        RuleSetTabs.SelectedIndex = screen == AppScreen.MasterDataManagement ? MasterTabIndex : 0;
    }
}
