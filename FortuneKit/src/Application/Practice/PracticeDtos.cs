/*
 * The appointment book and its revenue figures: the booking request, a stored appointment, the
 * revenue summary line and one month of revenue. Fees are whole yen.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約の登録要求。Status は「予約」など、Memo は空でもよい。</summary>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

public sealed record AppointmentDto(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>今月（端末の現地時刻の暦月）・通算の件数と売上、今後の予約件数。</summary>
public sealed record RevenueSummaryDto(int MonthCount, long MonthRevenue, int TotalCount, long TotalRevenue, int UpcomingCount);

/// <summary>1か月分の売上。Month は "yyyy/MM"。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);
