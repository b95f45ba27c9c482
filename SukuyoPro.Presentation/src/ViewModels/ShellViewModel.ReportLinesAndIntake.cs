/*
 * Builds the report lines and handles client intake for the shell view model.
 * BuildReportLinesForKind starts from the common lines and then appends either the twelve-month
 * calendar lines or the lifetime decade lines plus the premium lines. The lifetime builders are
 * static and recalculate the chart through the engine with the yearly method forced, so the user's
 * chosen method is never changed. On the intake side, LoadCustomers fills Customers and
 * GroupMembers, and ApplyCustomerToIntake copies a selected client into the intake text fields.
 * BuildReadingRequestFromIntake later parses those fields into a ReadingRequest, or returns null
 * with an error message.
 */
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Presentation.Models;
using SukuyoPro.Text;
using SukuyoPro.Text.Library;

namespace SukuyoPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneKit.Presentation.ViewModels.FortuneShellViewModelBase
{
    /// <summary>
    /// Collects the daily rows for the current month and the next eleven. It then reports each
    /// unbroken run of IsRyohan days as one numbered period, followed by seven weekday lines of
    /// special-day keys.
    /// </summary>
    public IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildKoyomiReportLines(SukuyoChart chart)
    {
        var lines = new List<FortuneKit.Application.Operations.ReadingLineDto>();
        // 12か月分の暦を走査し、凌犯期間の連続区間を期間ごとに報告する。
        var start = DateOnly.FromDateTime(DateTime.Today);
        var rows = new List<DailyFortuneRow>();
        for (int m = 0; m < 12; m++)
        {
            // Only Year and Month of the anchor are read. AddMonths clamps the day (for example,
            // the 31st becomes the 30th), so a start late in the month still reaches every
            // following month.
            var anchor = start.AddMonths(m);
            rows.AddRange(_engine.BuildDailyFortunes(chart, anchor.Year, anchor.Month));
        }
        // Counts the periods emitted, numbers them, and decides whether the "none found" line is
        // needed.
        int no = 0;
        DateOnly? runStart = null, runEnd = null;
        // Emits the open run, if there is one, and always resets it. Runs are found by adjacency
        // in rows rather than by comparing dates, so consecutive Ryohan rows form one period even
        // across a month boundary.
        void FlushRun()
        {
            if (runStart is { } s && runEnd is { } e)
            {
                no++;
                lines.Add(new("凌犯期間", $"凌犯期間 {no}", $"{s:yyyy/MM/dd} - {e:yyyy/MM/dd}", "期間中は通常の吉凶が反転"));
            }
            runStart = runEnd = null;
        }
        runStart = runEnd = null;
        foreach (var r in rows)
        {
            if (r.IsRyohan)
            {
                // ??= keeps the first day of the run while runEnd advances every day. Example:
                // Ryohan on the 3rd, 4th and 5th and not on the 6th gives one line ending on the
                // 5th.
                runStart ??= r.Date;
                runEnd = r.Date;
            }
            else FlushRun();
        }
        // Closes a run that lasts up to the final row; without this, that run would be lost.
        FlushRun();
        // A placeholder row, so the section never appears empty.
        if (no == 0) lines.Add(new("凌犯期間", "今後12ヶ月", "該当期間なし", ""));

        // WeekdayNamesJa is indexed by (int)DayOfWeek, where Sunday is 0 and Saturday is 6.
        for (var wd = DayOfWeek.Sunday; wd <= DayOfWeek.Saturday; wd++)
        {
            var weekday = wd;
            // Maps the kind to its table and reads the selected and opposite keys for this
            // weekday. It prints one value when the two are equal and both, joined by ・,
            // otherwise.
            string SpecialDayKeys(SpecialDayKind kind)
            {
                var map = SukuyoLifeReadingMaster.SpecialKindToMap(kind);
                var (sel, opp) = SukuyoLifeReadingMaster.DayPairKeys(map, weekday);
                return sel == opp ? $"{sel}" : $"{sel}・{opp}";
            }
            lines.Add(new("特殊日", WeekdayNamesJa[(int)weekday],
                $"甘露日={SpecialDayKeys(SpecialDayKind.Kanro)}・金剛峯日={SpecialDayKeys(SpecialDayKind.Kongobu)}・羅刹日={SpecialDayKeys(SpecialDayKind.Rasetsu)}", ""));
        }
        return lines;
    }

    /// <summary>kind によってレポート行を組み合わせる。</summary>
    public IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildReportLinesForKind(SukuyoChart chart, FortuneKit.Application.Operations.ReportExportKind kind)
    {
        // Copies the common lines first, so kind-specific lines always follow them. Any other kind
        // returns only the common lines.
        var lines = new List<FortuneKit.Application.Operations.ReadingLineDto>(BuildReportLines(chart));
        if (kind == FortuneKit.Application.Operations.ReportExportKind.Koyomi)
            lines.AddRange(BuildKoyomiReportLines(chart));
        if (kind == FortuneKit.Application.Operations.ReportExportKind.Lifetime)
        {
            // Decade lines come before the premium lines. The premium list is empty when premium
            // content is disabled.
            lines.AddRange(BuildLifetimeReportLines(chart, _engine));
            lines.AddRange(BuildLifetimePremiumDeepDiveLines(chart, _engine));
        }
        return lines;
    }

    /// <summary>
    /// Index 9 also covers age 100, because the annual ranges hold 101 years (ages 0–100). Example:
    /// index 3 gives "30歳〜39歳".
    /// </summary>
    private static string DecadeRangeLabel(int decadeIndex) =>
        decadeIndex >= 9 ? "90歳〜100歳" : $"{decadeIndex * 10}歳〜{decadeIndex * 10 + 9}歳";

    /// <summary>生涯運の10年ごとブロック読み物を生成する（Lifetimeタブ用）。</summary>
    public static IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildLifetimeReportLines(
        SukuyoChart chart, ISukuyoCalculationEngine engine)
    {
        // Sections are appended in a fixed order: life overview, reading methods, one row per age,
        // decade summaries, then Rokugai and special-day guidance.
        var lines = new List<FortuneKit.Application.Operations.ReadingLineDto>();

        // ── 【一生の見取り図】 ──
        lines.Add(new("一生の見取り図", "本命宿",
            chart.Honmei.Name + "（" + chart.Honmei.ShortName + "宿）",
            chart.Honmei.GroupName + "・" + chart.Honmei.Shijin));
        lines.Add(new("一生の見取り図", "生年（旧暦）",
            chart.BirthLunar.Label, "月切り方式の基準"));
        lines.Add(new("一生の見取り図", "業宿（前世の因縁）",
            chart.GyoShuku.Name + "（" + chart.GyoShuku.ShortName + "）", "三九循環 k=10"));
        lines.Add(new("一生の見取り図", "胎宿（来世の縁）",
            chart.TaiShuku.Name + "（" + chart.TaiShuku.ShortName + "）", "三九循環 k=19"));
        lines.Add(new("一生の見取り図", "三生の要約",
            SukuyoReadingMaster.SanshoOverview(chart.Honmei, chart.GyoShuku, chart.TaiShuku), ""));

        // ── 【年運の読み方】比較して算定対象を選ぶための判定説明 ──
        lines.Add(new("年運の読み方", "27宿year方式",
            "その年の年宿（西暦年に対応する27宿の1つ）と本命宿との三九関係で、年ごとの運気を判定する方式です。",
            "既定方式・本命宿からの三九の秘法をそのまま年単位に適用"));
        lines.Add(new("年運の読み方", "九曜流年法",
            "生まれ年を起点に、羅睺・土曜・水曜・金曜・日曜・火曜・計都・月曜・木曜の九曜が9年周期でめぐるとする方式です。",
            "9年で1周し、大吉（日曜・木曜）〜大凶（羅睺・計都）の年回りが順にめぐる"));
        // One explanatory row per Kuyo value, in enum order.
        foreach (Kuyo k in Enum.GetValues<Kuyo>())
            lines.Add(new("年運の読み方",
                "九曜流年法｜" + ShukuTables.KuyoDisplayName(k),
                ShukuTables.KuyoDisplayName(k),
                SukuyoReadingMaster.KuyoYearMeaning(k)));

        // ── 【生涯10年ごとブロック】27宿year方式で生成（用法固定：生涯占い=year） ──
        int birthYear = chart.Profile.BirthDate.Year;
        // `with` builds a copied calculation with YearFortune set to Year, so chart.Calculation
        // itself stays as the user chose.
        var lifeChart = engine.Calculate(
            chart.Profile,
            chart.Calculation with { YearFortune = YearFortuneMethod.YearShuku27 });
        // 101 consecutive years from the birth year. From here on, the list index is treated as
        // the age.
        var annuals = engine.BuildAnnualRange(lifeChart, birthYear, 101);
        // 九曜流年法の年ごと宿（同じ行に並置）
        var kuyoChart = engine.Calculate(
            chart.Profile,
            chart.Calculation with { YearFortune = YearFortuneMethod.KuyoRyunen });
        // A second chart under the Kuyo method, so each age row can show both methods side by
        // side.
        var kuyoAnnuals = engine.BuildAnnualRange(kuyoChart, birthYear, 101);

        // 年齢帯ラベル：0..9歳 → "0歳〜9歳"、10..19歳 → "10歳〜19歳"、90歳〜100歳

        // 年齢ごとの読み物/ブロック（0..9, 10..19, 20..29, 30..39, 40..49, 50..59, 60..69, 70..79, 80..89, 90..100）
        for (int age = 0; age < annuals.Count && age < kuyoAnnuals.Count; age++)
        {
            // The clamp puts age 100 into the 90s block. Example: age 47 gives 47/10 = 4, so
            // "40歳〜49歳".
            int decadeIdx = Math.Min(age / 10, 9);
            string decadeLabel = DecadeRangeLabel(decadeIdx);
            var yearRow = annuals[age];
            var kuyoRow = kuyoAnnuals[age];
            // Shows a dash when the year has no KuyoStar.
            string kuyoText = kuyoRow.KuyoStar is { } kuyoStar ? ShukuTables.KuyoDisplayName(kuyoStar) + "（" + kuyoRow.Symbol + "）" : "—";
            lines.Add(new("生涯年代ブロック", $"{decadeLabel}｜{age}歳（{yearRow.DisplayYear}年）",
                yearRow.YearShuku?.ShortName + "宿・" + yearRow.Relation?.Label + "（" + yearRow.Symbol + "）",
                $"九曜流年法: {kuyoText}"));
        }

        // ブロックまとめ（最も高い年／最も注意年）
        for (int decadeIdx = 0; decadeIdx < 10; decadeIdx++)
        {
            // Uses the same index-as-age clamp, so the last block holds 11 years and the others
            // hold 10.
            var decade = annuals.Where((_, age) => Math.Min(age / 10, 9) == decadeIdx).ToList();
            if (decade.Count == 0) continue;
            string decadeLabel = DecadeRangeLabel(decadeIdx);
            // Both sorts are stable, so on a score tie the earliest year is chosen as highest and
            // also as lowest.
            var hi = decade.OrderByDescending(r => r.Score).First();
            var low = decade.OrderBy(r => r.Score).First();
            // Only the five listed symbols appear, in fixed order, and absent ones are skipped.
            // Example: three ◎ and seven ○ give "◎3・○7". Other symbols still count toward
            // decade.Count.
            var counts = decade.GroupBy(r => r.Symbol).ToDictionary(g => g.Key, g => g.Count());
            var summary = string.Join("・", new[] { "◎", "○", "△", "▲", "×" }
                .Select(s => counts.TryGetValue(s, out var n) ? $"{s}{n}" : null)
                .Where(s => s is not null));
            // Ages here come from DisplayYear minus the birth year, not from the list index.
            lines.Add(new("生涯年代まとめ", decadeLabel,
                $"{decade.Count}年間の内訳: {summary}",
                $"最も運気の高い年は{hi.DisplayYear}年（{hi.DisplayYear - birthYear}歳・{hi.Symbol}・{hi.Relation?.Label}）、" +
                $"注意が必要な年は{low.DisplayYear}年（{low.DisplayYear - birthYear}歳・{low.Symbol}）です。"));
        }

        // ── 【生涯六害宿指針】 ──
        for (int i = 0; i < ShukuTables.RokugaiK.Count && i < chart.RokugaiShuku.Count; i++)
        {
            // Pairs RokugaiK and chart.RokugaiShuku by position and stops at the shorter list. kNo
            // keys both the name table and the meaning text.
            int kNo = ShukuTables.RokugaiK[i];
            var shuku = chart.RokugaiShuku[i];
            lines.Add(new("生涯六害宿指針", $"{ShukuTables.RokugaiName[kNo]}｜{shuku.Name}",
                shuku.Name,
                SukuyoReadingMaster.RokugaiMeaning(kNo)));
        }

        lines.Add(new("生涯六害宿指針", "凌犯期間（七曜陵逼）", "年に数回・数日〜数十日",
            "凌犯期間（七曜陵逼）は、月と七曜星の巡り合わせのずれから生じる、すべての宿に同時に訪れる衰運期とされます。年に数回、数日から数十日にわたって続き、この期間中は通常の吉凶が反転します。通常は吉とされる「胎・栄・安・成・友・親」の日が注意日に変わり、逆に通常は凶とされる「衰・危・壊」の日が良い流れを迎えやすい日に変わります。凌犯期間は誰にでも巡ってくる期間であり、特定の人だけに起こる不運ではありません。この期間は、新規の契約や大きな決断を急ぐより、これまでの物事を見直し、足元を整える期間として過ごすことをおすすめします。"));
        lines.Add(new("生涯六害宿指針", "六害日", "六害宿×凌犯期間の重なり",
            "六害日は、六害宿にあたる日が凌犯期間と重なったときに生じる、特に注意が必要とされる日です。凌犯期間外の六害宿の日には、特別な凶意はありません。六害日にあたる日は、大きな決断・契約・勝負ごとを可能な範囲で見送り、心身のコンディションを整えることに意識を向けるとよいでしょう。過度に恐れる必要はなく、あくまで「慎重に構える日」として付き合うことをおすすめします。"));
        lines.Add(new("生涯六害宿指針", "甘露日", "大吉日",
            SukuyoReadingMaster.SpecialDayMeaning(SpecialDayKind.Kanro)));
        lines.Add(new("生涯六害宿指針", "金剛峯日", "吉日",
            SukuyoReadingMaster.SpecialDayMeaning(SpecialDayKind.Kongobu)));
        lines.Add(new("生涯六害宿指針", "羅刹日", "注意日",
            SukuyoReadingMaster.SpecialDayMeaning(SpecialDayKind.Rasetsu)));

        return lines;
    }

    /// <summary>生涯運の高度補強の知識行（Lifetimeタブ用）。</summary>
    public static IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildLifetimePremiumDeepDiveLines(
        SukuyoChart chart, ISukuyoCalculationEngine engine)
    {
        var lines = new List<FortuneKit.Application.Operations.ReadingLineDto>();
        const string deepGroup = "生涯本命宿深読み";
        const string deepAnnualGroup = "生涯年代深読み";
        const string deepAnnualShukuGroup = "生涯年運宿深読み";
        const string deepKuyoGroup = "生涯九曜深読み";
        const string deepRyoGroup = "生涯凌犯深読み";
        const string deepGetsuGroup = "生涯月運深読み";

        // With premium disabled, the result is an empty list.
        if (!PremiumReadingLibrary.Enabled)
            return lines;

        // ── 本命宿深読み ──
        foreach (string domain in new[] { "general", "personality", "love", "work", "money", "health" })
        {
            // Domains with no entry are skipped, and the order general → health is kept.
            var p = ShukuDomainLibrary.Find(chart.Honmei.Id, domain);
            if (p is null) continue;
            lines.Add(new(deepGroup, p.Title, p.Body, ""));
        }

        // ── 年代深読み・年運宿深読み ──
        int birthYear = chart.Profile.BirthDate.Year;
        // Repeats the Year-method recalculation, because this static method does not share results
        // with BuildLifetimeReportLines.
        var lifeChart = engine.Calculate(chart.Profile, chart.Calculation with { YearFortune = YearFortuneMethod.YearShuku27 });
        var annuals27 = engine.BuildAnnualRange(lifeChart, birthYear, 101);

        for (int decadeIdx = 0; decadeIdx < 10; decadeIdx++)
        {
            var rows = annuals27.Where((_, age) => Math.Min(age / 10, 9) == decadeIdx).ToList();
            if (rows.Count == 0) continue;

            // Only each decade's highest-scoring year is expanded. On ties, the earliest year wins
            // because the sort is stable.
            var maxRow = rows.OrderByDescending(r => r.Score).First();
            if (maxRow.Relation is { } rel)
            {
                // A relation without a distance (命・業・胎) is looked up by the "jikan" scene; all
                // other distances are looked up by kind and distance.
                var entry = rel.Distance == SankuDistance.None
                    ? SankuRelationLibrary.FindByScene(rel.Kind, "jikan")
                    : SankuRelationLibrary.FindByDistance(rel.Kind, rel.Distance);
                if (entry is not null)
                    lines.Add(new(deepAnnualGroup, DecadeRangeLabel(decadeIdx), entry.Title, entry.Body));
            }
            if (maxRow.YearShuku is { } ys)
            {
                // The "way" entry for that year's shuku. It is skipped when the year has no
                // YearShuku or no entry exists.
                var wayEntry = AnnualShukuLibrary.Find(ys.Id, "way");
                if (wayEntry is not null)
                    lines.Add(new(deepAnnualShukuGroup, DecadeRangeLabel(decadeIdx), wayEntry.Title, wayEntry.Body));
            }
        }

        // ── 九曜 ──
        foreach (Kuyo k in Enum.GetValues<Kuyo>())
        {
            var e = KuyoLibrary.Find(k, "theme");
            if (e is not null)
                lines.Add(new(deepKuyoGroup, ShukuTables.KuyoDisplayName(k), e.Title, e.Body));
        }

        // ── 凌犯 ──
        foreach (var (groupLabel, kind) in new[]
        {
            ("命", SankuKind.Mei), ("栄親", SankuKind.Ei), ("友衰", SankuKind.Yu),
            ("安壊", SankuKind.An), ("危成", SankuKind.Ki), ("業胎", SankuKind.Gyo)
        })
        {
            // Each pair adds up to two rows under the same label: the Ryohan group text and the
            // monthly "way" text.
            var r = RyohanLibrary.FindRyohanGroup(kind);
            if (r is not null)
                lines.Add(new(deepRyoGroup, groupLabel, r.Title, r.Body));

            var g = GetsuNichiLibrary.FindGetsuun(kind, "way");
            if (g is not null)
                lines.Add(new(deepGetsuGroup, groupLabel, g.Title, g.Body));
        }

        return lines;
    }

    public ReadingRequest? BuildReadingRequestFromIntake(out string? error)
    {
        error = null;
        // The first failure ends the call with null and sets error. A non-null result always comes
        // with a null error.
        if (!TryParseDate(IntakeBirthDateText, out var birthDate))
        {
            error = "生年月日は yyyy/MM/dd 形式で入力してください。";
            return null;
        }
        // The trial range check runs only after the date has parsed.
        if (IsTrial && !FortuneKit.Licensing.TrialInputPolicy.IsAllowed(birthDate))
        {
            error = FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage;
            return null;
        }

        TimeOnly? birthTime = null;
        // An empty or unparsable time is not an error; the request simply has no birth time.
        if (TimeOnly.TryParse(IntakeBirthTimeText?.Trim(), out var t))
        {
            birthTime = t;
        }

        // Any other text, including empty text, maps to Unknown.
        FortuneKit.Domain.Gender gender = IntakeGenderText?.Trim() switch
        {
            "男" or "男性" => FortuneKit.Domain.Gender.Male,
            "女" or "女性" => FortuneKit.Domain.Gender.Female,
            _ => FortuneKit.Domain.Gender.Unknown
        };

        // Blank fields fall back to default labels; non-blank fields are trimmed.
        string displayName = string.IsNullOrWhiteSpace(IntakeDisplayName) ? "ご相談者" : IntakeDisplayName.Trim();
        string theme = string.IsNullOrWhiteSpace(IntakeThemeText) ? "総合" : IntakeThemeText.Trim();

        return new ReadingRequest(displayName, birthDate, birthTime, gender, SelectedRuleSetId, theme);
    }

    private void LoadCustomers()
    {
        // Cleared first, so a repeated load does not duplicate entries.
        Customers.Clear();
        try
        {
            // Waits synchronously, first on store initialization and then on the search. Any
            // exception leaves Customers with whatever was added before it.
            _initializeCustomerStore.ExecuteAsync().GetAwaiter().GetResult();
            var list = _searchCustomers.ExecuteAsync(new FortuneKit.Application.Customers.CustomerSearchQuery("", int.MaxValue, 0)).GetAwaiter().GetResult();
            foreach (var dto in list)
            {
                Customers.Add(new CustomerListItem(
                    dto.CustomerId,
                    dto.DisplayName,
                    dto.Kana,
                    dto.BirthDate,
                    dto.BirthTime,
                    GenderLabel(dto.Gender),
                    string.IsNullOrWhiteSpace(dto.LastReadingTheme) ? "未実行" : dto.LastReadingTheme));
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客データの読み込みに失敗しました: " + ex.Message;
            // DB初期化に失敗しても起動は継続する。
            // 診断起動中はスクリーンショット用にサンプル履歴を同梱する。
        }

        // Samples are added only when nothing was loaded, including after a store failure, and
        // only for a diagnostic launch.
        if (Customers.Count == 0 && IsDiagnosticLaunch())
        {
            foreach (var sample in SampleCustomers())
                Customers.Add(sample);
        }

        // Rebuilt from the final Customers list, so samples become selectable members too.
        GroupMembers.Clear();
        foreach (var c in Customers)
        {
            GroupMembers.Add(new SelectableMember(c));
        }
    }

    /// <summary>
    /// Any command-line argument at all counts as a diagnostic launch.
    /// </summary>
    private static bool IsDiagnosticLaunch()
        => Environment.GetCommandLineArgs().Length > 1;

    /// <summary>
    /// Eight fixed entries, all without a birth time.
    /// </summary>
    private static IEnumerable<CustomerListItem> SampleCustomers()
    {
        yield return new CustomerListItem(
            "C-001", "佐藤 太郎", "サトウ タロウ", new DateOnly(1985, 6, 15), null,
            "男", "総合");
        yield return new CustomerListItem(
            "C-002", "鈴木 花子", "スズキ ハナコ", new DateOnly(1987, 9, 22), null,
            "女", "恋愛・結婚");
        yield return new CustomerListItem(
            "C-003", "田中 美咲", "タナカ ミサキ", new DateOnly(1990, 2, 3), null,
            "女", "仕事・転職");
        yield return new CustomerListItem(
            "C-004", "山本 健", "ヤマモト ケン", new DateOnly(1978, 11, 22), null,
            "男", "総合");
        yield return new CustomerListItem(
            "C-005", "高橋 優子", "タカハシ ユウコ", new DateOnly(1992, 4, 10), null,
            "女", "金運");
        yield return new CustomerListItem(
            "C-006", "伊藤 隆", "イトウ タカシ", new DateOnly(1972, 8, 30), null,
            "男", "仕事・転職");
        yield return new CustomerListItem(
            "C-007", "小林 美智子", "コバヤシ ミチコ", new DateOnly(1965, 3, 25), null,
            "女", "健康");
        yield return new CustomerListItem(
            "C-008", "中村 駿", "ナカムラ シュン", new DateOnly(2000, 7, 7), null,
            "男", "未実行");
    }

    /// <summary>
    /// A null selection leaves the fields unchanged. The date is written as yyyy/MM/dd, the format
    /// the intake parse error asks for. A missing time becomes empty text, which
    /// BuildReadingRequestFromIntake treats as no time.
    /// </summary>
    private void ApplyCustomerToIntake(CustomerListItem? customer)
    {
        if (customer is null) return;
        IntakeDisplayName = customer.DisplayName;
        IntakeBirthDateText = customer.BirthDate.ToString("yyyy/MM/dd");
        IntakeBirthTimeText = customer.BirthTime?.ToString("HH:mm") ?? "";
        IntakeGenderText = customer.GenderLabel;
    }
}
