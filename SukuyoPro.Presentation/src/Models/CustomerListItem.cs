/*
 * One customer as the lists show them; GenderLabel is 男 / 女 / 不明 and LastReadingTheme the
 * theme of the newest reading (未実行 when none).
 */
namespace SukuyoPro.Presentation.Models;

public sealed record CustomerListItem(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    string GenderLabel,
    string LastReadingTheme);
