/*
 * Browses the premium reading texts in memory, read-only. The constructor loads every entry once,
 * or none for non-premium editions, and builds the category list with counts, headed by the "all"
 * item. Entries is rebuilt whenever the category, the search text or the related-only flag
 * changes. SetChart supplies the subset tied to the chart's honmei, which related-only filtering
 * uses. Filters run in this order: category, then related, then keyword.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SukuyoPro.Core.Domain;
using SukuyoPro.Presentation.Navigation;
using SukuyoPro.Text.Library;

namespace SukuyoPro.Presentation.ViewModels;

/// <summary>カテゴリ一覧の1行（すべて + 各カテゴリ）。</summary>
public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);

/// <summary>
/// プレミアム解説テキスト閲覧の VM（読み取り専用）。
/// カテゴリ絞込・キーワード検索と、計算済み盤がある場合の関連本文選択
/// （本命宿・6 領域）をメモリ内で行う（計算・状態更新は一切しない）。
/// </summary>
public sealed partial class LibraryViewerViewModel : ObservableObject
{
    /// <summary>「すべて」カテゴリの固定キー。</summary>
    public const string AllCategoryKey = "__ALL__";

    /// <summary>
    /// Every name currently maps to itself; DisplayName falls back to the raw key for any category
    /// not listed.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> CategoryDisplayNames =
        new(System.StringComparer.Ordinal)
        {
            ["27宿×分野"] = "27宿×分野",
            ["三九関係×距離"] = "三九関係×距離",
            ["三九関係×場面"] = "三九関係×場面",
            ["年運27宿×テーマ"] = "年運27宿×テーマ",
            ["九曜流年×視点"] = "九曜流年×視点",
            ["六害宿の心得"] = "六害宿の心得",
            ["特殊日の活用"] = "特殊日の活用",
            ["凌犯期間の心得"] = "凌犯期間の心得",
            ["月運活用×関係グループ"] = "月運活用×関係グループ",
            ["日運（週）の活かし方"] = "日運（週）の活かし方",
            ["相性グループ×視点"] = "相性グループ×視点",
        };

    /// <summary>
    /// Fixes the order of the category list. Categories not listed sort last, and since OrderBy is
    /// stable they keep the order in which they were first grouped.
    /// </summary>
    private static readonly string[] CategoryOrder =
    [
        "27宿×分野",
        "三九関係×距離",
        "三九関係×場面",
        "年運27宿×テーマ",
        "九曜流年×視点",
        "六害宿の心得",
        "特殊日の活用",
        "凌犯期間の心得",
        "月運活用×関係グループ",
        "日運（週）の活かし方",
        "相性グループ×視点",
    ];

    /// <summary>
    /// Domain keys passed to ShukuDomainLibrary.Find together with the honmei id.
    /// </summary>
    private static readonly string[] ShukuDomains =
    [
        "general",
        "personality",
        "love",
        "work",
        "money",
        "health",
    ];

    private readonly System.Collections.Generic.IReadOnlyList<PremiumReadingEntry> _allEntries;
    /// <summary>
    /// Null when no chart is set or the edition is not premium; RelatedOnly then filters nothing.
    /// </summary>
    private System.Collections.Generic.HashSet<PremiumReadingEntry>? _relatedEntries;

    [ObservableProperty]
    private LibraryCategoryItem? _selectedCategory;

    [ObservableProperty]
    private PremiumReadingEntry? _selectedEntry;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private bool _relatedOnly;

    [ObservableProperty]
    private int _relatedCount;

    [ObservableProperty]
    private int _hitCount;

    [ObservableProperty]
    private string _searchText = "";

    public LibraryViewerViewModel()
    {
        // Non-premium editions get an empty list, so all counts are zero and the category list
        // holds only "all" with 0.
        _allEntries = AppEdition.IsPremium
            ? PremiumReadingLibrary.AllEntries().ToList()
            : new System.Collections.Generic.List<PremiumReadingEntry>();

        TotalCount = _allEntries.Count;
        // Counts UTF-16 code units through Body.Length.
        TotalCharCount = _allEntries.Sum((PremiumReadingEntry e) => e.Body.Length);
        HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";

        var categories = new System.Collections.Generic.List<LibraryCategoryItem>
        {
            new(AllCategoryKey, "すべて", TotalCount),
        };
        // Groups by exact ordinal category text, so keys that differ only in width or case form
        // separate categories.
        categories.AddRange(
            _allEntries.GroupBy((PremiumReadingEntry e) => e.Category, System.StringComparer.Ordinal)
                .Select(g => new LibraryCategoryItem(g.Key, DisplayName(g.Key), g.Count()))
                .OrderBy(c => CategoryIndex(c.Name)));

        Categories = categories;
        Entries = new ObservableCollection<PremiumReadingEntry>();
        // Set through the field so the change handler does not run; the explicit RefreshEntries
        // call below fills the list once.
        _selectedCategory = Categories[0];
        RefreshEntries();
    }

    /// <summary>表示対象の全本数。</summary>
    public int TotalCount { get; }

    /// <summary>全本文の総字数。</summary>
    public int TotalCharCount { get; }

    /// <summary>ヘッダの収録集計表示（「収録：全N本・X字」）。</summary>
    public string HeaderStats { get; }

    /// <summary>カテゴリ一覧（先頭は「すべて」）。</summary>
    public System.Collections.Generic.IReadOnlyList<LibraryCategoryItem> Categories { get; }

    /// <summary>
    /// 現在のカテゴリ・検索で絞り込んだ本文一覧（再生成のたびにコレクションを
    /// クリアして再構築する）。
    /// </summary>
    public ObservableCollection<PremiumReadingEntry> Entries { get; }

    /// <summary>計算済み盤を渡す（null = 盤なし）。本命宿・6 領域の関連本文を解決する。</summary>
    public void SetChart(SukuyoChart? chart)
    {
        // The related set and RelatedCount are updated before RelatedOnly may change, because that
        // change triggers a refresh that already needs the new set. The final refresh covers the
        // case where the flag did not change.
        HasChart = chart is not null;
        _relatedEntries = chart is not null && AppEdition.IsPremium ? BuildRelatedEntries(chart) : null;
        RelatedCount = _relatedEntries?.Count ?? 0;
        // Only removing the chart clears the flag. A non-premium chart leaves the flag on, but
        // with no related set it has no effect.
        if (!HasChart) RelatedOnly = false;
        RefreshEntries();
    }

    /// <summary>カテゴリ・検索・関連本文フラグが変わったら一覧を再生成する。</summary>
    partial void OnSelectedCategoryChanged(LibraryCategoryItem? value) => RefreshEntries();

    partial void OnSearchTextChanged(string value) => RefreshEntries();

    partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

    private void RefreshEntries()
    {
        System.Collections.Generic.IEnumerable<PremiumReadingEntry> query = _allEntries;
        // A null selection or the "all" key skips category filtering.
        if (SelectedCategory is not null && SelectedCategory.Name != AllCategoryKey)
        {
            query = query.Where(e => e.Category == SelectedCategory.Name);
        }

        // RelatedOnly without a related set shows everything rather than nothing.
        if (RelatedOnly && _relatedEntries is not null)
        {
            query = query.Where(e => _relatedEntries.Contains(e));
        }

        // Whitespace-only search text means no keyword filter. Otherwise the keyword is matched
        // case-insensitively (ordinal) in either the title or the body.
        var keyword = SearchText?.Trim() ?? "";
        if (keyword.Length > 0)
        {
            query = query.Where(
                e => e.Title.Contains(keyword, System.StringComparison.OrdinalIgnoreCase) ||
                     e.Body.Contains(keyword, System.StringComparison.OrdinalIgnoreCase));
        }

        // Evaluated once, so Entries, HitCount and the selection all use the same result. Entries
        // is cleared and refilled item by item, raising one notification per change.
        var hits = query.ToList();
        Entries.Clear();
        foreach (var e in hits)
        {
            Entries.Add(e);
        }

        HitCount = hits.Count;
        // Keeps the current selection while it is still among the hits. Otherwise it moves to the
        // first hit, or to null when nothing matches.
        if (SelectedEntry is null || !hits.Contains(SelectedEntry))
        {
            SelectedEntry = hits.FirstOrDefault();
        }
    }

    private static string DisplayName(string category)
        => CategoryDisplayNames.TryGetValue(category, out var display) ? display : category;

    /// <summary>
    /// IndexOf returns -1 for an unknown category, which maps to int.MaxValue. For example,
    /// "六害宿の心得" gets 5.
    /// </summary>
    private static int CategoryIndex(string category)
        => System.Array.IndexOf(CategoryOrder, category) is { } i and >= 0 ? i : int.MaxValue;

    /// <summary>
    /// 盤の本命宿・6 領域に対応する本文を集める
    /// （収録済みのものだけ。欠番はスキップ）。
    /// </summary>
    private static System.Collections.Generic.HashSet<PremiumReadingEntry> BuildRelatedEntries(SukuyoChart chart)
    {
        // The set drops duplicates, and entries that Find reports as null are skipped, so
        // RelatedCount can be below 6.
        var set = new System.Collections.Generic.HashSet<PremiumReadingEntry>();
        void Add(PremiumReadingEntry? entry)
        {
            if (entry is not null)
            {
                set.Add(entry);
            }
        }

        foreach (var domain in ShukuDomains)
        {
            Add(ShukuDomainLibrary.Find(chart.Honmei.Id, domain));
        }

        return set;
    }
}
