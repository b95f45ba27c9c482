/*
 * Holds the main window's state: intake fields, the last computed chart and compatibility result,
 * the navigation and rule-set lists, and many status strings bound to the UI. The constructor
 * stores the injected use cases and services, creates child view models that receive this
 * instance, and fills the fixed option lists. Activation changes reach ApplyTrialRestrictions
 * through OnActivationStateChanged; it rebuilds the navigation and rule-set lists and resets a
 * disallowed intake date for trial users. Assigning LastChart calls RefreshPresenter, and the two
 * export commands read LastChart and the preview and editor text, then report their outcome
 * through status properties instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SukuyoPro.Application.Operations;
using SukuyoPro.Core.Domain;
using FortuneKit.Application.Abstractions;
using SukuyoPro.Application.Readings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukuyoPro.Application.RuleSets;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Presentation.ViewModels;
using FortuneKit.Presentation.Services;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Application.Practice;
using SukuyoPro.Core.Services;
using SukuyoPro.Rulesets;
using SukuyoPro.Presentation.Models;
using SukuyoPro.Presentation.Navigation;

namespace SukuyoPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Result text for the text/RTF export. The command below writes either the exporter's message
    /// and output path, or the reason the export did not run.
    /// </summary>
    [ObservableProperty] private string? _officeTextExportStatus;
    /// <summary>
    /// Raw inputs for the calendar export. They are parsed only when ExportAppointmentsIcs runs,
    /// and an unusable day count falls back to 30 there.
    /// </summary>
    [ObservableProperty] private string? _icsFromDateText;
    [ObservableProperty] private string? _icsDaysText;
    [ObservableProperty] private string? _icsExportStatus;

    public const int TrialCustomerLimit = 5;

    /// <summary>
    /// Each dependency is assigned once in the constructor and is never replaced, because the
    /// fields are readonly.
    /// </summary>
    private readonly ExecuteReadingUseCase _executeReading;
    private readonly GetRuleSetsUseCase _getRuleSets;
    private readonly ISukuyoCalculationEngine _engine;
    private readonly IProfessionalReadingTextGenerator _textGenerator;
    private readonly IRuleSetCatalog _ruleSetCatalog;
    private readonly IUserRuleSetStore _userRuleSetStore;
    private readonly ExportPdfReportUseCase _exportPdf;
    private readonly IReadingReportPreviewer _previewer;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    private readonly PolishReadingTextUseCase _polishText;
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    private readonly InitializePracticeStoreUseCase _initializePractice;
    private readonly CreateAppointmentUseCase _createAppointment;
    private readonly ListAppointmentsUseCase _listAppointments;
    private readonly GetRevenueSummaryUseCase _getRevenue;
    private readonly GetMonthlyRevenueUseCase _getMonthlyRevenue;
    private readonly ITextReportExporter _textReportExporter;
    private readonly IIcsExporter _icsExporter;

    /// <summary>
    /// Backing fields for the hand-written LastChart and LastCompatibility properties. A
    /// hand-written setter lets a chart change also call RefreshPresenter.
    /// </summary>
    private SukuyoChart? _lastChart;
    private SukuyoCompatibilityResult? _lastCompatibility;

    [ObservableProperty] private AppScreen _selectedScreen = AppScreen.IntakeExecution;
    [ObservableProperty] private CustomerListItem? _selectedCustomer;
    [ObservableProperty] private CustomerListItem? _selectedCompatibilityCustomerB;
    /// <summary>
    /// This default is also the only rule set ID kept for trial users. ApplyTrialRestrictions
    /// replaces it with the first listed rule set whenever it is absent from RuleSets.
    /// </summary>
    [ObservableProperty] private string _selectedRuleSetId = "SUKUYO_STANDARD";
    [ObservableProperty] private string? _intakeDisplayName;
    [ObservableProperty] private string? _intakeBirthDateText;
    [ObservableProperty] private string? _intakeBirthTimeText;
    [ObservableProperty] private string? _intakeGenderText;
    [ObservableProperty] private string? _intakeThemeText;
    [ObservableProperty] private string? _previewText;
    [ObservableProperty] private string? _readingEditorText;

    private string? _readingSubjectKey;

    private const string TrialTextFooterNotice = "\n\n────────\n※体験版では、命式と鑑定文の閲覧までをお試しいただけます。PDF鑑定書・運勢（年運/月運/日運）・相性鑑定・開運カレンダーは製品版の機能です。";

    private string? _previewKind;
    private bool _previewThemeChangedWhileBusy;

    public ShellViewModel(
        ExecuteReadingUseCase executeReading,
        GetRuleSetsUseCase getRuleSets,
        ISukuyoCalculationEngine engine,
        IProfessionalReadingTextGenerator textGenerator,
        IRuleSetCatalog ruleSetCatalog,
        IUserRuleSetStore userRuleSetStore,
        ExportPdfReportUseCase exportPdf,
        IReadingReportPreviewer previewer,
        DeleteCustomerUseCase deleteCustomer,
        IConfirmationDialog confirmationDialog,
        PolishReadingTextUseCase polishText,
        InitializeCustomerStoreUseCase initializeCustomerStore,
        SearchCustomersUseCase searchCustomers,
        CreateCustomerUseCase createCustomer,
        CreateReadingSessionUseCase createReadingSession,
        ListReadingSessionsUseCase listReadingSessions,
        InitializePracticeStoreUseCase initializePractice,
        CreateAppointmentUseCase createAppointment,
        ListAppointmentsUseCase listAppointments,
        GetRevenueSummaryUseCase getRevenue,
        GetMonthlyRevenueUseCase getMonthlyRevenue,
        ITextReportExporter textReportExporter,
        IIcsExporter icsExporter,
        LiveCockpitViewModel liveCockpit)
    {
        _executeReading = executeReading;
        _getRuleSets = getRuleSets;
        _engine = engine;
        _textGenerator = textGenerator;
        _ruleSetCatalog = ruleSetCatalog;
        _userRuleSetStore = userRuleSetStore;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _polishText = polishText;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _createReadingSession = createReadingSession;
        _listReadingSessions = listReadingSessions;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;
        _textReportExporter = textReportExporter;
        _icsExporter = icsExporter;
        // The child view models receive this shell instance, so they are created after every field
        // above has been assigned. LiveCockpit is the one child supplied by the caller rather than
        // built here.
        ReportStudio = new ReportStudioViewModel(this);
        Library = new LibraryViewerViewModel();
        LiveCockpit = liveCockpit;
        MailReadingPack = new MailReadingPackViewModel(this);
        PresentationMode = new PresentationModeViewModel(this);

        // The starting navigation has the same three entries as EditionNavItems.
        // ApplyTrialRestrictions later clears and refills this same collection instead of
        // assigning a new one, so bindings to NavItems stay attached.
        NavItems = new ObservableCollection<NavItem>
        {
            new(AppScreen.IntakeExecution, "鑑定実行", ""),
            new(AppScreen.ChartWorkbench, "宿曜盤", ""),
            new(AppScreen.ReadingTextEditor, "鑑定文", "")
        };
        // The collections start empty and are only ever changed in place, because their properties
        // have no setters.
        Customers = new ObservableCollection<CustomerListItem>();
        RuleSets = new ObservableCollection<RuleSetViewItem>();
        RuleSetComparisonRows = new ObservableCollection<RuleSetComparisonRow>();
        Appointments = new ObservableCollection<AppointmentDto>();
        GroupMembers = new ObservableCollection<SelectableMember>();
        GroupPairs = new ObservableCollection<GroupPairRow>();
        MonthlyRevenue = new ObservableCollection<MonthlyRevenueDto>();
        BirthdayAlerts = new ObservableCollection<CustomerAlert>();
        ReadingHistory = new ObservableCollection<ReadingHistoryRow>();
        BatchResults = new ObservableCollection<BatchReadingRow>();
        GenderOptions = SukuyoDisplay.ToGenderOptions();
        ReadingThemeOptions = new[] { "全体運", "恋愛", "仕事", "人間関係", "健康", "金運", "決断支援", "開運行動" };
        MasterRows = MasterCatalog.BuildMasterRows();
        GlossaryRows = MasterCatalog.Glossary;
        // Choice lists for the user rule-set fields: the axis labels Load/SaveUserRuleSet read and
        // parse back.
        UserYearFortuneOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.YearFortune);
        UserUseRyohanOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.UseRyohan);
        UserUseSpecialDaysOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.UseSpecialDays);
        UserUseRokugaiOptions = RuleSetAxisLabels.Labels(RuleSetAxisLabels.UseRokugai);
        StartShell();
    }

    /// <summary>
    /// The start-up load (and the reload after a backup restore): customers, appointments and
    /// revenue, and the saved user rule set.
    /// </summary>
    protected override void LoadShellData()
    {
        LoadCustomers();
        LoadPractice();
        LoadUserRuleSet();
    }

    /// <summary>
    /// A format of "rtf", in any letter case, selects RTF output. Any other value, including null,
    /// gives plain text.
    /// </summary>
    [RelayCommand]
    private void ExportOfficeText(string? format)
    {
        // Office互換 テキスト/RTF書き出しはプロプレミアム版限定の機能
        if (!Navigation.AppEdition.IsPremium)
        {
            OfficeTextExportStatus = "テキスト/RTF書き出しはプロプレミアム版限定の機能です。";
            return;
        }
        // Both a computed chart and non-blank preview text are required. A chart with an empty
        // preview still stops here.
        if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            OfficeTextExportStatus = "テキスト/RTF書き出しは鑑定実行後に行えます。";
            return;
        }

        try
        {
            var rich = string.Equals(format, "rtf", StringComparison.OrdinalIgnoreCase);
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SukuyoPro", "Exports");
            // CreateDirectory does nothing if the folder already exists, so repeated exports reuse
            // the same Exports folder under Documents.
            Directory.CreateDirectory(dir);

            // The body prefers ReadingEditorText over PreviewText; an empty editor falls back to the
            // preview.
            var request = new TextReportExportRequest(
                LastChart.Profile.DisplayName,
                IntakeThemeText,
                SelectedRuleSetName,
                string.IsNullOrEmpty(ReadingEditorText) ? PreviewText ?? "" : ReadingEditorText,
                BuildReportLines(LastChart),
                dir,
                rich ? TextReportFormat.Rtf : TextReportFormat.Txt,
                CurrentProfile());

            var result = _textReportExporter.Export(request);
            OfficeTextExportStatus = result.Message + "\n" + result.OutputPath;
            // On success, the exporter's message is also mirrored to the shared status bar.
            StatusMessage = result.Message;
        }
        catch (Exception exception)
        {
            // Any exception, including a folder that cannot be created, becomes status text.
            // StatusMessage is left unchanged in that case.
            OfficeTextExportStatus = "書き出しに失敗しました: " + exception.Message;
        }
    }

    [RelayCommand]
    private void ExportAppointmentsIcs()
    {
        // 予約の .ics 書き出しはプロプレミアム版限定の機能
        if (!Navigation.AppEdition.IsPremium)
        {
            IcsExportStatus = "予約のカレンダー書き出し（.ics）はプロプレミアム版限定の機能です。";
            return;
        }

        // DateOnly.TryParse follows the current culture. The export stops here when the date is
        // blank or cannot be parsed.
        if (!DateOnly.TryParse(IcsFromDateText, out var from))
        {
            IcsExportStatus = "開始日は yyyy/MM/dd 形式で入力してください。";
            return;
        }
        // A non-number or a value below 1 falls back to a 30-day window. For example, "0" or "abc"
        // gives 30, while "7" gives 7.
        if (!int.TryParse(IcsDaysText, out var days) || days < 1) days = 30;

        try
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SukuyoPro", "Exports");
            Directory.CreateDirectory(dir);
            // The whole Appointments collection is passed together with the window's start and
            // length.
            var request = new IcsExportRequest(Appointments, from, days, dir);
            var result = _icsExporter.Export(request);
            IcsExportStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception exception)
        {
            // Failures are reported only in IcsExportStatus, mirroring the text export.
            IcsExportStatus = "書き出しに失敗しました: " + exception.Message;
        }
    }

    public ReportStudioViewModel ReportStudio { get; }
    public LibraryViewerViewModel Library { get; }
    public LiveCockpitViewModel LiveCockpit { get; }
    public MailReadingPackViewModel MailReadingPack { get; }
    public PresentationModeViewModel PresentationMode { get; }

    /// <summary>
    /// Edition kind and trial state together choose one of four titles. This is also the fallback
    /// for CurrentScreenTitle.
    /// </summary>
    public override string ProductName =>
        Navigation.AppEdition.Kind == Navigation.FortuneEditionKind.Premium
            ? (IsTrial ? "宿曜占星術プロプレミアム鑑定ソフト 体験版" : "宿曜占星術プロプレミアム鑑定ソフト")
            : (IsTrial ? "宿曜占星術プロ鑑定ソフト 体験版" : "宿曜占星術プロ鑑定ソフト");
    protected override string DocumentsFolderName => "SukuyoPro";
    protected override PractitionerProfile DefaultProfile => SukuyoBranding.DefaultProfile;
    public override string AssistantIntroText =>
        "アプリの使い方や、宿曜占星術の用語、表示中の結果についてお答えします。"
        + "回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";
    public override string AssistantInputPlaceholder => "質問を入力（例：六害日って何？／PDFの保存先を変えたい）";
    protected override bool AllowTrialUsage => true;

    /// <summary>
    /// The assistant follows activation state, so trial and unactivated users get no AI answers.
    /// </summary>
    protected override bool IsAiEnabledForUser => IsActivated;

    public bool IsTrialEdition => IsTrial;
    public bool IsPremiumEdition => Navigation.AppEdition.IsPremium;

    /// <summary>プレミアムはデザイン別テーマを追加。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> PdfDesignThemeOptions
    {
        get
        {
            // Premium builds a new array on each get: the shared themes first, then the two
            // premium themes. For example, 3 shared themes give an array of 5. Other editions get
            // the shared list unchanged.
            if (Navigation.AppEdition.IsPremium)
            {
                var shared = DesignThemeOptions;
                var extra = new[]
                {
                    new ReportDesignThemeInfo("sukuyo-kon", "宿曜紺（プレミアム限定）"),
                    new ReportDesignThemeInfo("kinari-enji", "生成り臙脂（プレミアム限定）")
                };
                var all = new ReportDesignThemeInfo[shared.Count + extra.Length];
                var i = 0;
                foreach (var item in shared)
                {
                    all[i++] = item;
                }

                foreach (var item in extra)
                {
                    all[i++] = item;
                }

                return all;
            }

            return DesignThemeOptions;
        }
    }
    /// <summary>
    /// This has no setter, so ApplyTrialRestrictions raises its change notification by hand.
    /// </summary>
    public bool ShowBackup => !IsTrial;

    /// <summary>プレビュー（UIデザイン）用。ViewModelを体験版相当の状態に直接セットする。</summary>
    public void ApplyTrialStateForRender()
    {
        // Order matters: deactivate first, then load customers, select the first one (null if
        // there are none), and recompute the chart for that selection.
        IsActivated = false;
        LoadCustomers();
        SelectedCustomer = Customers.FirstOrDefault();
        RecomputeChart();
    }
    /// <summary>
    /// The fixed notice is followed by the trial input range text taken from TrialInputPolicy.
    /// </summary>
    public string TrialNotice =>
        "体験版：命式と鑑定文の閲覧のみご利用いただけます。PDF出力・相性鑑定・顧客管理・保存・AIアシスタントは製品版の機能です。"
        + FortuneKit.Licensing.TrialInputPolicy.RangeNotice;

    protected override void NavigateToActivation() => SelectedScreen = AppScreen.ManualActivation;

    /// <summary>
    /// Trial users land on intake instead of the dashboard, because the dashboard is not in the
    /// trial navigation list.
    /// </summary>
    protected override void NavigateToDashboard() => SelectedScreen = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;

    protected override void NavigateToDiagnostics() => SelectedScreen = AppScreen.FirstRunDiagnostics;

    public ObservableCollection<NavItem> NavItems { get; }
    /// <summary>
    /// Default navigation for a non-trial edition. It matches the constructor's starting entries,
    /// and ApplyTrialRestrictions copies it into NavItems when the app is not in trial.
    /// </summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; set; } = new[]
    {
        new NavItem(AppScreen.IntakeExecution, "鑑定実行", ""),
        new NavItem(AppScreen.ChartWorkbench, "宿曜盤", ""),
        new NavItem(AppScreen.ReadingTextEditor, "鑑定文", "")
    };

    /// <summary>宿曜占星術 体験版は「鑑定実行・宿曜盤・鑑定文・設定」のみ許可。</summary>
    private static IReadOnlyList<NavItem> TrialNavItems => new[]
    {
        new NavItem(AppScreen.IntakeExecution, "鑑定実行", ""),
        new NavItem(AppScreen.ChartWorkbench, "宿曜盤", ""),
        new NavItem(AppScreen.ReadingTextEditor, "鑑定文", ""),
        new NavItem(AppScreen.Settings, "設定", "")
    };

    /// <summary>体験版ナビ・体験版で使えない流派プリセットの抑止。</summary>
    private void ApplyTrialRestrictions()
    {
        // IsTrial is read once, so the navigation, rule-set filter and date check below all use
        // the same state.
        var trial = IsTrial;
        NavItems.Clear();
        foreach (var nav in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(nav);
        }

        // Null means no filter: every rule set from the use case is listed. Trial keeps only the
        // standard ID.
        IReadOnlyCollection<string>? allowedRuleSetIds = trial ? new[] { "SUKUYO_STANDARD" } : null;
        var ruleSets = _getRuleSets.Execute();
        if (allowedRuleSetIds is not null)
        {
            ruleSets = ruleSets.Where(x => allowedRuleSetIds.Contains(x.RuleSetId)).ToArray();
        }

        RuleSets.Clear();
        foreach (var ruleSet in ruleSets)
        {
            RuleSets.Add(new RuleSetViewItem(ruleSet.RuleSetId, ruleSet.DisplayName, ruleSet.Description, ruleSet.Editable));
        }

        // If the current selection was filtered out, the first remaining rule set is selected. An
        // empty list leaves the selection as it is.
        if (RuleSets.Count > 0 && !RuleSets.Any(r => r.RuleSetId == SelectedRuleSetId))
        {
            SelectedRuleSetId = RuleSets[0].RuleSetId;
        }

        // An unparseable date becomes default(DateOnly) and is still checked. When the policy
        // rejects the date, the field is overwritten with the policy default, formatted as
        // yyyy/MM/dd.
        if (trial && !FortuneKit.Licensing.TrialInputPolicy.IsAllowed(ParseIntakeDateOrDefault()))
        {
            IntakeBirthDateText = FortuneKit.Licensing.TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");
        }

        // These are computed properties without setters, so bindings learn of the trial change
        // only through these manual notifications.
        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(ShowBackup));
        OnPropertyChanged(nameof(TrialNotice));
    }

    /// <summary>
    /// Any text that TryParseDate rejects, including null, yields 0001-01-01.
    /// </summary>
    private DateOnly ParseIntakeDateOrDefault() => TryParseDate(IntakeBirthDateText, out var d) ? d : default;

    /// <summary>
    /// Every activation change rebuilds the trial restrictions, so the navigation and rule sets
    /// always match the current license state.
    /// </summary>
    protected override void OnActivationStateChanged() => ApplyTrialRestrictions();

    public ObservableCollection<CustomerListItem> Customers { get; }
    public ObservableCollection<RuleSetViewItem> RuleSets { get; }
    public ObservableCollection<RuleSetComparisonRow> RuleSetComparisonRows { get; }
    public ObservableCollection<AppointmentDto> Appointments { get; }
    public ObservableCollection<SelectableMember> GroupMembers { get; }
    public ObservableCollection<GroupPairRow> GroupPairs { get; }
    public ObservableCollection<MonthlyRevenueDto> MonthlyRevenue { get; }
    public ObservableCollection<CustomerAlert> BirthdayAlerts { get; }
    public ObservableCollection<ReadingHistoryRow> ReadingHistory { get; }
    public ObservableCollection<BatchReadingRow> BatchResults { get; }
    public IReadOnlyList<string> GenderOptions { get; }
    public IReadOnlyList<string> ReadingThemeOptions { get; }
    public IReadOnlyList<MasterRow> MasterRows { get; }
    public IReadOnlyList<GlossaryEntry> GlossaryRows { get; }
    public IReadOnlyList<string> UserYearFortuneOptions { get; }
    public IReadOnlyList<string> UserUseRyohanOptions { get; }
    public IReadOnlyList<string> UserUseSpecialDaysOptions { get; }
    public IReadOnlyList<string> UserUseRokugaiOptions { get; }

    public SukuyoChart? LastChart
    {
        get => _lastChart;
        private set
        {
            // SetProperty returns true only when the value actually changes. Assigning the same
            // chart again therefore does not call RefreshPresenter.
            if (SetProperty(ref _lastChart, value))
            {
                RefreshPresenter();
            }
        }
    }

    public SukuyoCompatibilityResult? LastCompatibility
    {
        get => _lastCompatibility;
        // No extra work runs on change here, unlike LastChart.
        private set => SetProperty(ref _lastCompatibility, value);
    }

    public string SelectedRuleSetName =>
        RuleSets.FirstOrDefault(r => r.RuleSetId == SelectedRuleSetId)?.DisplayName ?? "標準";

    /// <summary>
    /// Each screen maps to a fixed title. Any value not listed falls back to ProductName.
    /// </summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRunDiagnostics => "初回起動-自動診断",
        AppScreen.ManualActivation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.CustomerManagement => "顧客管理",
        AppScreen.IntakeExecution => "鑑定入力-鑑定実行",
        AppScreen.ChartWorkbench => "宿曜盤ワークベンチ",
        AppScreen.ChartDetails => "本命宿-三生-六害宿の詳細",
        AppScreen.FortuneCycles => "運勢（年運-月運-日運）",
        AppScreen.RuleSetComparison => "流派比較鑑定",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.ReadingTextEditor => "鑑定文エディタ",
        AppScreen.PdfReport => "PDF鑑定書作成",
        AppScreen.RuleSetSettings => "流派ルール設定",
        AppScreen.MasterDataManagement => "マスタ管理",
        AppScreen.Practice => "予約-売上-開運カレンダー",
        AppScreen.AiAssistant => "AIアシスタント（使い方-用語の案内）",
        AppScreen.SocialPost => "SNS投稿下書き",
        AppScreen.Settings => "設定-バックアップ-ライセンス",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.LibraryViewer => "解説文庫",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        _ => ProductName
    };
}
