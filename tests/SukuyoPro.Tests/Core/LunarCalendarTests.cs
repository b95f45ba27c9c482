/*
 * LunarCalendar's leap-month rule where the engine tests do not reach it: a year without a leap
 * month, and 2033 (the 2033 problem, 閏11月). The leap-month boundary, the golden birth mansions
 * and the range ends are checked through the engine (CalculationEngineTests).
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Tests.Core;

public class LunarCalendarTests
{
    /// <summary>leapMonth 0: the year has no leap month. 2033 is the 2033 problem (閏11月).</summary>
    [Theory]
    [InlineData(2024, 0, "2024-02-10")]
    [InlineData(2033, 11, "2033-01-31")]
    public void YearHasItsLeapMonthAndNewYear(int year, int leapMonth, string newYear)
    {
        Assert.Equal(DateOnly.Parse(newYear), LunarCalendar.LunarNewYearDate(year));
        for (int m = 1; m <= 12; m++)
        {
            Assert.NotNull(LunarCalendar.MonthStartDate(year, m, isLeapMonth: false));
            Assert.Equal(m == leapMonth, LunarCalendar.MonthStartDate(year, m, isLeapMonth: true).HasValue);
        }
    }
}
