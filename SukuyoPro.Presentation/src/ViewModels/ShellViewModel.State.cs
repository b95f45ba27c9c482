/*
 * Holds the state behind the main screen. Screen changes pass through a lock check, then an
 * allow-list check, and only an accepted screen updates the title and nav selection. A change of
 * customer, rule set or any intake field recomputes the chart. The year and month drive the
 * fortune refreshes, and the remaining properties are bound texts and statuses for other panels.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.ViewModels;
using SukuyoPro.Core.Domain;
using SukuyoPro.Presentation.Models;
using SukuyoPro.Presentation.Navigation;

namespace SukuyoPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// While this is true, OnSelectedNavItemChanged ignores nav item changes, so updating the nav
    /// selection during a sync never writes SelectedScreen back.
    /// </summary>
    private bool _isSyncingNav;

    [ObservableProperty]
    private ChartPresenter? _presenter;

    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // Assigning SelectedScreen re-enters this handler with ManualActivation, which passes this
        // check. The return skips the title and nav updates for the rejected value, and the
        // re-entrant call performs them instead.
        if (IsLocked && value != AppScreen.ManualActivation)
        {
            SelectedScreen = AppScreen.ManualActivation;
            return;
        }

        // Runs only after the lock check, so a locked session goes to ManualActivation before the
        // allow-list is consulted.
        if (!AppScreenPolicy.IsAllowed(value))
        {
            // 許可されない画面 → ダッシュボードへ強制遷移
            SelectedScreen = AppScreen.Dashboard;
            return;
        }

        OnPropertyChanged(nameof(CurrentScreenTitle));
        SyncNavSelection();
    }

    /// <summary>
    /// Intake is applied before RecomputeChart, so the chart is computed from the newly selected
    /// customer's values.
    /// </summary>
    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        ApplyCustomerToIntake(value);
        RecomputeChart();
        RefreshReadingHistory();
    }

    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RecomputeChart();
    }

    /// <summary>
    /// Every edit to a single intake field triggers a full chart recomputation.
    /// </summary>
    partial void OnIntakeDisplayNameChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthDateTextChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthTimeTextChanged(string value) => RecomputeChart();

    partial void OnIntakeGenderTextChanged(string value) => RecomputeChart();

    [ObservableProperty]
    private NavItem? _selectedNavItem;

    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // A null item is ignored, so clearing the list selection leaves the current screen
        // unchanged.
        if (_isSyncingNav || value == null)
        {
            return;
        }

        SelectedScreen = value.Screen;
    }

    [ObservableProperty]
    private string _userYearFortune = "";

    [ObservableProperty]
    private string _userUseRyohan = "";

    [ObservableProperty]
    private string _userUseSpecialDays = "";

    [ObservableProperty]
    private string _userUseRokugai = "";

    [ObservableProperty]
    private string _userRuleSetStatus = "";

    [ObservableProperty]
    private AnnualFortuneRow? _currentYearAnnualFortune;

    /// <summary>経過用の年。</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FortuneFlowTitle))]
    private int _fortuneYear = DateTime.Now.Year;

    /// <summary>
    /// Both defaults are read from the local clock when the object is created. A year change
    /// refreshes the fortune flows, and FortuneFlowTitle is notified as well.
    /// </summary>
    partial void OnFortuneYearChanged(int value) => RefreshFortuneFlows();

    /// <summary>経過の年に対する月（1–12）。</summary>
    [ObservableProperty]
    private int _fortuneMonth = DateTime.Now.Month;

    /// <summary>
    /// A month change refreshes only the daily fortunes. The yearly flows are left as they are.
    /// </summary>
    partial void OnFortuneMonthChanged(int value) => RefreshDailyFortunes();

    [ObservableProperty]
    private string _groupSummary = "";

    [ObservableProperty]
    private string _readingHistoryStatus = "";

    [ObservableProperty]
    private string _batchCsvPath = "";

    [ObservableProperty]
    private string _batchStatus = "";

    [ObservableProperty]
    private string _alertSummary = "";

    [ObservableProperty]
    private string? _mailDraftText = "";

    [ObservableProperty]
    private string? _jsonExportStatus = "";

    [ObservableProperty]
    private string _newAppointmentName = "";

    [ObservableProperty]
    private string _newAppointmentDate = "";

    [ObservableProperty]
    private string _newAppointmentFee = "";

    [ObservableProperty]
    private string _newAppointmentTheme = "";

    [ObservableProperty]
    private string _revenueSummaryText = "";

    [ObservableProperty]
    private string _kaiunFromText = "";

    [ObservableProperty]
    private string _kaiunToText = "";

    [ObservableProperty]
    private string _kaiunStatus = "";

    [ObservableProperty]
    private string _kaiunRyohanSummary = "";

    [ObservableProperty]
    private bool _isPreviewBusy;

    [ObservableProperty]
    private string? _previewStatus = "";
}
