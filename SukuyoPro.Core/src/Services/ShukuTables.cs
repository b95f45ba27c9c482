/*
 * Holds the fixed tables for the 27 mansions and the static functions that turn lunar dates,
 * weekdays, years and pairs of mansion ids into fortune results. A person's mansion comes from
 * ShukuIdByMonthCut. The relation between two mansions is first reduced by SankuK to a k of 1..27,
 * and that k then feeds SankuKindOf, DistanceOf and WeekOf, whose results LabelOf and the
 * display-name methods turn into text. Special days, year mansions and the nine stars are separate
 * lookups keyed by weekday, year or counted age. Every id here is 1-based and is shifted down by
 * one only when an array is indexed.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

public static class ShukuTables
{
    /// <summary>
    /// Entry i holds mansion id i+1, so Get can index directly with id-1. The order must stay in id
    /// order for that to hold.
    /// </summary>
    private static readonly ShukuInfo[] ShukuArray =
    {
        new(1, "昴宿", "昴", "ぼうしゅく", "Krittika", ShukuGroup.Goju, "剛柔宿", "西方白虎", "品格,美意識,直感,統率", "気品と美意識を持ち、物事の本質を見抜きながら自分の世界を整える宿。"),
        new(2, "畢宿", "畢", "ひっしゅく", "Rohini", ShukuGroup.Anju, "安住宿", "西方白虎", "忍耐,蓄積,安定,完遂", "粘り強く、時間をかけて信頼や成果を積み上げる宿。"),
        new(3, "觜宿", "觜", "ししゅく", "Mrigashira", ShukuGroup.Wazen, "和善宿", "西方白虎", "言葉,観察,社交,知恵", "観察力と言葉の力に優れ、人との関わりから道を開く宿。"),
        new(4, "参宿", "参", "しんしゅく", "Ardra", ShukuGroup.Akugai, "悪害宿", "西方白虎", "行動,突破,開拓,反骨", "勢いと行動力で停滞を破り、新しい流れを作る宿。"),
        new(5, "井宿", "井", "せいしゅく", "Punarvasu", ShukuGroup.Keiso, "軽燥宿", "南方朱雀", "分析,調整,秩序,知性", "冷静な判断と調整力で、物事を整理し仕組み化する宿。"),
        new(6, "鬼宿", "鬼", "きしゅく", "Pushya", ShukuGroup.Kyusoku, "急速宿", "南方朱雀", "独創,自由,無邪気,人気", "枠に縛られない発想と不思議な魅力で人を惹きつける宿。"),
        new(7, "柳宿", "柳", "りゅうしゅく", "Ashlesha", ShukuGroup.Akugai, "悪害宿", "南方朱雀", "情念,専門性,集中,策略", "深く入り込む集中力を持ち、専門性や心理面で力を発揮する宿。"),
        new(8, "星宿", "星", "せいしゅく", "Magha", ShukuGroup.Moaku, "猛悪宿", "南方朱雀", "威厳,理想,独立,信念", "強い理想と存在感を持ち、自分の信じる道を貫く宿。"),
        new(9, "張宿", "張", "ちょうしゅく", "Purva Phalguni", ShukuGroup.Moaku, "猛悪宿", "南方朱雀", "華やかさ,表現,拡張,魅力", "人前で輝きやすく、魅力や表現力で場を動かす宿。"),
        new(10, "翼宿", "翼", "よくしゅく", "Uttara Phalguni", ShukuGroup.Anju, "安住宿", "南方朱雀", "自由,奉仕,未来志向,旅", "広い視野と理想を持ち、自由な環境で力を伸ばす宿。"),
        new(11, "軫宿", "軫", "しんしゅく", "Hasta", ShukuGroup.Kyusoku, "急速宿", "南方朱雀", "器用,調整,橋渡し,実務", "場の空気を読み、器用に調整しながら人や物事をつなぐ宿。"),
        new(12, "角宿", "角", "かくしゅく", "Chitra", ShukuGroup.Wazen, "和善宿", "東方青龍", "魅力,表現,人脈,快活", "明るさと華やぎを持ち、人との縁を広げながら可能性を伸ばす宿。"),
        new(13, "亢宿", "亢", "こうしゅく", "Swati", ShukuGroup.Keiso, "軽燥宿", "東方青龍", "自尊心,独立,反骨,信念", "自分の信念を大切にし、簡単には流されない独立心の宿。"),
        new(14, "氐宿", "氐", "ていしゅく", "Vishakha", ShukuGroup.Goju, "剛柔宿", "東方青龍", "根気,基盤,責任,蓄積", "根を張るように努力を重ね、安定した土台を築く宿。"),
        new(15, "房宿", "房", "ぼうしゅく", "Anuradha", ShukuGroup.Wazen, "和善宿", "東方青龍", "人徳,財運,調和,支援", "人に恵まれやすく、信頼と調和の中で豊かさを広げる宿。"),
        new(16, "心宿", "心", "しんしゅく", "Jyeshtha", ShukuGroup.Akugai, "悪害宿", "東方青龍", "人気,心理,感受性,影響力", "人の心を敏感に察知し、人気や影響力を持ちやすい宿。"),
        new(17, "尾宿", "尾", "びしゅく", "Mula", ShukuGroup.Akugai, "悪害宿", "東方青龍", "集中,粘り,職人,逆転", "一つのことに深く取り組み、粘り強さで結果を出す宿。"),
        new(18, "箕宿", "箕", "きしゅく", "Purva Ashadha", ShukuGroup.Moaku, "猛悪宿", "東方青龍", "野心,審美,直感,勝負", "鋭い感性と勝負勘を持ち、自分の美学で前に進む宿。"),
        new(19, "斗宿", "斗", "としゅく", "Uttara Ashadha", ShukuGroup.Anju, "安住宿", "北方玄武", "指導,洞察,信念,努力", "物事を大きく捉え、信念と努力で人を導く宿。"),
        new(20, "女宿", "女", "じょしゅく", "Shravana", ShukuGroup.Keiso, "軽燥宿", "北方玄武", "慎重,規律,誠実,受容", "控えめながら芯が強く、誠実に役割を果たす宿。"),
        new(21, "虚宿", "虚", "きょしゅく", "Dhanishta", ShukuGroup.Keiso, "軽燥宿", "北方玄武", "感受性,孤独,変化,直感", "繊細な感受性を持ち、変化の中で自分らしさを探る宿。"),
        new(22, "危宿", "危", "きしゅく", "Shatabhisha", ShukuGroup.Keiso, "軽燥宿", "北方玄武", "冒険,戦略,危機管理,高所", "危機に強く、独自の視点で状況を切り抜ける宿。"),
        new(23, "室宿", "室", "しつしゅく", "Purva Bhadrapada", ShukuGroup.Moaku, "猛悪宿", "北方玄武", "情熱,創造,リーダー,突破", "強いエネルギーと創造力で、自分の世界を形にする宿。"),
        new(24, "壁宿", "壁", "へきしゅく", "Uttara Bhadrapada", ShukuGroup.Anju, "安住宿", "北方玄武", "知性,保護,蓄積,堅実", "知性と守りの力を持ち、長く続くものを築く宿。"),
        new(25, "奎宿", "奎", "けいしゅく", "Revati", ShukuGroup.Wazen, "和善宿", "西方白虎", "才能,言語,育成,芸術", "才能を育て、人や作品を丁寧に磨き上げる宿。"),
        new(26, "婁宿", "婁", "ろうしゅく", "Ashvini", ShukuGroup.Kyusoku, "急速宿", "西方白虎", "人徳,調和,縁,実務", "人との縁を大切にし、実務力と調和力で信頼を得る宿。"),
        new(27, "胃宿", "胃", "いしゅく", "Bharani", ShukuGroup.Kyusoku, "急速宿", "西方白虎", "生命力,挑戦,吸収,勝負", "強い生命力と吸収力を持ち、挑戦を通じて成長する宿。"),
    };

    /// <summary>
    /// Exposes the backing array itself as a read-only list, in id order 1..27.
    /// </summary>
    public static IReadOnlyList<ShukuInfo> All => ShukuArray;

    /// <summary>
    /// Rejects ids outside 1..27 before indexing, so callers get an ArgumentOutOfRangeException
    /// naming the id instead of an index error.
    /// </summary>
    public static ShukuInfo Get(int shukuId) => shukuId is >= 1 and <= 27
        ? ShukuArray[shukuId - 1]
        : throw new ArgumentOutOfRangeException(nameof(shukuId), shukuId, "宿Idは 1..27。");

    /// <summary>
    /// The discard arm covers Goju and also any value not listed, so every input gets a name.
    /// </summary>
    public static string GroupDisplayName(ShukuGroup group) => group switch
    {
        ShukuGroup.Anju => "安住宿",
        ShukuGroup.Wazen => "和善宿",
        ShukuGroup.Akugai => "悪害宿",
        ShukuGroup.Kyusoku => "急速宿",
        ShukuGroup.Moaku => "猛悪宿",
        ShukuGroup.Keiso => "軽燥宿",
        _ => "剛柔宿",
    };

    /// <summary>
    /// Holds the mansion id of day 1 for each lunar month, indexed by month-1.
    /// </summary>
    private static readonly int[] MonthSeedShukuId = { 23, 25, 27, 2, 4, 6, 9, 12, 14, 16, 19, 21 };

    public static int MonthSeedShukuIdOf(int lunarMonth) => lunarMonth is >= 1 and <= 12
        ? MonthSeedShukuId[lunarMonth - 1]
        : throw new ArgumentOutOfRangeException(nameof(lunarMonth), lunarMonth, "旧暦月は 1..12。");

    /// <summary>
    /// Counts forward from the month's day-1 mansion and wraps after 27. For example, month 1 day
    /// 10 gives (23-1+9)%27+1 = 31%27+1 = 5. Only the month is range-checked.
    /// </summary>
    public static int ShukuIdByMonthCut(int lunarMonth, int lunarDay) =>
        (MonthSeedShukuIdOf(lunarMonth) - 1 + (lunarDay - 1)) % 27 + 1;

    /// <summary>
    /// Gives the 1-based step count from one mansion to another around the 27-cycle. The same
    /// mansion gives 1, and the mansion just before it gives 27.
    /// </summary>
    public static int SankuK(int fromShukuId, int targetShukuId)
    {
        // C# % keeps the sign of the dividend. With from=5 and target=3 this is -2, which the next
        // step turns into 25, so k is 26.
        int d = (targetShukuId - fromShukuId) % 27;
        if (d < 0)
        {
            d += 27;
        }

        return d + 1;
    }

    /// <summary>
    /// k=1, 10 and 19 start three blocks of nine and get their own kinds. Every other k takes its
    /// kind from its position inside its block.
    /// </summary>
    public static SankuKind SankuKindOf(int k)
    {
        if (k is < 1 or > 27)
        {
            throw new ArgumentOutOfRangeException(nameof(k), k, "kは 1..27。");
        }

        if (k == 1)
        {
            return SankuKind.Mei;
        }

        if (k == 10)
        {
            return SankuKind.Gyo;
        }

        if (k == 19)
        {
            return SankuKind.Tai;
        }

        // Gives 1..8 for every k not already returned. For example, k=14 gives 13%9=4, which is
        // Ki, and k=26 gives 25%9=7, which is Yu. Offset 0 arises only at k=1, 10 or 19.
        int offset = (k - 1) % 9;
        return offset switch
        {
            1 => SankuKind.Ei,
            2 => SankuKind.Sui,
            3 => SankuKind.An,
            4 => SankuKind.Ki,
            5 => SankuKind.Sei,
            6 => SankuKind.Kai,
            7 => SankuKind.Yu,
            8 => SankuKind.Shin,
            _ => throw new InvalidOperationException($"k={k} のブロック内オフセット計算が不正です。"),
        };
    }

    /// <summary>
    /// Gives distance by the shorter way round the cycle, so k and 29-k always share a class. For
    /// example, k=2 and k=27 are both Near.
    /// </summary>
    public static SankuDistance DistanceOf(int k)
    {
        // These are exactly the k values whose shorter distance would be 0 or 9, which fall
        // outside every arm below.
        if (k is 1 or 10 or 19)
        {
            return SankuDistance.None;
        }

        int v = k - 1;
        // Example: k=26 gives v=25 and d=min(25,2)=2, which is Near. k=14 gives v=13 and d=13,
        // which is Far. A k outside 1..27 yields a d that no arm matches, so it throws.
        int d = Math.Min(v, 27 - v);
        return d switch
        {
            >= 1 and <= 4 => SankuDistance.Near,
            >= 5 and <= 8 => SankuDistance.Middle,
            >= 10 and <= 13 => SankuDistance.Far,
            _ => throw new InvalidOperationException($"k={k} の距離区分（d={d}）が想定範囲外です。"),
        };
    }

    /// <summary>
    /// Splits k into three consecutive blocks of nine that line up with the blocks used by
    /// SankuKindOf.
    /// </summary>
    public static SankuWeek WeekOf(int k) => k switch
    {
        >= 1 and <= 9 => SankuWeek.Yakudo,
        >= 10 and <= 18 => SankuWeek.Hakai,
        >= 19 and <= 27 => SankuWeek.Saisei,
        _ => throw new ArgumentOutOfRangeException(nameof(k), k, "kは 1..27。"),
    };

    /// <summary>
    /// Only Sui, Ki and Kai count as not kichi. Any other value, listed or not, falls through to
    /// true.
    /// </summary>
    public static bool IsKichiNormal(SankuKind kind) => kind switch
    {
        SankuKind.Mei or SankuKind.Tai or SankuKind.Ei or SankuKind.An or SankuKind.Sei or SankuKind.Yu or SankuKind.Shin or SankuKind.Gyo => true,
        SankuKind.Sui or SankuKind.Ki or SankuKind.Kai => false,
        _ => true,
    };

    /// <summary>
    /// Each relation kind maps to a shared pair name. Both members of a pair, such as Ei and Shin,
    /// return the same string.
    /// </summary>
    public static string PairNameOf(SankuKind kind) => kind switch
    {
        SankuKind.Mei => "命",
        SankuKind.Gyo or SankuKind.Tai => "業胎",
        SankuKind.Ei or SankuKind.Shin => "栄親",
        SankuKind.Sui or SankuKind.Yu => "友衰",
        SankuKind.An or SankuKind.Kai => "安壊",
        SankuKind.Ki or SankuKind.Sei => "危成",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "未知の SankuKind。"),
    };

    public static string KindDisplayName(SankuKind kind) => kind switch
    {
        SankuKind.Mei => "命",
        SankuKind.Ei => "栄",
        SankuKind.Sui => "衰",
        SankuKind.An => "安",
        SankuKind.Ki => "危",
        SankuKind.Sei => "成",
        SankuKind.Kai => "壊",
        SankuKind.Yu => "友",
        SankuKind.Shin => "親",
        SankuKind.Gyo => "業",
        SankuKind.Tai => "胎",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "未知の SankuKind。"),
    };

    /// <summary>
    /// None, and any unlisted value, yields an empty string.
    /// </summary>
    public static string DistanceDisplayName(SankuDistance distance) => distance switch
    {
        SankuDistance.Near => "近距離",
        SankuDistance.Middle => "中距離",
        SankuDistance.Far => "遠距離",
        _ => "",
    };

    public static string WeekDisplayName(SankuWeek week) => week switch
    {
        SankuWeek.Yakudo => "躍動",
        SankuWeek.Hakai => "破壊",
        _ => "再生",
    };

    /// <summary>
    /// Builds the relation label. Mei and the Gyo/Tai pair are returned without a distance, which
    /// matches DistanceOf returning None only for k=1, 10 and 19.
    /// </summary>
    public static string LabelOf(SankuKind kind, SankuDistance distance)
    {
        if (kind == SankuKind.Mei)
        {
            return "命";
        }

        if (kind is SankuKind.Gyo or SankuKind.Tai)
        {
            return "業胎";
        }

        // Example: Ei with Near gives "栄親（近距離）", using full-width parentheses.
        return $"{PairNameOf(kind)}（{DistanceDisplayName(distance)}）";
    }

    /// <summary>
    /// Holds the k values that have a Rokugai name. They are the same numbers as the keys of
    /// RokugaiName, so the two must be edited together.
    /// </summary>
    public static readonly IReadOnlyList<int> RokugaiK = new[] { 1, 4, 10, 13, 16, 20 };

    public static readonly IReadOnlyDictionary<int, string> RokugaiName = new Dictionary<int, string>
    {
        [1] = "命宿",
        [4] = "意宿",
        [10] = "事宿",
        [13] = "克宿",
        [16] = "聚宿",
        [20] = "同宿",
    };

    /// <summary>
    /// Holds one weekday of the new-moon day together with the inclusive range of lunar days, from
    /// StartDay to EndDay, that it applies to.
    /// </summary>
    public readonly record struct RyohanRange(DayOfWeek SakuWeekday, int StartDay, int EndDay);

    /// <summary>
    /// Has one row per lunar month, indexed by month-1. Most rows list two new-moon weekdays, but
    /// month 8 lists only one.
    /// </summary>
    private static readonly IReadOnlyList<RyohanRange>[] RyohanTable =
    {
        new[] { new RyohanRange(DayOfWeek.Saturday, 1, 16), new RyohanRange(DayOfWeek.Sunday, 17, 30) },
        new[] { new RyohanRange(DayOfWeek.Monday, 1, 14), new RyohanRange(DayOfWeek.Tuesday, 15, 30) },
        new[] { new RyohanRange(DayOfWeek.Wednesday, 1, 12), new RyohanRange(DayOfWeek.Thursday, 13, 30) },
        new[] { new RyohanRange(DayOfWeek.Friday, 1, 10), new RyohanRange(DayOfWeek.Saturday, 11, 30) },
        new[] { new RyohanRange(DayOfWeek.Sunday, 1, 8), new RyohanRange(DayOfWeek.Monday, 9, 30) },
        new[] { new RyohanRange(DayOfWeek.Tuesday, 1, 6), new RyohanRange(DayOfWeek.Wednesday, 7, 30) },
        new[] { new RyohanRange(DayOfWeek.Friday, 1, 3), new RyohanRange(DayOfWeek.Saturday, 4, 30) },
        new[] { new RyohanRange(DayOfWeek.Tuesday, 1, 27) },
        new[] { new RyohanRange(DayOfWeek.Thursday, 1, 25), new RyohanRange(DayOfWeek.Friday, 26, 30) },
        new[] { new RyohanRange(DayOfWeek.Saturday, 1, 23), new RyohanRange(DayOfWeek.Sunday, 24, 30) },
        new[] { new RyohanRange(DayOfWeek.Tuesday, 1, 20), new RyohanRange(DayOfWeek.Wednesday, 21, 30) },
        new[] { new RyohanRange(DayOfWeek.Thursday, 1, 18), new RyohanRange(DayOfWeek.Friday, 19, 30) },
    };

    /// <summary>
    /// Picks the range for a month by the weekday of its new-moon day. Weekdays are distinct within
    /// each row, so the first match is the only match.
    /// </summary>
    public static RyohanRange? RyohanRangeOf(int lunarMonth, DayOfWeek sakuWeekday)
    {
        if (lunarMonth is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(lunarMonth), lunarMonth, "旧暦月は 1..12。");
        }

        foreach (RyohanRange range in RyohanTable[lunarMonth - 1])
        {
            if (range.SakuWeekday == sakuWeekday)
            {
                return range;
            }
        }

        // This is reached for any weekday that the month's row does not list, which is most
        // weekdays.
        return null;
    }

    /// <summary>
    /// Maps each weekday to three mansion short names, one each for Kanro, Kongobu and Rasetsu. All
    /// seven weekdays are present, so the indexer in SpecialDayOf always finds a key.
    /// </summary>
    private static readonly Dictionary<DayOfWeek, (string Kanro, string Kongobu, string Rasetsu)> SpecialDayTable = new()
    {
        [DayOfWeek.Sunday] = ("軫", "尾", "胃"),
        [DayOfWeek.Monday] = ("畢", "女", "鬼"),
        [DayOfWeek.Tuesday] = ("尾", "壁", "翼"),
        [DayOfWeek.Wednesday] = ("柳", "昴", "参"),
        [DayOfWeek.Thursday] = ("鬼", "井", "氐"),
        [DayOfWeek.Friday] = ("房", "張", "奎"),
        [DayOfWeek.Saturday] = ("星", "亢", "柳"),
    };

    /// <summary>
    /// Leaves a Mei verdict as it is and flips every other kind's verdict.
    /// </summary>
    public static bool InvertedKichi(SankuKind kind, bool normalKichi) =>
        kind == SankuKind.Mei ? normalKichi : !normalKichi;

    public static SpecialDayKind SpecialDayOf(DayOfWeek weekday, int dayShukuId)
    {
        // Goes through Get, so a day mansion id outside 1..27 throws here before any comparison.
        string dayShukuShortName = Get(dayShukuId).ShortName;
        (string kanro, string kongobu, string rasetsu) = SpecialDayTable[weekday];
        // The three names in each weekday row differ, so at most one of these checks can match.
        if (dayShukuShortName == kanro)
        {
            return SpecialDayKind.Kanro;
        }

        if (dayShukuShortName == kongobu)
        {
            return SpecialDayKind.Kongobu;
        }

        return dayShukuShortName == rasetsu ? SpecialDayKind.Rasetsu : SpecialDayKind.None;
    }

    /// <summary>
    /// The anchor year maps to mansion 20. Each later year steps one mansion forward and each
    /// earlier year steps one back.
    /// </summary>
    private const int YearAnchorYear = 2011;
    private const int YearAnchorShukuId = 20;

    public static int YearShukuIdOf(int displayYear)
    {
        int delta = displayYear - YearAnchorYear;
        // Adding 27 before the last % brings negative remainders back into 0..26 for years before
        // the anchor. For example, delta=-21 gives -2, then 25, so the result is 26, and delta=1
        // gives 21.
        return ((YearAnchorShukuId - 1 + delta) % 27 + 27) % 27 + 1;
    }

    /// <summary>
    /// Indexed by r-1, where r is the counted age folded into 1..9 by KuyoOf.
    /// </summary>
    private static readonly Kuyo[] KuyoByRemainder =
    {
        Kuyo.Rago,
        Kuyo.Doyo,
        Kuyo.Suiyo,
        Kuyo.Kinyo,
        Kuyo.Nichiyo,
        Kuyo.Kayo,
        Kuyo.Keito,
        Kuyo.Getsuyo,
        Kuyo.Mokuyo,
    };

    /// <summary>
    /// Repeats every nine years of counted age. Age 1 gives Rago, age 9 gives Mokuyo, and age 10
    /// gives Rago again.
    /// </summary>
    public static Kuyo KuyoOf(int kazoeAge)
    {
        if (kazoeAge < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(kazoeAge), kazoeAge, "数え年は1以上。");
        }

        // An exact multiple of 9 leaves remainder 0, which is moved to 9 so that it selects the
        // last table entry.
        int r = kazoeAge % 9;
        if (r == 0)
        {
            r = 9;
        }

        return KuyoByRemainder[r - 1];
    }

    public static string KuyoDisplayName(Kuyo kuyo) => kuyo switch
    {
        Kuyo.Rago => "羅睺星",
        Kuyo.Doyo => "土曜星",
        Kuyo.Suiyo => "水曜星",
        Kuyo.Kinyo => "金曜星",
        Kuyo.Nichiyo => "日曜星",
        Kuyo.Kayo => "火曜星",
        Kuyo.Keito => "計都星",
        Kuyo.Getsuyo => "月曜星",
        Kuyo.Mokuyo => "木曜星",
        _ => throw new ArgumentOutOfRangeException(nameof(kuyo), kuyo, "未知の Kuyo。"),
    };
}
