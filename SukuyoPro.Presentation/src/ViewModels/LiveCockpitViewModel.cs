/*
 * Turns a computed chart, a customer id and the reading text (all passed to SetChart) into
 * one-line summaries for the birth data, the mansions and the year, month and day outlook. It also
 * splits the reading text into headed sections filtered by the selected theme, and loads that
 * customer's note history. When AppEdition.IsPremium is false, the chart and text are dropped and
 * every note command only sets a status message. A Stopwatch times the session, and its elapsed
 * seconds are stored with each new note. Notes go through ICockpitNoteStore keyed by the customer
 * id that SetChart records, so SetChart must run before notes can be listed or saved; every add,
 * edit and delete reloads the whole history, newest first.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.Services;
using SukuyoPro.Application.Operations;
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Presentation.Navigation;

namespace SukuyoPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピット用ビューモデル。
/// 施術・鑑定中に、本命盤の中から「探したい情報」をテーマで絞り込んで素早く参照でき、
/// 経過タイマー付きの鑑定メモを作り、顧客ごとの履歴に保存する。
/// プロプレミアム版（AppEdition.IsPremium）限定のクライアント機能。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    private readonly ISukuyoCalculationEngine _engine;
    private readonly ICockpitNoteStore _noteStore;
    private readonly IConfirmationDialog? _confirmationDialog;
    private SukuyoChart? _chart;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _customerName = string.Empty;

    [ObservableProperty]
    private string _summaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";

    [ObservableProperty]
    private string _birthLine = string.Empty;

    [ObservableProperty]
    private string _honmeiLine = string.Empty;

    [ObservableProperty]
    private string _rokugaiLine = string.Empty;

    [ObservableProperty]
    private string _thisYearLine = string.Empty;

    [ObservableProperty]
    private string _thisMonthLine = string.Empty;

    [ObservableProperty]
    private string _todayLine = string.Empty;

    /// <summary>きょう注意が必要なとき（六害宿・羅刹日・吉凶取りの凶日）に真。通知灯の点灯に使う。</summary>
    [ObservableProperty]
    private bool _isCautionToday;

    /// <summary>
    /// Holds one label from ThemeLabels; every change re-filters Sections through
    /// OnSelectedThemeChanged, including when BeginEditSelectedNote restores a note's theme.
    /// </summary>
    [ObservableProperty]
    private string _selectedTheme;

    [ObservableProperty]
    private string _cycleNoteLine = "顧客を選び、鑑定を実行すると周期メモが表示されます。";

    [ObservableProperty]
    private string _noteText = string.Empty;

    [ObservableProperty]
    private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";

    [ObservableProperty]
    private CockpitNoteListItem? _selectedNote;

    /// <summary>
    /// Empty when no note is being edited; BeginEditSelectedNote sets it and UpdateSelectedNote
    /// requires it, and saving, updating, deleting or switching customer clears it.
    /// </summary>
    [ObservableProperty]
    private string _editingEntryId = string.Empty;

    [ObservableProperty]
    private bool _isTimerRunning;

    [ObservableProperty]
    private string _elapsedLabel = "00:00";

    /// <summary>
    /// Raw reading text, split again on every RefreshSections; kept empty outside the premium
    /// edition so no sections are produced.
    /// </summary>
    private string _readingText = string.Empty;
    /// <summary>
    /// Key for every note-store call; empty means no customer is selected, which blocks loading and
    /// saving.
    /// </summary>
    private string _customerId = string.Empty;
    private readonly Stopwatch _stopwatch = new();

    public LiveCockpitViewModel(
        ISukuyoCalculationEngine engine,
        ICockpitNoteStore noteStore,
        IConfirmationDialog? confirmationDialog = null)
    {
        _engine = engine;
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;
        ThemeLabels = ThemeFilters.Select(t => t.Label).ToList();
        Sections = new System.Collections.ObjectModel.ObservableCollection<CockpitReadingSection>();
        NoteHistory = new System.Collections.ObjectModel.ObservableCollection<CockpitNoteListItem>();
        // Writes the backing field rather than the property, so the change hook (and with it
        // RefreshSections) does not run inside the constructor.
        _selectedTheme = ThemeLabels[0];
    }

    public IReadOnlyList<string> ThemeLabels { get; }

    public System.Collections.ObjectModel.ObservableCollection<CockpitReadingSection> Sections { get; }

    public System.Collections.ObjectModel.ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    /// <summary>「選択した日」。既定は今日。差し替え可能。</summary>
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    // ---- 鑑定コンテキスト ----

    /// <summary>鑑定が更新されたときに呼ぶ。鑑定本文の分割・周期メモ・メモ履歴を読み込み直す。</summary>
    public void SetChart(SukuyoChart? chart, string customerId, string readingText)
    {
        // 顧客が変わったら、施術計測とメモ編集を初期化する。
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            // Compared ordinally with the previous id, so a different customer starts with a
            // zeroed timer and an empty draft instead of inheriting the last customer's elapsed
            // time and text; re-sending the same customer keeps both.
            ResetTimer();
            NoteText = string.Empty;
            EditingEntryId = string.Empty;
            SelectedNote = null;
        }

        // Outside the premium edition neither the chart nor the text is kept, which makes
        // RefreshSections return an empty list.
        _chart = AppEdition.IsPremium ? chart : null;
        _customerId = customerId;
        _readingText = AppEdition.IsPremium ? (readingText ?? string.Empty) : string.Empty;

        HasChart = chart is not null;
        if (chart is null || !AppEdition.IsPremium)
        {
            SummaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
            CustomerName = string.Empty;
            BirthLine = string.Empty;
            HonmeiLine = string.Empty;
            RokugaiLine = string.Empty;
            ThisYearLine = string.Empty;
            ThisMonthLine = string.Empty;
            TodayLine = string.Empty;
            IsCautionToday = false;
            CycleNoteLine = "顧客を選び、鑑定を実行すると周期メモが表示されます。";
            Sections.Clear();
        }
        else
        {
            CustomerName = chart.Profile.DisplayName;
            BirthLine = $"{chart.Profile.BirthDate:yyyy年M月d日}生まれ・{GenderLabel(chart.Profile.Gender)}　{chart.BirthLunar.Label}";
            HonmeiLine = $"本命宿 {chart.Honmei.Name}（{chart.Honmei.ShortName}）・業宿 {chart.GyoShuku.Name}・胎宿 {chart.TaiShuku.Name}";
            // When the calculation settings disable rokugai, a fixed sentence replaces the list of
            // mansion names.
            RokugaiLine = chart.Calculation.UseRokugai
                ? "六害宿：" + string.Join("・", chart.RokugaiShuku.Select(s => s.Name))
                : "今回の流派設定では六害宿を使用していません。";

            // Today's date is read once and used for the snapshot, the today line and the cycle
            // note, so all three describe the same day even across midnight.
            var today = NowProvider();
            var snapshot = SukuyoCockpitSnapshotBuilder.Build(_engine, chart, today);
            ThisYearLine = $"{snapshot.ThisYear.DisplayYear}年　{snapshot.ThisYear.Label}（{snapshot.ThisYear.Symbol}）";
            // ThisMonth can be null; a fallback sentence is shown instead, and a leap month gets
            // an extra tag.
            ThisMonthLine = snapshot.ThisMonth is null
                ? "月運の情報がありません。"
                : $"{snapshot.ThisMonth.MonthShuku.ShortName}宿（{snapshot.ThisMonth.Relation.Label}・{snapshot.ThisMonth.Symbol}）{(snapshot.ThisMonth.IsLeapMonth ? "〈閏月〉" : string.Empty)}";

            var specialLabel = snapshot.Today.SpecialDay == SpecialDayKind.None
                ? string.Empty
                : "・" + SpecialDayLabel(snapshot.Today.SpecialDay);
            TodayLine = $"{snapshot.Today.Symbol}　{today:M月d日}　{snapshot.Today.DayShuku.ShortName}宿（{snapshot.Today.Relation.Label}）{specialLabel}";
            // Any one of the three conditions turns the caution light on: today is a rokugai bad
            // day, a Rasetsu special day, or not effectively lucky.
            IsCautionToday = snapshot.Today.IsRokugaiKyo
                || snapshot.Today.SpecialDay == SpecialDayKind.Rasetsu
                || !snapshot.Today.EffectiveKichi;

            SummaryLine = $"{CustomerName} 様　{HonmeiLine}";
            RefreshSections();
            RefreshCycleNote(chart, today);
        }

        // Runs in both branches, so the note status always reflects the current edition and
        // customer even when no chart is shown.
        RefreshNoteHistory();
    }

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    /// <summary>
    /// Generated hook from the ObservableProperty attribute; it fires only when the value actually
    /// changes.
    /// </summary>
    partial void OnSelectedThemeChanged(string value) => RefreshSections();

    // ---- 鑑定本文の分割・絞り込み ----

    private void RefreshSections()
    {
        Sections.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            return;
        }

        // A label that matches nothing yields the default tuple, whose Keywords is null, so the ??
        // falls back to the first theme's keywords.
        var keywords = ThemeFilters.FirstOrDefault(t => t.Label == SelectedTheme).Keywords ?? ThemeFilters[0].Keywords;
        // A section is kept only if its body is not blank and its heading contains at least one
        // keyword as an ordinal substring; for example, the 対人 theme keeps any heading containing
        // 六害宿.
        foreach (var (heading, body) in ReadingTextSections.Split(_readingText))
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                continue;
            }

            if (!keywords.Any(k => heading.Contains(k, StringComparison.Ordinal)))
            {
                continue;
            }

            Sections.Add(new CockpitReadingSection(heading, body));
        }
    }

    private void RefreshCycleNote(SukuyoChart chart, DateOnly asOf)
    {
        // The lunar year of asOf selects which monthly tables to build; the following year's table
        // is added so a month near year end still has a successor.
        int year = _engine.ToLunar(asOf).LunarYear;

        // 「数ヶ月先まで」を見渡せるよう、当年と翌年の月運表を連結して今日の月から先を取る。
        var rows = _engine.BuildMonthlyFortunes(chart, year)
            .Concat(_engine.BuildMonthlyFortunes(chart, year + 1))
            .OrderBy(m => m.StartDate)
            .ToList();
        // StartDate and EndDate are both compared inclusively, so asOf falling on a boundary date
        // still matches; -1 means no row covers asOf.
        int index = rows.FindIndex(m => m.StartDate <= asOf && m.EndDate >= asOf);
        if (index < 0)
        {
            CycleNoteLine = "今月の月運データを取得できませんでした。";
            return;
        }

        var current = rows[index];
        string line = $"今月の月運宿は{current.MonthShuku.ShortName}宿（{current.Relation.Label}）。";
        // Rows are sorted by StartDate, so the next row is the next month in time, possibly drawn
        // from the following year's table.
        if (index + 1 < rows.Count)
        {
            var next = rows[index + 1];
            line += $"次は{next.StartDate:M月d日}から{next.MonthShuku.ShortName}宿へ切り替わります（{next.Relation.Label}）。";
        }
        else
        {
            line += "次の月運の情報は取得できませんでした。";
        }

        CycleNoteLine = line;
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }

        try
        {
            // Entries are listed newest first; the display string shows SavedAt converted to local
            // time, the theme, the elapsed time as formatted by FormatElapsed and the text on a
            // second line.
            foreach (var entry in _noteStore.Load(_customerId).OrderByDescending(e => e.SavedAt))
            {
                NoteHistory.Add(new CockpitNoteListItem(
                    entry.EntryId,
                    entry.SavedAt,
                    entry.Theme,
                    entry.ElapsedSeconds,
                    entry.Text,
                    $"{entry.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{entry.Theme}・{FormatElapsed(entry.ElapsedSeconds)}）\n{entry.Text}"));
            }

            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            // Every exception is caught here, so a failed load shows only a message, and
            // NoteHistory keeps whatever entries were added before the failure.
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    // ---- タイマー ----

    [RelayCommand]
    private void StartTimer()
    {
        // Returning early on a running stopwatch leaves the accumulated time untouched; after
        // StopTimer, Start resumes adding to the previous elapsed time.
        if (_stopwatch.IsRunning)
        {
            return;
        }

        _stopwatch.Start();
        IsTimerRunning = true;
        // Updates the label immediately instead of waiting for the next screen tick.
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        // Stop keeps the elapsed time, so the label freezes on its value and a later save still
        // records it.
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    /// <summary>画面側のタイマー周期から呼ぶ。停止中もラベルを更新できる。</summary>
    public void Tick()
    {
        // When the stopwatch is reset and idle the label is left alone, so it stays at the 00:00
        // set by ResetTimer; seconds are truncated, so 59.9 s shows as 00:59.
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
        {
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
        }
    }

    // ---- 鑑定メモ履歴 ----

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }

        try
        {
            // A new entry is stamped with the current time, the selected theme, the truncated
            // elapsed seconds and the trimmed text; its id is S- followed by 32 hex digits from
            // the N format. Saving while editing creates a separate entry and abandons the edit.
            var entry = new CockpitNoteEntry(
                DateTimeOffset.Now,
                SelectedTheme,
                (int)_stopwatch.Elapsed.TotalSeconds,
                NoteText.Trim(),
                $"S-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = string.Empty;
            EditingEntryId = string.Empty;
            ResetTimer();
            RefreshNoteHistory();
            // Set after RefreshNoteHistory so this confirmation replaces the entry-count message
            // that the reload wrote.
            NoteStatus = $"{CustomerName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = $"メモの保存に失敗しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }

        EditingEntryId = SelectedNote.EntryId;
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }

        // The entry is looked up in the loaded list, not the store, so a stale list reports
        // not-found; the original SavedAt and ElapsedSeconds are kept, and only the theme and text
        // change.
        var selected = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (selected is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }

        try
        {
            var updated = new CockpitNoteEntry(
                selected.SavedAt,
                SelectedTheme,
                selected.ElapsedSeconds,
                NoteText.Trim(),
                selected.EntryId);
            _noteStore.Update(_customerId, updated);
            NoteText = string.Empty;
            EditingEntryId = string.Empty;
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = $"メモの更新に失敗しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }

        // Without a dialog the deletion goes ahead unasked; a declined confirmation returns
        // without changing the status.
        if (_confirmationDialog is not null
            && !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
        {
            return;
        }

        try
        {
            // Deletes the highlighted entry, not the one in EditingEntryId, and clears any draft
            // in case it belonged to the deleted note.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = string.Empty;
            EditingEntryId = string.Empty;
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = $"メモの削除に失敗しました: {ex.Message}";
        }
    }

    // ---- 整形ヘルパー ----

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input is clamped to zero; 125 seconds gives 02:05, and from one hour the hour
        // is added, so 3725 seconds gives 1:02:05.
        var span = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return span.Hours > 0
            ? span.ToString(@"h\:mm\:ss")
            : span.ToString(@"mm\:ss");
    }

    /// <summary>
    /// Any value other than Male or Female falls to the unknown label.
    /// </summary>
    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別不明",
    };

    /// <summary>
    /// None and any unlisted kind map to an empty string; SetChart only calls this when the kind is
    /// not None.
    /// </summary>
    private static string SpecialDayLabel(SpecialDayKind kind) => kind switch
    {
        SpecialDayKind.Kanro => "甘露日",
        SpecialDayKind.Kongobu => "金剛峯日",
        SpecialDayKind.Rasetsu => "羅刹日",
        _ => string.Empty,
    };

    // テーマ名と、鑑定本文で使われている節名（見出し）のキーワードの対応。
    private static readonly (string Label, string[] Keywords)[] ThemeFilters =
    {
        ("総合", new[] { "総論", "本命宿から見る人物像", "三生（命・業・胎）", "日運・月運・年運の読み方", "結びに" }),
        ("恋愛・結婚", new[] { "恋愛・結婚", "本命宿から見る人物像" }),
        ("仕事・転職", new[] { "仕事・転職", "本命宿から見る人物像" }),
        ("対人", new[] { "対人", "六害宿", "七科分宿" }),
        ("金運", new[] { "金運", "本命宿から見る人物像" }),
        ("健康", new[] { "健康", "本命宿から見る人物像" }),
        ("開運・択日", new[] { "開運・択日", "特殊日", "日運（週）", "今年の年運" }),
    };
}
