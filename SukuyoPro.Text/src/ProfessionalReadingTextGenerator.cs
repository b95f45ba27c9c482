/*
 * Assembles two long Japanese reading reports as plain text by appending titled sections to one
 * StringBuilder in a fixed order. Generate walks a single SukuyoChart through overview, honmei,
 * sansho, rokugai, shichika, fortune, theme and closing sections. GenerateCompatibility walks a
 * SukuyoCompatibilityResult through cross-relation, sansho, rokugai, group, theme-score and advice
 * sections. The static helpers share no state: each reads phrasing from SukuyoReadingMaster and
 * ShukuTables. The chart's Calculation flags (UseRokugai, UseSpecialDays, UseRyohan, YearFortune)
 * decide which paragraphs appear, and premium sections add library passages only when
 * PremiumReadingLibrary.Enabled is true and a matching entry exists.
 */
using System.Text;
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Text.Library;

namespace SukuyoPro.Text;

/// <summary>
/// 三九の秘法・三生・凌犯期間・六害宿などの技法から、
/// テーマ別の単体鑑定文と、三九関係別の相性鑑定文を組み立てる実装。
/// </summary>
public sealed partial class ProfessionalReadingTextGenerator : IProfessionalReadingTextGenerator
{
    /// <summary>
    /// The order of the Append calls is the order of sections in the output. The theme is resolved
    /// once, so the heading, the theme section and both premium domain lookups all see the same
    /// label.
    /// </summary>
    public string Generate(SukuyoChart chart, string theme)
    {
        // Only the chart is checked here; a null or blank theme is accepted because ResolveTheme
        // turns it into "総合".
        ArgumentNullException.ThrowIfNull(chart);

        var sb = new StringBuilder();
        // This fallback name is passed to every section that addresses the reader by name.
        string name = string.IsNullOrWhiteSpace(chart.Profile.DisplayName)
            ? "ご相談者"
            : chart.Profile.DisplayName;
        // From here on, only the resolved label is used, never the raw theme string.
        string themeLabel = ResolveTheme(theme);

        AppendOverview(sb, chart, name, themeLabel);
        AppendHonmei(sb, chart);
        AppendHonmeiPremiumDeepDive(sb, chart);
        AppendSansho(sb, chart);
        AppendRokugai(sb, chart, name);
        AppendRokugaiPremiumDeepDive(sb, chart);
        AppendShichika(sb, chart, name);
        AppendUnsei(sb, chart, name);
        AppendYearPremiumDeepDive(sb, chart);
        AppendSpecialDayPremiumDeepDive(sb, chart, themeLabel);
        AppendWeekPremiumDeepDive(sb, chart, themeLabel);
        AppendThemeDeepDive(sb, chart, themeLabel, name);
        AppendThemePremiumDeepDive(sb, chart, themeLabel);
        AppendClosing(sb, chart, name);

        // Every section ends its lines with AppendLine, so TrimEnd strips the final newline and
        // any trailing blank separator.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Mirrors Generate, but every relation-driven paragraph below reads result.AtoB; BtoA only
    /// appears in the cross and rokugai sentences.
    /// </summary>
    public string GenerateCompatibility(SukuyoCompatibilityResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var sb = new StringBuilder();
        SukuyoChart a = result.A;
        SukuyoChart b = result.B;
        // Separate fallbacks keep the two people distinguishable when either display name is
        // blank.
        string nameA = string.IsNullOrWhiteSpace(a.Profile.DisplayName) ? "お一人目" : a.Profile.DisplayName;
        string nameB = string.IsNullOrWhiteSpace(b.Profile.DisplayName) ? "お二人目" : b.Profile.DisplayName;

        AppendCompatOverview(sb, result, nameA, nameB);
        AppendCompatCross(sb, result, nameA, nameB);
        AppendCompatCrossPremiumDeepDive(sb, result);
        AppendCompatGroupPremiumDeepDive(sb, result);
        AppendCompatSansho(sb, result, nameA, nameB);
        AppendCompatRokugai(sb, result, nameA, nameB);
        AppendCompatGroup(sb, result, nameA, nameB);
        AppendCompatThemes(sb, result);
        AppendCompatAdvice(sb, result, nameA, nameB);

        // Removes the trailing newline left by AppendCompatAdvice, which adds no blank separator.
        return sb.ToString().TrimEnd();
    }

    // ----- 単体鑑定の各節 -----

    private static void AppendOverview(StringBuilder sb, SukuyoChart chart, string name, string themeLabel)
    {
        sb.AppendLine($"【総論（{themeLabel}）】");
        // ThemeIntro is keyed on the resolved label, so an unmatched theme gets the "総合"
        // introduction.
        sb.AppendLine($"{name}様の本命宿は{chart.Honmei.Name}（{chart.BirthLunar.Label}）です。{SukuyoReadingMaster.ThemeIntro(themeLabel)}");
        // Keywords is a comma-separated string; FormatKeywords splits it, trims entries and drops
        // empty ones, so "a, b,,c" becomes "a・b・c".
        sb.AppendLine(
            "宿曜占星術では、生まれた日の旧暦に基づいて割り当てられる27の宿から、その方の資質や運勢の傾向を読み解きます。" +
            $"本命宿は月切り方式（旧暦月の朔日を基準に、日数分だけ27宿を順にたどる方式）で算出しており、{chart.Honmei.ShortName}宿は「{FormatKeywords(chart.Honmei.Keywords)}」を象意に持つ宿です。");
        sb.AppendLine($"四神方位では{chart.Honmei.Shijin}に属し、七科分宿では{chart.Honmei.GroupName}に分類されます。");
        AppendBlank(sb);
    }

    private static void AppendHonmei(StringBuilder sb, SukuyoChart chart)
    {
        ShukuInfo honmei = chart.Honmei;

        sb.AppendLine("【本命宿から見る人物像】");
        // Personality, Strength and Weakness are all looked up by Honmei.Id, so two charts with
        // the same honmei get identical text here.
        sb.AppendLine(SukuyoReadingMaster.Personality(honmei.Id));
        sb.AppendLine($"強みは、{SukuyoReadingMaster.Strength(honmei.Id)}");
        sb.AppendLine($"一方で注意したい点として、{SukuyoReadingMaster.Weakness(honmei.Id)}");
        sb.AppendLine($"象意としては「{FormatKeywords(honmei.Keywords)}」が中心で、一言でいえば「{honmei.ShortSummary}」という宿です。");
        AppendBlank(sb);
    }

    private static void AppendHonmeiPremiumDeepDive(StringBuilder sb, SukuyoChart chart)
    {
        // Every premium section starts with this same gate; when it is false, the section adds
        // nothing, not even a heading.
        if (!PremiumReadingLibrary.Enabled) return;

        // "personality" is the domain key for this library lookup; a missing entry skips the whole
        // section.
        PremiumReadingEntry? entry = ShukuDomainLibrary.Find(chart.Honmei.Id, "personality");
        if (entry is null) return;

        sb.AppendLine("【本命宿の深読み（プロプレミアム解説文庫）】");
        sb.AppendLine(entry.Body);
        AppendBlank(sb);
    }

    private static void AppendSansho(StringBuilder sb, SukuyoChart chart)
    {
        sb.AppendLine("【三生（命・業・胎）から見る人生の物語】");
        // SanshoOverview receives all three shuku, while the next two lines describe gyo and tai
        // on their own.
        sb.AppendLine(SukuyoReadingMaster.SanshoOverview(chart.Honmei, chart.GyoShuku, chart.TaiShuku));
        sb.AppendLine(SukuyoReadingMaster.GyoShukuMeaning(chart.GyoShuku));
        sb.AppendLine(SukuyoReadingMaster.TaiShukuMeaning(chart.TaiShuku));
        AppendBlank(sb);
    }

    private static void AppendRokugai(StringBuilder sb, SukuyoChart chart, string name)
    {
        sb.AppendLine("【六害宿】");
        // When UseRokugai is off, the heading is still written, followed only by a notice pointing
        // to the school setting.
        if (chart.Calculation.UseRokugai)
        {
            // Lists the chart's own RokugaiShuku names in the order that collection yields them.
            sb.AppendLine($"{name}様の六害宿（命・意・事・克・聚・同の6宿）は、{string.Join("・", chart.RokugaiShuku.Select(s => s.Name))}です。");
            sb.AppendLine(
                "六害宿は、平時には特別な凶意を持たない宿ですが、後述する凌犯期間と重なったときにのみ、注意が必要とされる「六害日」として意味を持ちます。" +
                "6宿それぞれの意味を知っておくことで、該当する日が巡ってきたときに落ち着いて備えることができます。");
            // The loop runs over the fixed ShukuTables.RokugaiK, not the chart's RokugaiShuku, so
            // these lines are the same for every chart. Each element both indexes RokugaiName and
            // keys RokugaiMeaning.
            foreach (int shukuId in ShukuTables.RokugaiK)
            {
                sb.AppendLine($"・{ShukuTables.RokugaiName[shukuId]}：{SukuyoReadingMaster.RokugaiMeaning(shukuId)}");
            }
        }
        else
        {
            sb.AppendLine("今回の流派設定では六害宿の判定を使用していません。六害宿を用いた鑑定をご希望の場合は、流派設定をご確認ください。");
        }
        AppendBlank(sb);
    }

    private static void AppendRokugaiPremiumDeepDive(StringBuilder sb, SukuyoChart chart)
    {
        if (!PremiumReadingLibrary.Enabled) return;
        // Both gates must pass: the premium passages are only meaningful when the chart uses
        // rokugai at all.
        if (!chart.Calculation.UseRokugai) return;

        // Each RokugaiK element is looked up in RyohanLibrary, missing entries are dropped, and
        // table order is kept.
        var bodies = ShukuTables.RokugaiK
            .Select(RyohanLibrary.FindRokugai)
            .Where(e => e is not null)
            .Select(e => e!.Body)
            .ToList();
        // The heading is written only if at least one passage was found.
        if (bodies.Count == 0) return;

        sb.AppendLine("【六害宿の深読み（プロプレミアム解説文庫）】");
        foreach (string body in bodies) sb.AppendLine(body);
        AppendBlank(sb);
    }

    private static void AppendShichika(StringBuilder sb, SukuyoChart chart, string name)
    {
        sb.AppendLine("【七科分宿（性質グループ）】");
        ShukuInfo honmei = chart.Honmei;
        // ShichikaDescription supplies the group-specific sentence appended after the
        // classification.
        sb.AppendLine($"{name}様の本命宿（{honmei.ShortName}宿）は、七科分宿では「{honmei.GroupName}」に分類されます。{ShichikaDescription(honmei.Group)}");
        sb.AppendLine(
            "七科分宿は、27宿を気質の似通ったグループに分けたもので、対人関係や相性を読む際の副読みとして活用できます。" +
            "同じグループに属する宿の人とは根底の気質が通じやすく、異なるグループの人とは、違いを補い合う関係になりやすいとされます。");
        AppendBlank(sb);
    }

    private static void AppendUnsei(StringBuilder sb, SukuyoChart chart, string name)
    {
        sb.AppendLine("【日運・月運・年運の読み方】");
        sb.AppendLine(
            "宿曜占星術の運勢は、本命宿から見た「その日・その月・その年の宿」への三九関係で読みます。" +
            "三九の秘法では、命・業・胎に加え、栄・衰・安・危・成・壊・友・親の11種の関係があり、" +
            "このうち「栄・親」「友・衰」「安・壊」「危・成」の4ペアはそれぞれ盤上の距離（近距離・中距離・遠距離）によってニュアンスが変わります。");
        // The three week meanings are concatenated in the fixed order yakudo, hakai, saisei to
        // match the sentence that introduces them.
        sb.AppendLine(
            $"27日を1周期とする日運は、命を起点とする「躍動の週」、業を起点とする「破壊の週」、胎を起点とする「再生の週」の3つの週に分かれます。" +
            $"{SukuyoReadingMaster.WeekMeaning(SankuWeek.Yakudo)}{SukuyoReadingMaster.WeekMeaning(SankuWeek.Hakai)}{SukuyoReadingMaster.WeekMeaning(SankuWeek.Saisei)}");

        // The special-day paragraph appears only when the chart's calculation enables special
        // days.
        if (chart.Calculation.UseSpecialDays)
        {
            sb.AppendLine(
                $"曜日と宿の組み合わせによっては、甘露日・金剛峯日・羅刹日という特別な日が巡ってきます。" +
                $"{SukuyoReadingMaster.SpecialDayMeaning(SpecialDayKind.Kanro)}{SukuyoReadingMaster.SpecialDayMeaning(SpecialDayKind.Kongobu)}{SukuyoReadingMaster.SpecialDayMeaning(SpecialDayKind.Rasetsu)}");
        }

        if (chart.Calculation.UseRyohan)
        {
            sb.AppendLine(
                "凌犯期間（七曜陵逼）は、月と七曜星の巡り合わせのずれから生じる、すべての宿に同時に訪れる衰運期とされます。" +
                "年に数回、数日から数十日にわたって続き、この期間中は通常の吉凶が反転します。" +
                "通常は吉とされる「胎・栄・安・成・友・親」の日が注意日に変わり、逆に通常は凶とされる「衰・危・壊」の日が良い流れを迎えやすい日に変わります。" +
                "凌犯期間は誰にでも巡ってくる期間であり、特定の人だけに起こる不運ではありません。" +
                "この期間は、新規の契約や大きな決断を急ぐより、これまでの物事を見直し、足元を整える期間として過ごすことをおすすめします。");
            // The rokugai-day paragraph is nested, so it needs both UseRyohan and UseRokugai to be
            // on.
            if (chart.Calculation.UseRokugai)
            {
                sb.AppendLine(
                    "六害日は、六害宿にあたる日が凌犯期間と重なったときに生じる、特に注意が必要とされる日です。" +
                    "凌犯期間外の六害宿の日には、特別な凶意はありません。" +
                    "六害日にあたる日は、大きな決断・契約・勝負ごとを可能な範囲で見送り、心身のコンディションを整えることに意識を向けるとよいでしょう。" +
                    "過度に恐れる必要はなく、あくまで「慎重に構える日」として付き合うことをおすすめします。");
            }
        }

        // The label only distinguishes YearShuku27 from everything else, but the kuyo year detail
        // below runs only when the method is exactly KuyoRyunen.
        bool isYear27Suku = chart.Calculation.YearFortune == YearFortuneMethod.YearShuku27;
        sb.AppendLine(
            "年運は「" + (isYear27Suku ? "27宿year方式" : "九曜流年法") + "」で読んでいます。" +
            (isYear27Suku
                ? "毎年、旧暦正月を境に年の宿が1つずつ順に移り変わり、本命宿との三九関係でその年の基調を読みます。"
                : "数え年を9で割った余りに応じて九曜星（羅睺・土・水・金・日・火・計都・月・木）が巡り、9年周期で吉凶の傾向を読みます。"));
        if (chart.Calculation.YearFortune == YearFortuneMethod.KuyoRyunen)
        {
            AppendKuyoYear(sb, chart, name);
        }
        // This pointer to the calendars is written regardless of which year method is in use.
        sb.AppendLine("具体的な日運・月運・年運カレンダーは、運勢シートや開運カレンダー（択日ナビ）でご確認いただけます。");
        AppendBlank(sb);
    }

    private static void AppendKuyoYear(StringBuilder sb, SukuyoChart chart, string name)
    {
        // The year comes from the local clock at generation time, so the same chart yields
        // different text in different years.
        int currentYear = DateTime.Now.Year;
        // Counting age is the calendar-year difference plus one: born 1990 and read in 2025 gives
        // 2025 − 1990 + 1 = 36. A birth year after the current year gives a value below 1, and
        // nothing is written.
        int kazoeAge = currentYear - chart.Profile.BirthDate.Year + 1;
        if (kazoeAge < 1) return;

        // KuyoOf maps the counting age to a kuyo; the same value feeds both the display name and
        // the meaning text.
        Kuyo kuyo = ShukuTables.KuyoOf(kazoeAge);
        sb.AppendLine($"{currentYear}年の{name}様は数え{kazoeAge}歳で、九曜流年法では「{ShukuTables.KuyoDisplayName(kuyo)}」の年にあたります。");
        sb.AppendLine(SukuyoReadingMaster.KuyoYearMeaning(kuyo));
    }

    private static void AppendYearPremiumDeepDive(StringBuilder sb, SukuyoChart chart)
    {
        if (!PremiumReadingLibrary.Enabled) return;

        // Uses the same local-clock year as AppendKuyoYear, so both sections agree within one run.
        int currentYear = DateTime.Now.Year;
        string? body;
        if (chart.Calculation.YearFortune == YearFortuneMethod.YearShuku27)
        {
            // Under YearShuku27, the year shuku depends only on the calendar year, not the chart,
            // and its passage is looked up under "way".
            int yearShukuId = ShukuTables.YearShukuIdOf(currentYear);
            body = AnnualShukuLibrary.Find(yearShukuId, "way")?.Body;
        }
        else
        {
            // Any other method repeats the counting-age formula and skips the section when the age
            // is below 1; the passage is looked up under "theme".
            int kazoeAge = currentYear - chart.Profile.BirthDate.Year + 1;
            if (kazoeAge < 1) return;
            Kuyo kuyo = ShukuTables.KuyoOf(kazoeAge);
            body = KuyoLibrary.Find(kuyo, "theme")?.Body;
        }
        // A missing library entry on either branch omits the section.
        if (body is null) return;

        sb.AppendLine("【今年の年運の深読み（プロプレミアム解説文庫）】");
        sb.AppendLine(body);
        AppendBlank(sb);
    }

    private static void AppendWeekPremiumDeepDive(StringBuilder sb, SukuyoChart chart, string themeLabel)
    {
        if (!PremiumReadingLibrary.Enabled) return;

        // Uses DayDomainForTheme, whose mapping differs from DomainForTheme, so the week and theme
        // premium sections may read different domains.
        string domain = DayDomainForTheme(themeLabel);
        // The three weeks are queried in fixed order; weeks without an entry for the domain are
        // dropped.
        var bodies = new[] { SankuWeek.Yakudo, SankuWeek.Hakai, SankuWeek.Saisei }
            .Select(week => GetsuNichiLibrary.FindNichiun(week, domain))
            .Where(e => e is not null)
            .Select(e => e!.Body)
            .ToList();
        if (bodies.Count == 0) return;

        sb.AppendLine("【日運（週）の深読み（プロプレミアム解説文庫）】");
        foreach (string body in bodies) sb.AppendLine(body);
        AppendBlank(sb);
    }

    /// <summary>
    /// Here "恋愛・結婚" maps to "personality", and "金運", "開運・択日" and "総合" all fall through to
    /// "general".
    /// </summary>
    private static string DayDomainForTheme(string themeLabel) => themeLabel switch
    {
        "恋愛・結婚" => "personality",
        "仕事・転職" => "work",
        "対人" => "personality",
        "健康" => "health",
        _ => "general"
    };

    /// <summary>
    /// The switch strings must match ResolveTheme's candidates exactly; "総合" and any unlisted label
    /// take the default branch.
    /// </summary>
    private static void AppendThemeDeepDive(StringBuilder sb, SukuyoChart chart, string themeLabel, string name)
    {
        sb.AppendLine($"【テーマ別の深掘り（{themeLabel}）】");
        int honmeiId = chart.Honmei.Id;
        switch (themeLabel)
        {
            case "恋愛・結婚":
                sb.AppendLine(SukuyoReadingMaster.Romance(honmeiId));
                break;
            case "仕事・転職":
                sb.AppendLine(SukuyoReadingMaster.Work(honmeiId));
                break;
            case "対人":
                sb.AppendLine(SukuyoReadingMaster.Interpersonal(honmeiId));
                break;
            case "金運":
                sb.AppendLine(SukuyoReadingMaster.Money(honmeiId));
                break;
            case "健康":
                sb.AppendLine(SukuyoReadingMaster.Health(honmeiId));
                // The health branch always adds the advice to consult a medical institution after
                // the shuku-specific text.
                sb.AppendLine("体調に不安がある場合は、必ず医療機関にご相談ください。");
                break;
            case "開運・択日":
                sb.AppendLine(SukuyoReadingMaster.Kaiun(honmeiId));
                sb.AppendLine("具体的な吉日・注意日は、開運カレンダー（択日ナビ）で期間を指定して検索できます。大切な予定を決める際の参考としてご活用ください。");
                break;
            default:
                // The default branch writes one combined sentence that ends with the Kaiun text
                // for the honmei.
                sb.AppendLine($"{name}様の本命宿（{chart.Honmei.ShortName}宿）を中心に、恋愛・仕事・対人・金運・健康・開運の各面を総合すると、{SukuyoReadingMaster.Kaiun(honmeiId)}");
                break;
        }
        AppendBlank(sb);
    }

    private static void AppendThemePremiumDeepDive(StringBuilder sb, SukuyoChart chart, string themeLabel)
    {
        if (!PremiumReadingLibrary.Enabled) return;

        // DomainForTheme gives romance "love" and money "money", unlike DayDomainForTheme.
        string domain = DomainForTheme(themeLabel);

        // The lookup is keyed by the honmei id plus the domain; a missing pair omits the section.
        PremiumReadingEntry? entry = ShukuDomainLibrary.Find(chart.Honmei.Id, domain);
        if (entry is null) return;

        sb.AppendLine($"【テーマ別の深読み（{themeLabel}・プロプレミアム解説文庫）】");
        sb.AppendLine(entry.Body);
        AppendBlank(sb);
    }

    /// <summary>
    /// Labels not listed here, including "総合", map to "general", the same as "開運・択日".
    /// </summary>
    private static string DomainForTheme(string themeLabel) => themeLabel switch
    {
        "恋愛・結婚" => "love",
        "仕事・転職" => "work",
        "対人" => "personality",
        "金運" => "money",
        "健康" => "health",
        "開運・択日" => "general",
        _ => "general"
    };

    /// <summary>
    /// This is the last single-person section, so it adds no blank line; TrimEnd in Generate would
    /// remove one anyway.
    /// </summary>
    private static void AppendClosing(StringBuilder sb, SukuyoChart chart, string name)
    {
        sb.AppendLine("【結びに】");
        // Names the honmei, gyo, tai and group values taken from the chart, so the summary matches
        // the earlier sections.
        sb.AppendLine($"{name}様の鑑定は、本命宿（{chart.Honmei.Name}）・三生（業宿：{chart.GyoShuku.Name}／胎宿：{chart.TaiShuku.Name}）・七科分宿（{chart.Honmei.GroupName}）を軸に、" +
                      "宿曜占星術の伝統的な技法（三九の秘法・六害宿・凌犯期間・特殊日）を組み合わせてお伝えしました。");
        sb.AppendLine(
            "宿曜占星術は、生まれ持った宿の性質と、日々巡る宿の縁をどう活かすかを読み解く技法です。" +
            "ここでお伝えした内容は、これからの選択をより良いものにするための地図としてお使いください。" +
            "将来の結果や成果を保証するものではなく、医療・法律・税務・投資などの専門的判断の代替にもなりません。健康・お金・契約など重要な決定については、必ず各分野の専門家にご相談ください。");
        sb.AppendLine("三生が示す自分自身の物語を大切にしながら、日々の宿の巡りを穏やかに活かしていくことが、長い目で見た運気の底上げにつながります。");
    }

    // ----- 相性鑑定の各節 -----

    private static void AppendCompatOverview(StringBuilder sb, SukuyoCompatibilityResult result, string nameA, string nameB)
    {
        sb.AppendLine("【相性鑑定の総論】");
        sb.AppendLine(
            $"{nameA}様（本命宿：{result.A.Honmei.Name}）と{nameB}様（本命宿：{result.B.Honmei.Name}）の相性を、" +
            "三九の秘法による双方向の関係（AからBを見た関係とBからAを見た関係）を軸に、三生や七科分宿の組み合わせも副読みとして読み解きます。");
        // TotalScore and Summary come already computed on the result; this method only formats
        // them.
        sb.AppendLine($"総合スコアは{result.TotalScore}点（100点満点・宿曜の伝統的な吉凶をもとにした本ソフト独自の数値化）です。{result.Summary}");
        AppendBlank(sb);
    }

    private static void AppendCompatCross(StringBuilder sb, SukuyoCompatibilityResult result, string nameA, string nameB)
    {
        sb.AppendLine("【本命宿同士の三九関係】");
        // Both labels are printed, but only AtoB.Kind and AtoB.Distance select the explanatory
        // text that follows.
        SankuRelation atoB = result.AtoB;
        SankuRelation btoA = result.BtoA;

        sb.AppendLine($"{nameA}様の本命宿（{result.A.Honmei.ShortName}宿）から見た{nameB}様の本命宿（{result.B.Honmei.ShortName}宿）の関係は「{atoB.Label}」です。" +
                      $"{nameB}様の本命宿から見た{nameA}様の本命宿の関係は「{btoA.Label}」となり、宿曜の三九の秘法では、この2つの関係は必ず対になって現れます。");
        // The pair overview is keyed on AtoB.Kind alone.
        sb.AppendLine(SukuyoReadingMaster.SankuPairOverview(atoB.Kind));

        // Kinds without a distance skip the nuance; an empty nuance string is also skipped.
        if (atoB.Distance != SankuDistance.None)
        {
            string nuance = SukuyoReadingMaster.SankuDistanceNuance(atoB.Kind, atoB.Distance);
            if (!string.IsNullOrEmpty(nuance))
            {
                sb.AppendLine(nuance);
            }
        }
        sb.AppendLine("本命宿同士の関係は、二人の関係性の土台となる、最も基本的な相性の指標です。日常的な付き合い方や、第一印象からの発展のしやすさを主に映すとされます。");
        AppendBlank(sb);
    }

    private static void AppendCompatCrossPremiumDeepDive(StringBuilder sb, SukuyoCompatibilityResult result)
    {
        if (!PremiumReadingLibrary.Enabled) return;

        SankuRelation atoB = result.AtoB;
        // Relations without a distance fall back to the "nichijo" scene entry; the others are
        // looked up by kind and distance.
        PremiumReadingEntry? entry = atoB.Distance == SankuDistance.None
            ? SankuRelationLibrary.FindByScene(atoB.Kind, "nichijo")
            : SankuRelationLibrary.FindByDistance(atoB.Kind, atoB.Distance);
        if (entry is null) return;

        sb.AppendLine("【三九関係の深読み（プロプレミアム解説文庫）】");
        sb.AppendLine(entry.Body);
        AppendBlank(sb);
    }

    private static void AppendCompatGroupPremiumDeepDive(StringBuilder sb, SukuyoCompatibilityResult result)
    {
        if (!PremiumReadingLibrary.Enabled) return;

        SankuRelation atoB = result.AtoB;
        // Five fixed perspective keys are queried in this order; perspectives without an entry for
        // AtoB.Kind are dropped.
        var bodies = new[] { "friend", "romance", "colleague", "family", "longterm" }
            .Select(perspective => CompatGroupLibrary.Find(atoB.Kind, perspective))
            .Where(e => e is not null)
            .Select(e => e!.Body)
            .ToList();
        if (bodies.Count == 0) return;

        sb.AppendLine("【三九関係グループの深読み（プロプレミアム解説文庫）】");
        foreach (string body in bodies) sb.AppendLine(body);
        AppendBlank(sb);
    }

    private static void AppendCompatSansho(StringBuilder sb, SukuyoCompatibilityResult result, string nameA, string nameB)
    {
        sb.AppendLine("【三生から見る宿縁】");

        // Only AtoB.Kind is tested: Gyo or Tai gives the strong-bond text, Mei gives the
        // shared-honmei text, and every other kind gets the generic paragraph.
        if (result.AtoB.Kind is SankuKind.Gyo or SankuKind.Tai)
        {
            sb.AppendLine($"{nameA}様と{nameB}様は、本命宿同士が三九循環で業・胎の位置にあたる、強い宿縁で結ばれた組み合わせです。" +
                          "距離という概念を超えた運命的なつながりとされ、出会うべくして出会った関係として意識されることが多いとされます。");
        }
        else if (result.AtoB.Kind == SankuKind.Mei)
        {
            sb.AppendLine($"{nameA}様と{nameB}様は、同じ本命宿同士の組み合わせです。三生でいえば「命」を共有する関係にあたり、同質であるがゆえに深く共感し合いやすい間柄です。");
        }
        else
        {
            sb.AppendLine($"{nameA}様と{nameB}様の本命宿同士は業・胎の位置にはあたらず、三九の秘法における通常の6ペアのいずれかで結ばれた関係です。" +
                          "三生という視点では特別な宿縁の位置にはあたりませんが、それぞれが持つ業宿・胎宿の資質を知り合うことで、より深く理解し合える関係を築けます。");
        }
        AppendBlank(sb);
    }

    private static void AppendCompatRokugai(StringBuilder sb, SukuyoCompatibilityResult result, string nameA, string nameB)
    {
        sb.AppendLine("【六害宿から見る対人面の留意点（参考の副読み）】");

        // Both charts must enable rokugai; if either does not, only the notice and a blank line
        // are written.
        if (!result.A.Calculation.UseRokugai || !result.B.Calculation.UseRokugai)
        {
            sb.AppendLine("今回の流派設定では六害宿の判定を使用していません。六害宿を用いた副読みをご希望の場合は、流派設定をご確認ください。");
            AppendBlank(sb);
            return;
        }

        sb.AppendLine(
            "六害宿は、本来はご本人お一人の日運（暦日が六害宿にあたるかどうか）を読む技法ですが、実務では、お相手の本命宿が自分の六害宿の位置にあたるかどうかを、対人関係の留意点として参考にする読み方もあります。" +
            "断定的な吉凶を示すものではなく、あくまで参考の副読みとしてご覧ください。");

        // When neither direction falls on a rokugai position, one sentence covers both and the
        // method returns before the closing caveat.
        if (!result.AtoBIsRokugai && !result.BtoAIsRokugai)
        {
            sb.AppendLine($"{nameB}様の本命宿は{nameA}様の六害宿には該当せず、{nameA}様の本命宿も{nameB}様の六害宿には該当しません。六害宿の観点からは、特に留意すべき組み合わせではありません。");
            AppendBlank(sb);
            return;
        }

        // The two directions are checked separately, so one, the other or both lines can appear,
        // each with nuance keyed by its rokugai name.
        if (result.AtoBIsRokugai)
        {
            sb.AppendLine($"{nameA}様から見ると、{nameB}様の本命宿は六害宿のうち「{result.AtoBRokugaiName}」の位置にあたります。{SukuyoReadingMaster.RokugaiCompatNuance(result.AtoBRokugaiName)}");
        }
        if (result.BtoAIsRokugai)
        {
            sb.AppendLine($"{nameB}様から見ると、{nameA}様の本命宿は六害宿のうち「{result.BtoARokugaiName}」の位置にあたります。{SukuyoReadingMaster.RokugaiCompatNuance(result.BtoARokugaiName)}");
        }

        sb.AppendLine("六害宿の位置にあたる場合でも、本命宿同士の三九関係や三生（業・胎）が示す縁の深さの方が、関係性の土台としてはより重要とされます。この副読みは、日頃のコミュニケーションで気に留めておく程度の参考情報としてお使いください。");
        AppendBlank(sb);
    }

    private static void AppendCompatGroup(StringBuilder sb, SukuyoCompatibilityResult result, string nameA, string nameB)
    {
        sb.AppendLine("【七科分宿から見る気質の相性（副読み）】");
        // GroupA and GroupB are supplied by the result, not taken from the charts' Honmei.Group.
        sb.AppendLine($"{nameA}様は「{ShukuTables.GroupDisplayName(result.GroupA)}」、{nameB}様は「{ShukuTables.GroupDisplayName(result.GroupB)}」に分類されます。");
        sb.AppendLine(SukuyoReadingMaster.GroupCompatibilityNote(result.GroupA, result.GroupB));
        AppendBlank(sb);
    }

    private static void AppendCompatThemes(StringBuilder sb, SukuyoCompatibilityResult result)
    {
        sb.AppendLine("【テーマ別スコア】");
        // Entries are written in the dictionary's enumeration order; advice is keyed by AtoB.Kind
        // and the theme key, and an empty dictionary leaves just the heading.
        foreach (KeyValuePair<string, int> pair in result.ThemeScores)
        {
            string theme = pair.Key;
            int score = pair.Value;
            sb.AppendLine($"・{theme}：{score}点 — {SukuyoReadingMaster.CompatibilityAdvice(result.AtoB.Kind, theme)}");
        }
        AppendBlank(sb);
    }

    /// <summary>
    /// This is the last compatibility section, so it adds no blank separator.
    /// </summary>
    private static void AppendCompatAdvice(StringBuilder sb, SukuyoCompatibilityResult result, string nameA, string nameB)
    {
        sb.AppendLine("【関係を良くするために】");
        sb.AppendLine(
            nameA + "様と" + nameB + "様の関係は、宿曜の三九の秘法による巡り合わせの傾向であり、良し悪しを断定するものではありません。" +
            "安壊や危成にあたる組み合わせであっても、日々の心がけ次第で穏やかで実り多い関係を築くことは十分に可能です。");
        sb.AppendLine(
            "お互いの本命宿・三生が示す性質を理解し合い、相手の得意なこと・苦手なことを尊重する姿勢が、どのような相性であっても関係を良くする一番の近道です。" +
            "本鑑定は関係性の傾向を示す参考情報であり、将来の結果を保証するものではありません。大切な関係だからこそ、日々の対話を大切にしてください。");
    }

    // ----- 共通ヘルパー -----

    private static string FormatKeywords(string keywords) =>
        string.Join("・", keywords.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    /// <summary>
    /// Maps free text onto one of ReadingThemes.All, or onto "総合" for blank or unmatched input.
    /// </summary>
    private static string ResolveTheme(string theme)
    {
        if (string.IsNullOrWhiteSpace(theme))
        {
            return "総合";
        }

        // The intake list names two themes by words that neither contain nor are contained in
        // their labels.
        theme = theme switch { "人間関係" => "対人", "開運行動" => "開運・択日", _ => theme };
        foreach (string candidate in ReadingThemes.All)
        {
            // Matching is ordinal in both directions, and the first candidate in list order wins.
            // "仕事" matches "仕事・転職" because the candidate contains it, while a very short input
            // matches whichever earlier candidate contains it.
            if (theme.Contains(candidate, StringComparison.Ordinal) ||
                candidate.Contains(theme, StringComparison.Ordinal))
            {
                return candidate;
            }
        }

        return "総合";
    }

    /// <summary>
    /// Gives each known group a fixed description; an unlisted value gets a generic sentence.
    /// </summary>
    private static string ShichikaDescription(ShukuGroup group) => group switch
    {
        ShukuGroup.Anju => "安住宿は、安定と堅実さを好み、地道な努力をコツコツ積み重ねる気質を持つグループです。急激な変化より、着実な歩みの中に安心を見出す傾向があります。",
        ShukuGroup.Wazen => "和善宿は、調和と社交性、知性を重んじる気質を持つグループです。人との関わりを大切にし、円滑な人間関係を築く力に優れています。",
        ShukuGroup.Akugai => "悪害宿は、独自の視点を持ち、個性的で極端に振れやすい気質を持つグループです。周囲に流されない強さがあり、時に大きな存在感を放ちます。",
        ShukuGroup.Kyusoku => "急速宿は、行動が速く、臨機応変な対応力を持つ気質のグループです。状況の変化にすばやく適応し、実務をテキパキとこなす力に優れています。",
        ShukuGroup.Moaku => "猛悪宿は、気性が激しく、我が道を行く気質を持つグループです。強い理想やエネルギーを持ち、周囲に流されず自分の信じる道を進む力があります。",
        ShukuGroup.Keiso => "軽燥宿は、機敏で社交的、落ち着きのなさも併せ持つ気質のグループです。感受性が豊かで、変化に敏感に反応する力に優れています。",
        ShukuGroup.Goju => "剛柔宿は、剛と柔の二面性を併せ持つ気質のグループです。状況に応じて強さと柔らかさを使い分けられる、幅の広さが特徴です。",
        _ => "この七科分宿ならではの気質があります。"
    };

    /// <summary>
    /// The blank line written here separates sections in the final text.
    /// </summary>
    private static void AppendBlank(StringBuilder sb) => sb.AppendLine();
}
