/*
 * Turns a computed SukuyoChart into lecturer-kit material. BuildSteps fills five fixed calculation
 * steps with the chart's own values, and BuildQuiz builds seven multiple-choice questions from the
 * chart and ShukuTables. Every varying choice comes from the birth date's DayNumber plus a
 * per-question offset, which MakeChoices uses to pick distractors and Shuffle uses to order them,
 * so the output depends only on the chart and the level. The level decides which steps are masked
 * on the worksheet and whether four or seven questions are returned.
 */
using System.Globalization;
using SukuyoPro.Application.Operations;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Application.Learning;

/// <summary>
/// 宿曜講師キット（組込版）の教材本文を生成する。
/// 計算手順（生年月日→旧暦→本命宿→業宿・胎宿→六害宿）と、三九関係・特殊日を含むクイズを作る。
/// </summary>
public static class LecturerKitContentBuilder
{
    /// <summary>
    /// Returns the same five steps in calculation order at both levels. Step 3 is always masked,
    /// while steps 4 and 5 are masked only for Intermediate.
    /// </summary>
    public static IReadOnlyList<LecturerKitStepDto> BuildSteps(SukuyoChart chart, LecturerKitLevel level)
    {
        ArgumentNullException.ThrowIfNull(chart);

        var lunar = chart.BirthLunar;
        // The month seed is the shuku fixed to the lunar month's first day; steps 2 and 3 show it
        // as the starting point of the count.
        var monthSeed = ShukuTables.Get(ShukuTables.MonthSeedShukuIdOf(lunar.LunarMonth));
        // Any level other than Intermediate is treated as beginner, here and in BuildQuiz.
        var isIntermediate = level == LecturerKitLevel.Intermediate;

        var steps = new List<LecturerKitStepDto>();
        steps.Add(new LecturerKitStepDto("1", "生年月日を旧暦（天保暦）に変換する",
            "宿曜占星術は旧暦の月・日を基準に本命宿を算出します（月の満ち欠けを基準にした暦）。",
            $"{chart.Profile.BirthDate:yyyy年M月d日}（新暦） → 旧暦へ変換",
            lunar.Label, IsMasked: false));
        steps.Add(new LecturerKitStepDto("2", "旧暦月の朔日（1日）の宿＝月切りseedを求める",
            "旧暦の月ごとに朔日の宿があらかじめ決まっています（月ごとに固定・27宿の中の1つ）。",
            $"旧暦{lunar.LunarMonth}月の朔日の宿",
            $"{monthSeed.Name}（{monthSeed.ShortName}）", IsMasked: false));
        steps.Add(new LecturerKitStepDto("3", "本命宿を求める（宿曜鑑定すべての起点）",
            "月切りseedの宿を1日目として、生まれた日（旧暦の日）まで27宿を順番に進めます。",
            $"{monthSeed.ShortName}宿を1日目として旧暦{lunar.LunarDay}日目まで進める",
            $"{chart.Honmei.Name}（{chart.Honmei.ShortName}）", IsMasked: true));
        steps.Add(new LecturerKitStepDto("4", "三九の秘法で業宿・胎宿を求める",
            "本命宿を基準に27宿を9つずつ3ブロックに分け、三九循環上の位置（k）で関係を読みます。業宿はk=10、胎宿はk=19の位置です。",
            "本命宿（" + chart.Honmei.ShortName + "）からk=10-19の位置を数える",
            $"業宿={chart.GyoShuku.Name}（{chart.GyoShuku.ShortName}）・胎宿={chart.TaiShuku.Name}（{chart.TaiShuku.ShortName}）",
            isIntermediate));
        steps.Add(new LecturerKitStepDto("5", "六害宿（6箇所）を求める",
            "本命宿から見て三九循環上のk=1,4,10,13,16,20の位置にある宿が六害宿です（命-意-事-克-聚-同）。",
            "本命宿（" + chart.Honmei.ShortName + "）からk=1,4,10,13,16,20の位置を数える",
            string.Join("・", chart.RokugaiShuku.Select(s => s.Name + "（" + s.ShortName + "）")),
            isIntermediate));
        return steps;
    }

    /// <summary>
    /// All seven questions are built before the list is trimmed, so questions 5–7 are still
    /// computed for beginners. Each question passes dayNumber plus its own number as its seed.
    /// </summary>
    public static IReadOnlyList<LecturerKitQuizDto> BuildQuiz(SukuyoChart chart, LecturerKitLevel level)
    {
        ArgumentNullException.ThrowIfNull(chart);

        // 講師キットのクイズは問題文に当日（date）を使わず、生年月日（DayNumber）を固定乱数 seed に使う。
        // 固定 seed なので生成は全面的に決定的（同じ生年月日と level なら常に同じ問題・順序になる）。
        int dayNumber = chart.Profile.BirthDate.DayNumber;
        var quiz = new List<LecturerKitQuizDto>();

        // The correct keyword is in this pool too; MakeChoices skips it, so the distractors are
        // other shuku keywords.
        var keywordPool = ShukuTables.All.Select(s => s.Keywords).Distinct().ToList();
        quiz.Add(new LecturerKitQuizDto("1",
            $"本命宿{chart.Honmei.Name}のキーワードは？",
            MakeChoices(chart.Honmei.Keywords, keywordPool, dayNumber + 1),
            chart.Honmei.Keywords,
            $"{chart.Honmei.Name}（Id={chart.Honmei.Id}）の象意キーワードです。本命宿は生まれた日（旧暦）で決まる、宿曜鑑定すべての起点です。"));

        var groupPool = ShukuTables.All.Select(s => s.GroupName).Distinct().ToList();
        quiz.Add(new LecturerKitQuizDto("2",
            $"本命宿{chart.Honmei.Name}の七科分宿グループは？",
            MakeChoices(chart.Honmei.GroupName, groupPool, dayNumber + 2),
            chart.Honmei.GroupName,
            "27宿を性質で7グループに分けたうちの1つです。相性の副読みに使います。"));

        var shukuPool = ShukuTables.All.Select(s => s.Name).Distinct().ToList();
        quiz.Add(new LecturerKitQuizDto("3",
            "業宿（前世の因縁を表す宿）はどれ？",
            MakeChoices(chart.GyoShuku.Name, shukuPool, dayNumber + 3),
            chart.GyoShuku.Name,
            "業宿は三九循環上のk=10の位置にある宿です。"));

        quiz.Add(new LecturerKitQuizDto("4",
            "胎宿（来世への縁を表す宿）はどれ？",
            MakeChoices(chart.TaiShuku.Name, shukuPool, dayNumber + 4),
            chart.TaiShuku.Name,
            "胎宿は三九循環上のk=19の位置にある宿です。通常時は吉の扱いとされます。"));

        var kPool = Enumerable.Range(1, 27).Except(ShukuTables.RokugaiK).Select(k => k.ToString(CultureInfo.InvariantCulture)).ToList();
        // The answer is one entry of ShukuTables.RokugaiK, picked by (dayNumber + 5) modulo its
        // count. The distractors come from the k values from 1 to 27 that are not rokugai
        // positions, as strings.
        var rokugaiAnswer = ShukuTables.RokugaiK[Math.Abs(dayNumber + 5) % ShukuTables.RokugaiK.Count];
        quiz.Add(new LecturerKitQuizDto("5",
            "六害宿の位置（三九循環上のk）に該当するのはどれ？",
            MakeChoices(rokugaiAnswer.ToString(CultureInfo.InvariantCulture), kPool, dayNumber + 5),
            rokugaiAnswer.ToString(CultureInfo.InvariantCulture),
            "六害宿はk=1,4,10,13,16,20の6箇所です（命-意-事-克-聚-同）。この宿の日が凌犯期間と重なると六害日になります。"));

        // Yields a shuku id from 1 to 27. For dayNumber 738000, 738006 % 27 = 15, so the id is 16.
        int relatedShukuId = Math.Abs(dayNumber + 6) % 27 + 1;
        // Relies on RelationMap holding an entry for every id from 1 to 27.
        var relation = chart.RelationMap[relatedShukuId];
        var relatedShuku = ShukuTables.Get(relatedShukuId);
        var relationPool = chart.RelationMap.Values.Select(r => r.PairName).Distinct().ToList();
        quiz.Add(new LecturerKitQuizDto("6",
            $"本命宿{chart.Honmei.Name}から見て{relatedShuku.Name}との三九関係は？",
            MakeChoices(relation.PairName, relationPool, dayNumber + 6),
            relation.PairName,
            $"三九の秘法で本命宿から{relatedShuku.ShortName}宿までの位置（k={relation.K}）から求まる関係です。"));

        // Scans all 7 × 27 weekday/shuku combinations, Sunday first, and keeps only those with a
        // special-day kind. The list order, and so the picked answer, is therefore fixed for a
        // given dayNumber.
        var specialPairs = new List<(DayOfWeek Weekday, int ShukuId, SpecialDayKind Kind)>();
        foreach (DayOfWeek weekday in Enum.GetValues<DayOfWeek>())
        {
            for (int shukuId = 1; shukuId <= 27; shukuId++)
            {
                var kind = ShukuTables.SpecialDayOf(weekday, shukuId);
                if (kind != SpecialDayKind.None)
                {
                    specialPairs.Add((weekday, shukuId, kind));
                }
            }
        }
        // If no combination had a special-day kind, the modulo by zero would throw
        // DivideByZeroException.
        var answer = specialPairs[Math.Abs(dayNumber + 7) % specialPairs.Count];
        var answerShuku = ShukuTables.Get(answer.ShukuId);
        // With only three labels in the pool, this question gets at most three choices.
        var specialPool = new[] { "甘露日", "金剛峯日", "羅刹日" };
        var answerLabel = SpecialDayLabel(answer.Kind);
        quiz.Add(new LecturerKitQuizDto("7",
            WeekdayName(answer.Weekday) + "×" + answerShuku.ShortName + "宿の組合せは、何日？",
            MakeChoices(answerLabel, specialPool, dayNumber + 7),
            answerLabel,
            "特殊日（甘露日-金剛峯日-羅刹日）は、曜日と日宿の組合せだけで決まります。"));

        // 初級は前半4問、中級は7問すべて。
        return level != LecturerKitLevel.Intermediate ? quiz.Take(4).ToList() : quiz;
    }

    /// <summary>
    /// Kinds without a label, including None, map to an empty string.
    /// </summary>
    private static string SpecialDayLabel(SpecialDayKind kind) => kind switch
    {
        SpecialDayKind.Kanro => "甘露日",
        SpecialDayKind.Kongobu => "金剛峯日",
        SpecialDayKind.Rasetsu => "羅刹日",
        _ => string.Empty
    };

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

    /// <summary>
    /// Puts the correct answer first, then walks the pool in a circle starting at |seed| mod count.
    /// It adds candidates that differ from the answer and from those already taken, until there are
    /// four items or the pool runs out, so small pools give fewer than four choices. Example: 27
    /// shuku names with seed 738003 start at index 12.
    /// </summary>
    private static IReadOnlyList<LecturerKitQuizChoiceDto> MakeChoices(string correct, IReadOnlyList<string> pool, int seed)
    {
        var items = new List<(string Text, bool IsCorrect)> { (correct, true) };
        // Math.Max stops an empty pool from dividing by zero; the loop then adds nothing, and only
        // the correct answer remains.
        int start = Math.Abs(seed) % Math.Max(1, pool.Count);
        for (int i = 0; i < pool.Count && items.Count < 4; i++)
        {
            string candidate = pool[(start + i) % pool.Count];
            if (candidate != correct && items.All(x => x.Text != candidate))
            {
                items.Add((candidate, false));
            }
        }

        return Shuffle(items, seed);
    }

    /// <summary>
    /// A Fisher–Yates shuffle driven by a Random seeded with the same seed, so the order can be
    /// reproduced. Positions are then labelled ①–④, which needs at most four items.
    /// </summary>
    private static IReadOnlyList<LecturerKitQuizChoiceDto> Shuffle(IReadOnlyList<(string Text, bool IsCorrect)> items, int seed)
    {
        var list = items.ToList();
        var random = new Random(seed);
        for (int i = list.Count - 1; i > 0; i--)
        {
            int swapIndex = random.Next(i + 1);
            (list[i], list[swapIndex]) = (list[swapIndex], list[i]);
        }

        string[] labels = ["①", "②", "③", "④"];
        return list.Select((x, i) => new LecturerKitQuizChoiceDto(labels[i], x.Text, x.IsCorrect)).ToList();
    }
}
