/*
 * Appointments and revenue on a real keyed database file: bookings listed newest first, then the
 * summary (this month, all time, upcoming) and the month-by-month revenue in local months.
 */
using FortuneKit.Application.Practice;

namespace SukuyoPro.Tests.Data;

/// <summary>
/// Each test gets a fresh keyed database; the practice store is initialized inside the test before
/// any booking.
/// </summary>
public sealed class PracticeStoreTests : IDisposable
{
    private readonly TempDatabase _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task Appointments_feed_the_revenue_summary_and_the_monthly_revenue()
    {
        await new InitializePracticeStoreUseCase(_db.Practice).ExecuteAsync();
        var create = new CreateAppointmentUseCase(_db.Practice);
        // Dates are built in local time from now, so "this month" and the monthly keys are local
        // months.
        var now = DateTime.Now;
        var monthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Local);
        async Task Book(string name, DateTime when, int fee)
            => await create.ExecuteAsync(new CreateAppointmentRequest(name, new DateTimeOffset(when), fee, "総合鑑定", "予約", ""));
        // Four bookings: this month for 8000, last month for 5000, 12 months back for 1000, and
        // 400 days ahead for 12000.
        await Book("今月さん", monthStart, 8000);
        await Book("先月さん", monthStart.AddMonths(-1).AddDays(3), 5000);
        await Book("一年前さん", monthStart.AddMonths(-12), 1000);
        await Book("未来さん", now.AddDays(400), 12000);

        // A limit of 3, newest scheduled first: the future booking, this month, last month; the
        // booking a year back is cut.
        var list = await new ListAppointmentsUseCase(_db.Practice).ExecuteAsync(3);
        Assert.Equal(new[] { "未来さん", "今月さん", "先月さん" }, list.Select(a => a.CustomerName));
        Assert.Equal(new DateTimeOffset(monthStart), list[1].ScheduledAt);

        var summary = await new GetRevenueSummaryUseCase(_db.Practice).ExecuteAsync();
        // This month: 1 booking, 8000; all time: 4 bookings, 8000 + 5000 + 1000 + 12000 = 26000;
        // upcoming: 1.
        Assert.Equal(new RevenueSummaryDto(1, 8000, 4, 26000, 1), summary);

        var months = await new GetMonthlyRevenueUseCase(_db.Practice).ExecuteAsync(12);
        Assert.Equal(12, months.Count);
        // The last of the 12 months is the current month, keyed "yyyy/MM" with the invariant
        // culture; only this month and last month have revenue, 8000 + 5000.
        Assert.Equal(new MonthlyRevenueDto(monthStart.ToString("yyyy/MM", System.Globalization.CultureInfo.InvariantCulture), 1, 8000), months[^1]);
        Assert.Equal(new MonthlyRevenueDto(monthStart.AddMonths(-1).ToString("yyyy/MM", System.Globalization.CultureInfo.InvariantCulture), 1, 5000), months[^2]);
        Assert.Equal(13000, months.Sum(m => m.Revenue)); // the booking 12 months back falls outside
    }
}
