/*
 * Gathers the static reference content for the master-data screen: a method that assembles display
 * rows, a glossary list and a keyword-to-answer help list. The row builder reads mansion and
 * harmful-position data from ShukuTables and appends fixed rows for special days and the yearly
 * anchor, so its output follows whatever those tables hold. The glossary and help lists are fixed
 * arrays built once when the class is first used, and they share no state with the row builder.
 * Nothing here searches or filters, so callers decide how the help keywords are matched.
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Presentation.ViewModels;

/// <summary>
/// マスタ参照画面を構成する静的データを集約する。ロジックを持たず、解説文と対応関係の整理だけを扱う。
/// </summary>
public static class MasterCatalog
{
    /// <summary>
    /// 27宿・六害宿・特殊日・年運アンカーを 分類-項目-値-解説 の形で並べた表示用行を組み立てる。
    /// 27宿と六害宿の行は <see cref="ShukuTables"/> に基づく。
    /// </summary>
    public static IReadOnlyList<MasterRow> BuildMasterRows()
    {
        // A new list is built on every call, so each caller gets its own rows. The order of the
        // sections below is the display order, and returning the list as IReadOnlyList keeps
        // callers from adding rows through that type.
        var rows = new List<MasterRow>();
        // Adds one row per mansion, in the enumeration order of ShukuTables.All.
        foreach (var s in ShukuTables.All)
        {
            // The value column joins the group name and Shijin with a middle dot, so group A and
            // Shijin B give "A・B". The keywords go into the description column.
            rows.Add(new MasterRow("27宿", s.Name, s.GroupName + "・" + s.Shijin, s.Keywords));
        }

        // Adds one row per harmful position, in the order RokugaiK lists them.
        foreach (int k in ShukuTables.RokugaiK)
        {
            // The item column shows the raw position, so a k of 9 reads "k=9". A position with no
            // entry in RokugaiName gets an empty value instead of an exception.
            rows.Add(new MasterRow("六害宿の位置", $"k={k}", ShukuTables.RokugaiName.GetValueOrDefault(k, ""), "本命宿から三九循環でこの位置にある宿が六害宿"));
        }

        // The three special-day rows are fixed text and name only the kinds of day. The weekday
        // and mansion pairs themselves are not listed here.
        rows.Add(new MasterRow("特殊日", "甘露日", "曜日×日宿の組合せ（大吉）", "21組（7曜日×3種）の1つ"));
        rows.Add(new MasterRow("特殊日", "金剛峯日", "曜日×日宿の組合せ（吉）", "21組（7曜日×3種）の1つ"));
        rows.Add(new MasterRow("特殊日", "羅刹日", "曜日×日宿の組合せ（凶）", "21組（7曜日×3種）の1つ"));
        // The anchor row is display text only, and changing it does not change any yearly
        // calculation in this method.
        rows.Add(new MasterRow("年運アンカー", "2011年", "女宿", "27宿year方式の起点。以降1年1宿順行"));
        return rows;
    }

    /// <summary>用語辞典（宿曜占星術の専門用語）。</summary>
    public static readonly IReadOnlyList<GlossaryEntry> Glossary =
    [
        new GlossaryEntry("宿曜占星術", "生年月日から27宿のうち1つ（本命宿）を割り出し、27宿の巡り合わせ（三九の秘法）で相性・運勢を読む古典占星術。密教（宿曜経）に由来する"),
        new GlossaryEntry("27宿", "月が天球を28日弱で一周する通り道を27分割したもの（昴-畢-觜-参-井-鬼-柳-星-張-翼-軫-角-亢-氐-房-心-尾-箕-斗-女-虚-危-室-壁-奎-婁-胃）。生まれた日の宿が本命宿になる"),
        new GlossaryEntry("本命宿", "生まれた日（旧暦）で決まる、その人の中心となる宿。宿曜鑑定の土台"),
        new GlossaryEntry("月切り", "旧暦の月ごとに朔日（1日）の宿が決まっていて、そこから1日ごとに27宿を順番に進める本命宿の算出方式"),
        new GlossaryEntry("三九の秘法", "本命宿を基準に27宿を9つずつ3ブロックに分け、対象の宿との関係（命-栄-衰-安-危-成-壊-友-親-業-胎）を読む宿曜の中核技法"),
        new GlossaryEntry("命", "三九の秘法で自分自身の宿にあたる関係。すべての基準点"),
        new GlossaryEntry("業（ごう）", "三九の秘法で本命から9つ隔てた宿。前世からの因縁を表すとされる宿"),
        new GlossaryEntry("胎（たい）", "三九の秘法で本命から18隔てた宿。来世への縁を表すとされる宿。通常時は吉の扱い"),
        new GlossaryEntry("三生の宿", "命（現世）-業（前世）-胎（来世）の3つの宿をまとめた呼び方。人生の縁の深さを読む"),
        new GlossaryEntry("栄親", "三九の秘法の関係の一つ。互いに引き立て合う、相性の良い組合せとされる"),
        new GlossaryEntry("友衰", "三九の秘法の関係の一つ。持ちつ持たれつの関係で、距離感によって印象が変わるとされる"),
        new GlossaryEntry("安壊", "三九の秘法の関係の一つ。安心感と摩擦の両面を持つとされる関係"),
        new GlossaryEntry("危成", "三九の秘法の関係の一つ。刺激し合いながら成長を促すとされる関係"),
        new GlossaryEntry("近距離-中距離-遠距離", "三九の秘法の関係の距離区分。本命宿から見た27宿上の間隔（d値）で、近いほど関係が濃く出るとされる"),
        new GlossaryEntry("七科分宿", "27宿を性質で7グループ（安住-和善-悪害-急速-猛悪-軽燥-剛柔）に分けたもの。相性の副読みに使う"),
        new GlossaryEntry("六害宿", "本命宿から見て三九の秘法上で特定の6箇所（命-意-事-克-聚-同）にあたる宿。この宿の日が凌犯期間と重なると六害日（大凶）になる"),
        new GlossaryEntry("凌犯期間（七曜陵逼）", "旧暦の各月ごとに定まる特定の期間。この期間中は通常の吉凶が反転する（吉が凶へ、凶が吉へ）とされる"),
        new GlossaryEntry("六害日", "六害宿の日が凌犯期間と重なる日。宿曜占星術で最も注意が必要とされる大凶日"),
        new GlossaryEntry("甘露日", "曜日と日宿の組合せで決まる特別に良い日（大吉）。物事を始めるのに向くとされる"),
        new GlossaryEntry("金剛峯日", "曜日と日宿の組合せで決まる良い日（吉）。物事を進めるのに向くとされる"),
        new GlossaryEntry("羅刹日", "曜日と日宿の組合せで決まる注意日（凶）。新しいことより見直しに向くとされる日"),
        new GlossaryEntry("躍動-破壊-再生", "三九の秘法の27日周期を9日ずつ3つの週に分けた呼び方（一九=躍動、二九=破壊、三九=再生）。物事の勢いの流れを読む"),
        new GlossaryEntry("月運", "旧暦の月ごとに変わる「月宿」と本命宿の関係から読む1ヶ月単位の運勢"),
        new GlossaryEntry("年運", "1年ごとに変わる「年宿」（または九曜）と本命宿の関係から読む1年単位の運勢。本ソフトは27宿year方式を既定とする"),
        new GlossaryEntry("九曜流年法", "年運を数え年から9星（羅睺-土-水-金-日-火-計都-月-木）に割り当てて読む流派の年運法。切替オプションとして提供"),
        new GlossaryEntry("四神方位", "27宿を東方青龍-南方朱雀-西方白虎-北方玄武の4方位グループに分類したもの"),
        new GlossaryEntry("開運カレンダー（択日ナビ）", "期間を指定して吉日-注意日-凌犯期間を一覧表示する、本ソフトの看板機能"),
        new GlossaryEntry("旧暦（天保暦）", "月の満ち欠けを基準にした暦。宿曜占星術は旧暦の月・日を基準に本命宿や日運を算出する"),
        new GlossaryEntry("閏月", "旧暦で1年が13ヶ月になるときに挿入される月。宿曜の月切りでは閏月も「当月」として同じ月の宿を適用する"),
        new GlossaryEntry("ナクシャトラ", "27宿のインド占星術（ヴェーダ占星術）における名称。宿曜占星術のルーツの一つ"),
    ];

    /// <summary>FAQ。(キーワード配列, 回答文) の組。</summary>
    public static readonly IReadOnlyList<(string[] Keywords, string Answer)> Faq =
    [
        (new[] { "鑑定", "手順", "やり方", "始め", "入力", "実行", "生年月日", "性別" }, "鑑定の手順: 左メニュー「鑑定実行」で氏名・生年月日・性別・鑑定テーマを入力し、「この内容で鑑定実行」を押します。宿曜は日単位の占術のため出生時刻は必須ではありません（カルテ表示のみに使います）。"),
        (new[] { "宿曜盤", "円環", "見方", "三九", "六害", "業", "胎" }, "宿曜盤の見方: 「宿曜盤」画面で27宿の円環図を確認できます。本命宿を頂点に、三九の秘法の関係（栄親-友衰-安壊-危成）を色分けし、業宿・胎宿・六害宿を強調表示します。"),
        (new[] { "運勢", "年運", "月運", "日運", "グラフ", "運気" }, "運勢の確認: 「運勢」画面で年運（27宿year方式または九曜流年法）・月運（旧暦12-13ヶ月）・日運をグラフと表で確認できます。"),
        (new[] { "開運カレンダー", "択日", "吉日", "凌犯" }, "開運カレンダー（択日ナビ）: 「予約-売上」画面の「開運カレンダー」タブで期間を指定すると、吉日（甘露日-金剛峯日を優先）・注意日（六害日-羅刹日）・凌犯期間を一覧で検索できます。"),
        (new[] { "相性", "グループ", "家族", "二人" }, "相性鑑定: ご本人＝鑑定入力、相手を顧客から選び「相性鑑定」を押すと、双方向の三九関係とテーマ別スコアを表示します。「グループ相性」タブで複数名の総当たりも見られます。"),
        (new[] { "PDF", "保存先", "保存", "出力", "鑑定書", "印刷", "フォルダ", "場所" }, "PDF鑑定書: 左メニュー「PDF出力」で標準版-要約版-宿曜暦鑑定書-相性を作成します。「作成のたびに保存先を選ぶ」のチェックを外すと既定フォルダへ直接保存されます。"),
        (new[] { "AI", "仕上げ", "自然", "文章" }, "AI文章仕上げ: 「鑑定文」画面の「AI文章仕上げ」で、鑑定文をより自然な日本語へ整えられます。処理はこのPC内で完結し、外部送信はありません。"),
        (new[] { "流派", "ユーザー定義", "計算", "設定", "凌犯", "六害", "九曜" }, "流派の変更: 左下「使用流派」で切り替えます。「流派・マスタ」画面で『ユーザー定義』流派の各項目（年運方式・凌犯期間の採用・特殊日の採用・六害宿の採用）を選んで保存できます。"),
        (new[] { "バックアップ", "復元" }, "バックアップ: 「設定」→「バックアップ作成」で顧客データを暗号化して書き出します。保存先はドキュメント\\SukuyoPro\\Backups です。"),
        (new[] { "顧客", "登録", "予約", "売上" }, "顧客-予約-売上: 「顧客管理」で顧客を登録、「予約-売上」で予約-売上-開運カレンダーを管理できます。"),
        (new[] { "ライセンス", "認証", "製品版", "認証キー", "体験版" }, "ライセンス認証: 購入時にお渡しするライセンスキーを「手動認証」画面に貼り付けて「認証を実行」すると製品版になります。インターネット接続は不要です。"),
    ];
}
