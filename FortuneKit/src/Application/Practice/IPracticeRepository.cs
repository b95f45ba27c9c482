/*
 * The appointment store: appointments and the fee totals over a span of time.
 */
namespace FortuneKit.Application.Practice;

public interface IPracticeRepository
{
    /// <summary>テーブルを用意する（何度呼んでもよい）。</summary>
    Task InitializeAsync();

    Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request);

    /// <summary>予約日時の新しい順に最大 limit 件。</summary>
    Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit);

    /// <summary>予約日時が from 以上 to 未満の予約の件数と料金合計。</summary>
    Task<(int Count, long Revenue)> SumFeesAsync(DateTimeOffset from, DateTimeOffset to);
}
