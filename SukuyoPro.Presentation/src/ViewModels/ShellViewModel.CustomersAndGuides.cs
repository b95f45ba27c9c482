/*
 * Fills the reading-history and birthday-alert lists, registers clients from the intake form, and
 * assembles report chapters from a client's chart. Calls to the database-backed use cases block on
 * their tasks, and failures end in a status message rather than an exception. The report builders
 * are static and read only the chart plus the ShukuTables, SukuyoReadingMaster and RyohanLibrary
 * lookups, so they can run without any view state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Readings;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Presentation.Models;
using SukuyoPro.Presentation.Navigation;
using SukuyoPro.Rulesets;
using SukuyoPro.Text;
using SukuyoPro.Text.Library;

namespace SukuyoPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Clears the list first, so a missing selection or a failed load never leaves rows from the
    /// previously selected client.
    /// </summary>
    private void RefreshReadingHistory()
    {
        ReadingHistory.Clear();
        if (SelectedCustomer is null) { ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。"; return; }
        try
        {
            // Blocks on the async use case and asks for at most 50 sessions. Any exception jumps
            // to the catch, which keeps the rows added so far.
            System.Collections.Generic.IReadOnlyList<ReadingSessionDto> sessions =
                _listReadingSessions.ExecuteAsync(SelectedCustomer.CustomerId, 50).GetAwaiter().GetResult();
            foreach (ReadingSessionDto s in sessions)
            {
                // When a session's rule set is not in RuleSets, its raw RuleSetId is shown in
                // place of a display name.
                ReadingHistory.Add(new ReadingHistoryRow(s.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    s.Theme, RuleSets.FirstOrDefault(r => r.RuleSetId == s.RuleSetId)?.DisplayName ?? s.RuleSetId));
            }
            ReadingHistoryStatus = sessions.Count == 0
                ? SelectedCustomer.DisplayName + " 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴 {sessions.Count} 件";
        }
        catch
        {
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    /// <summary>今後30日の誕生日を顧客リストから集計する。</summary>
    [RelayCommand]
    private void RefreshCustomerAlerts()
    {
        BirthdayAlerts.Clear();
        DateOnly today = DateOnly.FromDateTime(DateTime.Today);
        foreach (CustomerListItem c in Customers)
        {
            DateOnly b = c.BirthDate;
            // Clamps the day to the month's length, so a Feb 29 birthday falls on Feb 28 in a
            // non-leap year.
            DateOnly next = new DateOnly(today.Year, b.Month, Math.Min(b.Day, DateTime.DaysInMonth(today.Year, b.Month)));
            // A birthday already past this year moves to next year. Example: today 2025-12-20 and
            // birth 1990-01-05 gives 2025-01-05, which is past, so next becomes 2026-01-05 with
            // diff 16.
            if (next < today) next = new DateOnly(today.Year + 1, b.Month, Math.Min(b.Day, DateTime.DaysInMonth(today.Year + 1, b.Month)));
            int diff = next.DayNumber - today.DayNumber;
            // Keeps birthdays from today (diff 0) through 30 days ahead inclusive.
            if (diff < 0 || diff > 30) continue;
            // The age the client reaches on that next birthday. In the example, 2026 minus 1990
            // gives 36.
            int age = next.Year - c.BirthDate.Year;
            BirthdayAlerts.Add(new CustomerAlert(c.DisplayName, $"{next:M/d}（あと{diff}日）", $"{age}歳の誕生日"));
        }
        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件";
    }


    /// <summary>
    /// Parses the intake form, enforces the trial cap, and tries to save to the database. It then
    /// always adds the client to both in-memory lists and selects them.
    /// </summary>
    [RelayCommand]
    private void CreateCustomer()
    {
        ReadingRequest? req = BuildReadingRequestFromIntake(out string? parseError);
        if (req is null) { StatusMessage = parseError!; return; }

        // The trial cap of 5 counts the in-memory list, so clients that only reached memory also
        // count.
        if (IsTrial && Customers.Count >= 5)
        { StatusMessage = $"体験版では顧客登録は{5}件までです。ライセンス認証で無制限になります（設定→ライセンス）。"; return; }

        Gender g = req.Gender;
        // The temporary id comes from the time of day down to milliseconds. It is replaced by the
        // database id only when the save succeeds.
        var item = new CustomerListItem($"C-{DateTime.Now:HHmmssfff}", req.DisplayName, "",
            req.BirthDate, req.BirthTime, GenderLabel(g), "未実行");
        // DB永続化（失敗しても一覧には追加。フォールバック時はメモリのみの旨を表示）
        string? saveError = null;
        try
        {
            CustomerDetailDto saved = _createCustomer.ExecuteAsync(new CreateCustomerRequest(
                req.DisplayName, "", req.BirthDate, req.BirthTime, g, "", "")).GetAwaiter().GetResult();
            item = item with { CustomerId = saved.CustomerId };
        }
        catch (Exception ex) { saveError = "DB保存に失敗したため一覧のみへ追加しました: " + ex.Message; }
        // New clients go to the top of both Customers and GroupMembers, so the two lists stay in
        // the same order.
        Customers.Insert(0, item);
        GroupMembers.Insert(0, new SelectableMember(item));
        SelectedCustomer = item;
        // A save failure is reported instead of the success text.
        StatusMessage = saveError ?? $"顧客「{req.DisplayName}」を登録しました。";
    }

    /// <summary>
    /// Normalises CRLF to LF, drops blank or whitespace-only lines, and returns the first `lines`
    /// of what remains. Null or blank text gives a placeholder.
    /// </summary>
    private static string FirstLines(string text, int lines)
        => string.IsNullOrWhiteSpace(text) ? "（鑑定文は未生成です）"
            : string.Join("\n", text.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0).Take(lines));

    private static string GenderLabel(Gender gender) => gender switch
    {
        Gender.Male => "男",
        Gender.Female => "女",
        _ => "不明"
    };

    /// <summary>
    /// Accepts slash or hyphen separators, with or without zero padding, using the invariant
    /// culture after trimming.
    /// </summary>
    private static bool TryParseDate(string? text, out DateOnly date)
        => DateOnly.TryParseExact(text?.Trim(), new[] { "yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d" },
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);


    /// <summary>
    /// One intro line comes first, then one line per SankuKind in enum order. A kind is skipped
    /// when the chart has no mansion in that relation.
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildDomainReadingReportLines(SukuyoChart chart)
    {
        var list = new System.Collections.Generic.List<ReadingLineDto>
        {
            new("領域リーディング", "この章について", "本ソフト独自の再構成", "三九の秘法（命・栄・衰・安・危・成・壊・友・親・業・胎）を6つの人生領域（健康・恋愛・家族・金運・仕事・学び）に対応づけた、本ソフト独自の整理です。伝統的な流派の区分ではなく、既存の三九関係の判定・意味づけをそのまま用いて並べ替えたものです。"),
        };
        foreach (SankuKind kind in System.Enum.GetValues<SankuKind>())
        {
            string domain = DomainByPairName[ShukuTables.PairNameOf(kind)];
            // Target mansions are sorted by id, so the joined name list is stable between runs.
            var targets = chart.RelationMap.Values.Where(r => r.Kind == kind).OrderBy(r => r.TargetShukuId)
                .Select(r => ShukuTables.Get(r.TargetShukuId).Name).ToList();
            if (targets.Count == 0) continue;
            list.Add(new ReadingLineDto("領域リーディング", domain + "｜" + ShukuTables.KindDisplayName(kind), string.Join("・", targets), SukuyoReadingMaster.SankuPairOverview(kind)));
        }
        return list;
    }

    /// <summary>組名に対応する三九秘法の種類の並び。</summary>
    private static IReadOnlyList<SankuKind> KindsInPairGroup(string pairName) => pairName switch
    {
        "命" => new[] { SankuKind.Mei },
        "栄親" => new[] { SankuKind.Ei, SankuKind.Shin },
        "友衰" => new[] { SankuKind.Sui, SankuKind.Yu },
        "安壊" => new[] { SankuKind.An, SankuKind.Kai },
        "危成" => new[] { SankuKind.Ki, SankuKind.Sei },
        _ => new[] { SankuKind.Gyo, SankuKind.Tai }
    };

    /// <summary>
    /// Three parts in order: an intro, six pair-group lines that are always emitted ("—" when the
    /// group has no mansions), and a month × weekday table.
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildRyohanFullGuideReportLines(SukuyoChart chart)
    {
        var list = new System.Collections.Generic.List<ReadingLineDto>
        {
            new("凌犯期間完全ガイド", "凌犯期間（七曜陵逼）とは", "年に数回・数日〜数十日", "凌犯期間（七曜陵逼）は、月と七曜星の巡り合わせのずれから生じる、すべての宿に同時に訪れる衰運期とされます。年に数回、数日から数十日にわたって続き、この期間中は通常の吉凶が反転します。通常は吉とされる「胎・栄・安・成・友・親」の日が注意日に変わり、逆に通常は凶とされる「衰・危・壊」の日が良い流れを迎えやすい日に変わります。凌犯期間は誰にでも巡ってくる期間であり、特定の人だけに起こる不運ではありません。この期間は、新規の契約や大きな決断を急ぐより、これまでの物事を見直し、足元を整える期間として過ごすことをおすすめします。"),
        };
        foreach (string pairName in new[] { "命", "栄親", "友衰", "安壊", "危成", "業胎" })
        {
            IReadOnlyList<SankuKind> groupKinds = KindsInPairGroup(pairName);
            var targets = chart.RelationMap.Values.Where(r => groupKinds.Contains(r.Kind)).OrderBy(r => r.TargetShukuId)
                .Select(r => ShukuTables.Get(r.TargetShukuId).Name).ToList();
            // The guide text is looked up by the group's first kind only. It falls back to an
            // empty body when not found.
            PremiumReadingEntry? guide = RyohanLibrary.FindRyohanGroup(groupKinds[0]);
            list.Add(new ReadingLineDto("凌犯期間完全ガイド", pairName + "の凌犯期間の心得", targets.Count == 0 ? "—" : string.Join("・", targets), guide?.Body ?? ""));
        }
        for (int month = 1; month <= 12; month++)
        {
            for (DayOfWeek day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
            {
                // Combinations with no defined range are left out of the table.
                ShukuTables.RyohanRange? range = ShukuTables.RyohanRangeOf(month, day);
                if (range is null) continue;
                // WeekdayNamesJa is indexed by the DayOfWeek value, where Sunday is 0.
                list.Add(new ReadingLineDto("凌犯期間ガイド一覧表", $"{month}月｜朔日が{WeekdayNamesJa[(int)day]}のとき", $"{range.Value.StartDay}日-{range.Value.EndDay}日", "旧暦月の朔日（1日）がこの曜日にあたる年に適用される凌犯期間パターンです（旧暦日基準）。"));
            }
        }
        return list;
    }

    public static IReadOnlyList<ReadingLineDto> BuildRokugaiFullGuideReportLines(SukuyoChart chart)
    {
        var list = new System.Collections.Generic.List<ReadingLineDto>
        {
            new("六害宿完全ガイド", "六害宿とは", "命・意・事・克・聚・同の6宿", "六害宿は、本命宿から三九循環で1・4・10・13・16・20番目にあたる6つの宿（命・意・事・克・聚・同）です。六害日は、六害宿にあたる日が凌犯期間と重なったときに生じる、特に注意が必要とされる日です。凌犯期間外の六害宿の日には、特別な凶意はありません。六害日にあたる日は、大きな決断・契約・勝負ごとを可能な範囲で見送り、心身のコンディションを整えることに意識を向けるとよいでしょう。過度に恐れる必要はなく、あくまで「慎重に構える日」として付き合うことをおすすめします。"),
        };
        // The loop stops at the shorter of the two lists. Entry i of RokugaiK is paired with entry
        // i of the chart's RokugaiShuku, so both must be in the same order.
        for (int i = 0; i < ShukuTables.RokugaiK.Count && i < chart.RokugaiShuku.Count; i++)
        {
            int k = ShukuTables.RokugaiK[i];
            ShukuInfo rokugaiShuku = chart.RokugaiShuku[i];
            PremiumReadingEntry? guide = RyohanLibrary.FindRokugai(k);
            // Uses RokugaiMeaning when RyohanLibrary has no entry for k.
            list.Add(new ReadingLineDto("六害宿完全ガイド", ShukuTables.RokugaiName[k] + "｜" + rokugaiShuku.Name, rokugaiShuku.Name, guide?.Body ?? SukuyoReadingMaster.RokugaiMeaning(k)));
        }
        return list;
    }
}
