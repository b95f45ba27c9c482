/*
 * Turns the current chart and intake form into everything the main screen shows: the nav
 * highlight, the annual, monthly and daily fortune tables, rule-set comparison rows, compatibility
 * results, preview pages and exported PDFs. Running or recomputing a reading stores one chart, and
 * the fortune tables, cockpit panels and report builders all read from it. The annual and monthly
 * series are cached in private lists so the SVG builders reuse them instead of recomputing. Editor
 * text is tied to a subject key, so manual edits survive recomputation until the person or
 * settings change. Trial mode changes the start screen and appends a footer notice to generated
 * text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Presentation.Models;
using SukuyoPro.Presentation.Navigation;

namespace SukuyoPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Maps the current screen to the nav item that should look selected, because some screens have
    /// no nav entry of their own. The dashboard highlights the start screen, chart details
    /// highlight the workbench, and master data highlights rule-set settings.
    /// </summary>
    private void SyncNavSelection()
    {
        // Trial builds start at reading execution rather than new-customer entry. This value is
        // also the second fallback when the target screen has no nav item.
        AppScreen startFallback = IsTrial ? AppScreen.IntakeExecution : AppScreen.CustomerManagement;

        AppScreen target;
        switch (SelectedScreen)
        {
            case AppScreen.Dashboard:
                target = startFallback;
                break;
            case AppScreen.ChartWorkbench:
            case AppScreen.ChartDetails:
                target = AppScreen.ChartWorkbench;
                break;
            case AppScreen.MasterDataManagement:
                target = AppScreen.RuleSetSettings;
                break;
            default:
                target = SelectedScreen;
                break;
        }

        // The flag stays set only while the assignment runs, and finally clears it even if a
        // change handler throws.
        _isSyncingNav = true;
        try
        {
            // Falls back to the start screen's item and then to the first item. The result is null
            // only when NavItems is empty.
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                              ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                              ?? NavItems.FirstOrDefault();
        }
        finally
        {
            _isSyncingNav = false;
        }
    }

    /// <summary>
    /// A null chart clears the presenter and empties all three fortune tables.
    /// </summary>
    private void RefreshPresenter()
    {
        Presenter = _lastChart is null ? null : new ChartPresenter(_lastChart);
        RefreshFortuneFlows();
        // 図式・印刷ライブラリの共有チャートも差し替えます。
        Library.SetChart(_lastChart);
    }
    public ObservableCollection<AnnualRow> AnnualRows { get; } = new();
    public ObservableCollection<MonthlyRow> MonthlyRows { get; } = new();
    public ObservableCollection<DailyRow> DailyRows { get; } = new();
    private IReadOnlyList<AnnualFortuneRow> AnnualFortunes { get; set; } = Array.Empty<AnnualFortuneRow>();
    private IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes { get; set; } = Array.Empty<MonthlyFortuneRow>();

    /// <summary>
    /// Built once at construction. If the current year is Y, the list runs from Y+4 down to Y-1,
    /// and it does not advance if the app stays open across a year change.
    /// </summary>
    public IReadOnlyList<int> FortuneYearOptions { get; } = Enumerable.Range(DateTime.Now.Year - 1, 6).Reverse().ToArray();
    public IReadOnlyList<int> FortuneMonthOptions { get; } = Enumerable.Range(1, 12).ToArray();
    public string FortuneFlowTitle => $"{FortuneYear}年の運勢";

    /// <summary>
    /// One call refreshes all three tables. The annual rows are rebuilt here, then
    /// RefreshMonthlyAndDaily runs, and that in turn calls RefreshDailyFortunes.
    /// </summary>
    private void RefreshFortuneFlows()
    {
        AnnualRows.Clear();
        MonthlyRows.Clear();
        DailyRows.Clear();
        if (_lastChart is null)
        {
            AnnualFortunes = Array.Empty<AnnualFortuneRow>();
            MonthlyFortunes = Array.Empty<MonthlyFortuneRow>();
            CurrentYearAnnualFortune = null;
            return;
        }

        int thisYear = DateTime.Now.Year;
        // Anchors the range two years before the current year, with 12 as the count argument. The
        // row whose DisplayYear equals the current year is flagged and also kept as
        // CurrentYearAnnualFortune.
        AnnualFortunes = _engine.BuildAnnualRange(_lastChart, thisYear - 2, 12);
        // For the 27-shuku method, a missing YearShuku still yields the bare suffix, because C#
        // concatenates null as an empty string. Other methods show an empty string when there is
        // no kuyo star.
        foreach (AnnualFortuneRow a in AnnualFortunes)
        {
            // 九曜年は年宿でなく九曜の名前で出す。
            string shuku = a.Method != YearFortuneMethod.YearShuku27
                ? (a.KuyoStar is { } ky ? ShukuTables.KuyoDisplayName(ky) : "")
                : a.YearShuku?.ShortName + "宿";
            AnnualRows.Add(new AnnualRow(a.DisplayYear, a.StartDate.ToString("yyyy/MM/dd"), shuku, a.Label, a.Symbol, a.Score,
                                         a.DisplayYear == thisYear));
        }

        CurrentYearAnnualFortune = AnnualFortunes.FirstOrDefault(a => a.DisplayYear == thisYear);

        // Must run after the annual list is set, since the monthly and daily tables are rebuilt
        // from the same chart in this same pass.
        RefreshMonthlyAndDaily();
    }

    /// <summary>
    /// Monthly rows follow the lunar year that contains today, not the FortuneYear picker. Only the
    /// daily table uses the picker's year and month.
    /// </summary>
    private void RefreshMonthlyAndDaily()
    {
        MonthlyRows.Clear();
        if (_lastChart is null)
        {
            MonthlyFortunes = Array.Empty<MonthlyFortuneRow>();
            // Clears the daily rows here because RefreshDailyFortunes is not reached on this path.
            DailyRows.Clear();
            return;
        }

        LunarDate lunar = _engine.ToLunar(DateOnly.FromDateTime(DateTime.Today));
        MonthlyFortunes = _engine.BuildMonthlyFortunes(_lastChart, lunar.LunarYear);

        DateOnly today = DateOnly.FromDateTime(DateTime.Today);
        foreach (MonthlyFortuneRow m in MonthlyFortunes)
        {
            // The range is inclusive at both ends, so a month counts as current on its first and
            // last day.
            bool isCurrent = today >= m.StartDate && today <= m.EndDate;
            MonthlyRows.Add(new MonthlyRow(m.LunarMonth, m.IsLeapMonth,
                $"{m.StartDate:MM/dd}-{m.EndDate:MM/dd}", m.MonthShuku.ShortName + "宿", m.Relation.Label,
                m.IsRyohanMonth, m.Symbol, m.Score, isCurrent));
        }

        RefreshDailyFortunes();
    }

    /// <summary>
    /// Reads only FortuneYear and FortuneMonth and touches no other table, so changing the picker
    /// needs only this refresh.
    /// </summary>
    private void RefreshDailyFortunes()
    {
        DailyRows.Clear();
        if (_lastChart is null) return;

        DateOnly today = DateOnly.FromDateTime(DateTime.Today);
        IReadOnlyList<DailyFortuneRow> dailies = _engine.BuildDailyFortunes(_lastChart, FortuneYear, FortuneMonth);
        foreach (DailyFortuneRow d in dailies)
        {
            // Any kind other than the three named ones gives an empty label.
            string specialLabel = d.SpecialDay switch
            {
                SpecialDayKind.Kanro => "甘露日",
                SpecialDayKind.Kongobu => "金剛峯日",
                SpecialDayKind.Rasetsu => "羅刹日",
                _ => "",
            };
            // The last argument flags the row for today's date.
            DailyRows.Add(new DailyRow(d.Date.ToString("MM/dd"), d.Lunar.Label, WeekdayName(d.Weekday),
                d.DayShuku.ShortName + "宿", d.Relation.Label, specialLabel, d.IsRyohan, d.IsRokugaiKyo,
                d.Score, d.Symbol, d.Note, d.Date == today));
        }
    }

    /// <summary>
    /// Saturday is the default arm, so any value outside Sunday to Friday also maps to Saturday.
    /// </summary>
    private static string WeekdayName(DayOfWeek weekday) => weekday switch
    {
        DayOfWeek.Sunday => "日曜",
        DayOfWeek.Monday => "月曜",
        DayOfWeek.Tuesday => "火曜",
        DayOfWeek.Wednesday => "水曜",
        DayOfWeek.Thursday => "木曜",
        DayOfWeek.Friday => "金曜",
        _ => "土曜",
    };
    public bool CanDeleteSelectedCustomer => SelectedCustomer is not null;

    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        // Captured in a local because SelectedCustomer is reassigned below, and the name is still
        // needed for the final message.
        CustomerListItem? customer = SelectedCustomer;
        if (customer is null) return;

        // Nothing is deleted unless the user confirms. The prompt warns that the reading history
        // goes too and cannot be restored.
        if (!_confirmationDialog.Confirm(
                "顧客の削除",
                $"顧客「{customer.DisplayName}」を削除します。\nこの顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？"))
        {
            return;
        }

        try
        {
            // Blocks the calling thread until deletion finishes. On failure, the list and the
            // selection stay unchanged and the error text goes to the status bar.
            _deleteCustomer.ExecuteAsync(customer.CustomerId).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = $"顧客の削除に失敗しました: {ex.Message}";
            return;
        }

        // The customer is removed locally only after the store deletion succeeds. Selection then
        // moves to the first remaining customer, or to null when none remain.
        Customers.Remove(customer);
        SelectedCustomer = Customers.FirstOrDefault();
        StatusMessage = $"顧客「{customer.DisplayName}」を削除しました。";
    }

    [RelayCommand]
    private void Navigate(AppScreen screen) => SelectedScreen = screen;

    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // A null request means the intake form is invalid. The reason is shown and nothing else
        // changes.
        ReadingRequest? request = BuildReadingRequestFromIntake(out string failureReason);
        if (request is null)
        {
            StatusMessage = failureReason;
            return;
        }

        try
        {
            // The computation runs on the thread pool. The property updates after the await resume
            // on the captured context.
            var output = await Task.Run(() => _executeReading.Execute(request));
            LastChart = output.Chart;
            PreviewText = ApplyTrialTextCap(output.ReadingText);
            ReadingEditorText = ApplyTrialTextCap(output.ReadingText);
            // Recording the key lets RecomputeChart tell later whether the editor text still
            // belongs to the same subject.
            _readingSubjectKey = MakeReadingSubjectKey(request);
            // Every explicit run rebuilds the comparison, whereas RecomputeChart rebuilds it only
            // when it is empty or the reading subject changed.
            RebuildRuleSetComparison(request);

            if (SelectedCustomer is not null)
            {
                try
                {
                    await _createReadingSession.ExecuteAsync(new(SelectedCustomer.CustomerId, SelectedRuleSetId, IntakeThemeText));
                }
                catch
                {
                    // 鑑定記録の保存に失敗しても鑑定自体は有効なままにする。
                }
            }

            // Runs after the editor text is set, because the panels receive ReadingEditorText,
            // falling back to PreviewText when it is null.
            RefreshCockpit();

            StatusMessage = "鑑定を実行しました。";
            // Navigation happens only when the whole run succeeds. Any exception before this point
            // leaves the current screen in place.
            SelectedScreen = AppScreen.ChartWorkbench;
        }
        catch (Exception ex)
        {
            StatusMessage = "鑑定実行でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// All three panels get the same chart, and they get an empty customer id when no customer is
    /// selected.
    /// </summary>
    private void RefreshCockpit()
    {
        LiveCockpit.SetChart(LastChart, SelectedCustomer?.CustomerId ?? "", ReadingEditorText ?? PreviewText);
        MailReadingPack.SetChart(LastChart, SelectedRuleSetId, SelectedCustomer?.CustomerId ?? "");
        PresentationMode.SetChart(LastChart, SelectedCustomer?.CustomerId ?? "", ReadingEditorText ?? PreviewText);
    }

    /// <summary>
    /// Name, birth date, gender, rule set and theme make up the key, so a change to any of them
    /// counts as a new subject. Birth time is not part of the key.
    /// </summary>
    private static string MakeReadingSubjectKey(ReadingRequest request)
        => $"{request.DisplayName}|{request.BirthDate:yyyyMMdd}|{request.Gender}|{request.RuleSetId}|{request.Theme}";

    /// <summary>
    /// 生年月日・流派の変更に合わせて、守護宿などの情報を再計算します。
    /// 鑑定文エディタの手入力は保持し、対象人物が変わった場合だけ置き換えます。
    /// </summary>
    public void RecomputeChart()
    {
        // Unlike ExecuteReadingAsync, invalid input is silent here, except for the trial
        // out-of-range message.
        ReadingRequest? request = BuildReadingRequestFromIntake(out string failureReason);
        if (request is null)
        {
            // 体験版で利用可能な期間外の生年月日を検知した場合のみ、専用の文言を出す。
            if (IsTrial && failureReason == FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage)
            {
                StatusMessage = failureReason;
            }
            return;
        }

        try
        {
            // Runs synchronously on the caller's thread.
            var output = _executeReading.Execute(request);
            LastChart = output.Chart;
            PreviewText = ApplyTrialTextCap(output.ReadingText);

            string subjectKey = MakeReadingSubjectKey(request);
            // Editing the theme changes the key and discards manual edits in the editor. Changing
            // only the birth time keeps them, while the preview is always refreshed.
            bool subjectChanged = subjectKey != _readingSubjectKey;
            if (string.IsNullOrEmpty(ReadingEditorText) || subjectChanged)
            {
                ReadingEditorText = ApplyTrialTextCap(output.ReadingText);
            }

            _readingSubjectKey = subjectKey;
            // The comparison rows follow a change of the reading subject (name, birth date, gender,
            // rule set or theme); a birth-time edit alone keeps them until ExecuteReadingAsync
            // rebuilds them.
            if (RuleSetComparisonRows.Count == 0 || subjectChanged)
            {
                RebuildRuleSetComparison(request);
            }

            RefreshCockpit();
        }
        catch
        {
            // 入力途中の不正値ではチャートを壊さない。
        }
    }

    /// <summary>
    /// The text is not shortened. In trial mode the footer notice is appended, and null or empty
    /// text is returned unchanged so a footer never stands alone.
    /// </summary>
    private string ApplyTrialTextCap(string text)
    {
        if (!IsTrial || string.IsNullOrEmpty(text)) return text;
        return text + TrialTextFooterNotice;
    }

    /// <summary>
    /// Computes one chart per catalog rule set. A rule set whose computation throws simply gets no
    /// row.
    /// </summary>
    private void RebuildRuleSetComparison(ReadingRequest baseRequest)
    {
        RuleSetComparisonRows.Clear();
        foreach (SukuyoPro.Rulesets.RuleSetDescriptor descriptor in _ruleSetCatalog.GetAll())
        {
            try
            {
                // The with-expression copies the base request and changes only RuleSetId, so every
                // row describes the same person.
                var chart = _executeReading.ComputeChart(baseRequest with { RuleSetId = descriptor.RuleSetId });
                RuleSetComparisonRows.Add(new RuleSetComparisonRow(
                    descriptor.DisplayName,
                    $"{chart.Honmei.ShortName}宿",
                    chart.Calculation.YearFortune == YearFortuneMethod.YearShuku27 ? "27宿year方式" : "九曜流年法",
                    chart.Calculation.UseRyohan ? "採用" : "不採用",
                    chart.Calculation.UseSpecialDays ? "採用" : "不採用",
                    chart.Calculation.UseRokugai ? "採用" : "不採用",
                    DiffMemo(chart.Calculation)));
            }
            catch
            {
                // 表示用の比較なので失敗は無視する。
            }
        }
    }

    /// <summary>
    /// Lists only the settings that differ from the defaults, joined by hyphens. For example, the
    /// SukuyoYear method with Ryohan off gives two entries joined by "-". A profile with none of
    /// the four differences gives the standard label.
    /// </summary>
    private static string DiffMemo(CalculationProfile p)
    {
        var memo = new List<string>();
        if (p.YearFortune == YearFortuneMethod.KuyoRyunen) memo.Add("年運=九曜流年法");
        if (!p.UseRyohan) memo.Add("凌犯期間なし");
        if (!p.UseSpecialDays) memo.Add("特殊日なし");
        if (!p.UseRokugai) memo.Add("六害宿なし");
        return memo.Count == 0 ? "標準条件" : string.Join("-", memo);
    }

    [RelayCommand]
    private void ExecuteCompatibility()
    {
        // Navigates only when a result was produced.
        if (ComputeOneToOneCompatibility()) SelectedScreen = AppScreen.Compatibility;
    }

    /// <summary>
    /// Returns whether a result was produced. Any failure returns false and leaves the previous
    /// LastCompatibility in place.
    /// </summary>
    public bool ComputeOneToOneCompatibility()
    {
        ReadingRequest? request = BuildReadingRequestFromIntake(out string failureReason);
        if (request is null)
        {
            StatusMessage = failureReason;
            return false;
        }

        CustomerListItem? partner = ResolveCompatibilityPartner();
        if (partner is null)
        {
            StatusMessage = "相性鑑定の相手が選択されていません。";
            return false;
        }

        try
        {
            // The partner's chart uses the currently selected rule set, not one stored with the
            // partner.
            SukuyoCompatibilityResult result = ComputePair(request, PartnerToRequest(partner));
            LastCompatibility = result;
            string text = _textGenerator.GenerateCompatibility(result);
            PreviewText = ApplyTrialTextCap(text);
            ReadingEditorText = ApplyTrialTextCap(text);
            // This key has a compat prefix and the partner's id, so it never equals a
            // single-reading key. The next RecomputeChart therefore replaces the compatibility
            // text in the editor.
            _readingSubjectKey = MakeCompatibilitySubjectKey(request, partner);
            StatusMessage = $"{request.DisplayName} と {partner.DisplayName} の相性を計算しました。";
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = "相性鑑定でエラーが発生しました: " + ex.Message;
            return false;
        }
    }

    private static string MakeCompatibilitySubjectKey(ReadingRequest a, CustomerListItem partner)
        => $"compat|{a.DisplayName}|{a.BirthDate:yyyyMMdd}|{a.Gender}|{a.RuleSetId}|{partner.CustomerId}";

    /// <summary>相性鑑定の相手。ユーザー選択を優先し、未選択なら自分以外の先頭。</summary>
    private CustomerListItem? ResolveCompatibilityPartner()
        => SelectedCompatibilityCustomerB
           ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId)
           ?? Customers.FirstOrDefault();

    private SukuyoCompatibilityResult ComputePair(ReadingRequest a, ReadingRequest b)
    {
        SukuyoChart ca = _executeReading.ComputeChart(a);
        SukuyoChart cb = _executeReading.ComputeChart(b);
        // The intake person's chart is passed first and the partner's second.
        return _engine.Analyze(ca, cb);
    }

    /// <summary>
    /// Any gender label other than the exact male and female strings maps to Unknown. The theme is
    /// fixed to the compatibility label.
    /// </summary>
    private ReadingRequest PartnerToRequest(CustomerListItem partner)
        => new(
            DisplayName: partner.DisplayName,
            BirthDate: partner.BirthDate,
            BirthTime: partner.BirthTime,
            Gender: partner.GenderLabel == "男" ? Gender.Male : partner.GenderLabel == "女" ? Gender.Female : Gender.Unknown,
            RuleSetId: SelectedRuleSetId,
            Theme: "相性鑑定");

    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        // Only members that are ticked count.
        var members = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        if (members.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }

        try
        {
            // All charts are computed before the pair list is cleared, so a failed chart leaves
            // the previous pairs intact.
            var charts = members.Select(c => (c.DisplayName, _executeReading.ComputeChart(PartnerToRequest(c)))).ToList();
            GroupPairs.Clear();
            var scores = new List<int>();
            // Each unordered pair is analysed once, so n members give n(n-1)/2 pairs; for example,
            // four members give six.
            for (int i = 0; i < charts.Count; i++)
            {
                for (int j = i + 1; j < charts.Count; j++)
                {
                    SukuyoCompatibilityResult r = _engine.Analyze(charts[i].Item2, charts[j].Item2);
                    scores.Add(r.TotalScore);
                    GroupPairs.Add(new GroupPairRow(charts[i].DisplayName, charts[j].DisplayName, r.TotalScore, GradeOf(r.TotalScore)));
                }
            }

            // Math.Round uses banker's rounding by default, so an average of 72.5 becomes 72 and
            // 73.5 becomes 74.
            int avg = scores.Count == 0 ? 0 : (int)Math.Round(scores.Average());
            GroupSummary = $"{members.Count} 名-{GroupPairs.Count} 組の相性を計算しました（平均スコア {avg}）。";
            StatusMessage = $"{members.Count} 名のグループ相性を計算しました。";
        }
        catch (Exception ex)
        {
            // Errors go only to GroupSummary, and the status message keeps its previous text.
            GroupSummary = "計算でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Thresholds are checked from the top down. A score of 65 gets the second grade, 64 gets the
    /// third, and anything below 35 gets the last.
    /// </summary>
    private static string GradeOf(int score) => score switch
    {
        >= 80 => "非常に良い",
        >= 65 => "良い",
        >= 50 => "普通",
        >= 35 => "やや注意",
        _ => "要配慮",
    };
    public ObservableCollection<KaiunDayRow> KaiunDays { get; } = new();
    public ObservableCollection<KaiunDayRow> KaiunCautionDays { get; } = new();

    /// <summary>
    /// Each element holds one rendered page as bytes.
    /// </summary>
    public ObservableCollection<byte[]> PreviewPages { get; } = new();

    /// <summary>
    /// 出力と同じ実ページでプレビューを生成する。kind は出力帳票の種類を指定する
    /// （summary/lifetime/koyomi/compatibility）。既定は鑑定文書。
    /// </summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        // A request that arrives while a render is running is dropped, not queued; only a design
        // change made meanwhile renders again when it ends.
        if (IsPreviewBusy) return;
        // A blank kind reuses the last kind, so refreshes without an argument keep the report type
        // chosen earlier.
        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind;
        var request = BuildPreviewRequest(_previewKind);
        // The request is null when there is no chart or the preview text is blank.
        if (request is null)
        {
            PreviewStatus = "プレビューは鑑定実行後に表示できます。";
            return;
        }

        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // Pages are replaced only after all of them arrive, so a failed render keeps the
            // previous pages on screen.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            PreviewPages.Clear();
            foreach (var png in pages) PreviewPages.Add(png);
            var theme = PdfDesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId);
            string themeName = theme?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ ／ デザイン: {themeName}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = "プレビュー生成でエラー: " + ex.Message;
        }
        finally
        {
            IsPreviewBusy = false;
        }
        // A design change that came in during this render is rendered once more.
        if (_previewThemeChangedWhileBusy)
        {
            _previewThemeChangedWhileBusy = false;
            await RefreshPreviewAsync(_previewKind);
        }
    }

    /// <summary>デザイン変更はプレビューにも即反映する。</summary>
    protected override void OnDesignThemeChanged()
    {
        // Re-renders when a preview exists; while one is running, the render is repeated when it
        // ends. The task is not awaited, and errors surface through PreviewStatus.
        if (IsPreviewBusy) _previewThemeChangedWhileBusy = true;
        else if (PreviewPages.Count > 0) RefreshPreviewAsync(_previewKind);
    }

    /// <summary>
    /// Matching ignores case for the Latin names. A null or unknown kind falls back to the standard
    /// reading document.
    /// </summary>
    private static ReportExportKind MapPreviewKind(string? kind) => (kind ?? "").ToLowerInvariant() switch
    {
        "summary" => ReportExportKind.Summary,
        "koyomi" => ReportExportKind.Koyomi,
        "compatibility" => ReportExportKind.Compatibility,
        "lifetime" or "lifelong" or "一生" or "一生鑑定書" => ReportExportKind.Lifetime,
        _ => ReportExportKind.Standard,
    };

    /// <summary>
    /// Output goes to the temp folder because this request feeds the preview, not a saved file.
    /// </summary>
    private ReportExportRequest? BuildPreviewRequest(string? kind = null)
    {
        if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText)) return null;
        var exportKind = MapPreviewKind(kind);
        return new ReportExportRequest(
            CustomerName: LastChart.Profile.DisplayName,
            Theme: IntakeThemeText,
            RuleSetName: SelectedRuleSetName,
            ReadingText: string.IsNullOrEmpty(ReadingEditorText) ? PreviewText ?? "" : ReadingEditorText,
            SummaryLines: BuildReportLinesForKind(LastChart, exportKind),
            OutputDirectory: Path.GetTempPath(),
            Kind: exportKind,
            Profile: CurrentProfile(),
            ChartSvgs: BuildPdfSvgs(exportKind),
            IsTrial: IsTrial,
            DesignThemeId: SelectedDesignThemeId); // 選択中のデザインを反映
    }

    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
            return;
        }

        // 「保存先を毎回選択」がオンならフォルダダイアログを出す。
        string folder = PdfSaveFolderDisplay;
        // A cancelled dialog stops the export before any folder is stored. Without the picker, the
        // displayed folder is used as it is.
        if (AskPdfLocationEachTime)
        {
            string? picked = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", folder);
            if (picked is null)
            {
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            folder = picked;
        }
        // The folder is stored before the export runs, so a failed export still keeps the new
        // location.
        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);

        try
        {
            var exportKind = MapPreviewKind(kind);
            var request = new ReportExportRequest(
                CustomerName: LastChart.Profile.DisplayName,
                Theme: IntakeThemeText,
                RuleSetName: SelectedRuleSetName,
                ReadingText: string.IsNullOrEmpty(ReadingEditorText) ? PreviewText ?? "" : ReadingEditorText,
                SummaryLines: BuildReportLinesForKind(LastChart, exportKind),
                OutputDirectory: folder,
                Kind: exportKind,
                Profile: CurrentProfile(),
                ChartSvgs: BuildPdfSvgs(exportKind),
                IsTrial: IsTrial,
                DesignThemeId: SelectedDesignThemeId); // 選択中のデザインで作成

            ReportExportResultDto result = await _exportPdf.ExecuteAsync(request);
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Compatibility reports get only the compatibility graphics, or none when no compatibility
    /// result exists. Koyomi gets the mandala and then twelve monthly calendars. Every other kind
    /// gets the mandala, the annual and monthly graphs from the cached series, this month's
    /// calendar, and the lifetime wheel.
    /// </summary>
    private IReadOnlyList<string>? BuildPdfSvgs(ReportExportKind kind)
    {
        if (LastChart is null) return null;
        if (kind == ReportExportKind.Compatibility)
            return LastCompatibility is null ? null : SukuyoSvgBuilder.BuildCompatibilitySvgs(LastCompatibility);

        int thisYear = DateTime.Now.Year;
        var list = new List<string>
        {
            SukuyoSvgBuilder.BuildMandalaSvg(_lastChart!),
            SukuyoSvgBuilder.BuildAnnualGraphSvg(AnnualFortunes),
            SukuyoSvgBuilder.BuildMonthlyGraphSvg(MonthlyFortunes),
            // 今月（＝今日の属する月）のカレンダー
            SukuyoSvgBuilder.BuildDailyCalendarSvg(_engine.BuildDailyFortunes(_lastChart!, thisYear, DateTime.Now.Month), thisYear, DateTime.Now.Month),
        };
        if (kind == ReportExportKind.Koyomi)
        {
            // 今月から先の 12 ヶ月分の日別カレンダーを並べる。
            list = [SukuyoSvgBuilder.BuildMandalaSvg(_lastChart!)];
            DateOnly start = DateOnly.FromDateTime(DateTime.Today);
            for (int mi = 0; mi < 12; mi++)
            {
                // AddMonths rolls over into the next year. Starting in November, mi = 2 gives
                // January of the following year.
                DateOnly m = start.AddMonths(mi);
                list.Add(SukuyoSvgBuilder.BuildDailyCalendarSvg(_engine.BuildDailyFortunes(_lastChart!, m.Year, m.Month), m.Year, m.Month));
            }
        }
        else
        {
            list.Add(SukuyoSvgBuilder.BuildSankuLifetimeWheelSvg(_lastChart!, CurrentYearAnnualFortune));
        }
        return list;
    }

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        // Editor text is preferred. Only null falls back to the preview, so an empty editor string
        // does not.
        string? source = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(source))
        {
            StatusMessage = "仕上げ対象の鑑定文がありません。";
            return;
        }

        LocalTextPolishResultDto result = await _polishText.ExecuteAsync(source);
        // The polished text overwrites the editor, including any manual edits.
        ReadingEditorText = result.Text;
        StatusMessage = result.Mode;
    }
}
