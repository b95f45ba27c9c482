/*
 * The appointment screen's use cases: prepare the store, book and list appointments, and total
 * the fees. Months are calendar months in the machine's local time, counted from now.
 */
namespace FortuneKit.Application.Practice;

public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    public Task ExecuteAsync() => repository.InitializeAsync();
}

public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    public Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("予約者名を入力してください。", nameof(request));
        }
        return repository.CreateAsync(request);
    }
}

public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit) => repository.ListAsync(limit);
}

public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    public async Task<RevenueSummaryDto> ExecuteAsync()
    {
        var now = DateTimeOffset.Now;
        var monthStart = RevenueMonths.StartOfMonth(now, 0);
        var month = await repository.SumFeesAsync(monthStart, RevenueMonths.StartOfMonth(now, 1));
        var total = await repository.SumFeesAsync(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
        var upcoming = await repository.SumFeesAsync(now, DateTimeOffset.MaxValue);
        return new RevenueSummaryDto(month.Count, month.Revenue, total.Count, total.Revenue, upcoming.Count);
    }
}

public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    /// <summary>今月までの直近 months か月分を古い月から順に返す（予約の無い月は0件）。</summary>
    public async Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months)
    {
        var now = DateTimeOffset.Now;
        var result = new List<MonthlyRevenueDto>();
        for (var back = Math.Max(months, 0) - 1; back >= 0; back--)
        {
            var from = RevenueMonths.StartOfMonth(now, -back);
            var (count, revenue) = await repository.SumFeesAsync(from, RevenueMonths.StartOfMonth(now, -back + 1));
            result.Add(new MonthlyRevenueDto(from.ToString("yyyy/MM", System.Globalization.CultureInfo.InvariantCulture), count, revenue));
        }
        return result;
    }
}

internal static class RevenueMonths
{
    /// <summary>The first moment (local time) of the month <paramref name="offset"/> months after now's month.</summary>
    public static DateTimeOffset StartOfMonth(DateTimeOffset now, int offset)
    {
        var local = now.ToLocalTime();
        return new DateTimeOffset(new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(offset));
    }
}
