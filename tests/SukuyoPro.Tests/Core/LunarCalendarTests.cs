/*
 * Tests for LunarCalendar: a leap-month boundary, leap months and 旧正月 of sample years
 * (including the 2033 problem), and the ends of the supported range. The golden birth mansions
 * are checked through the engine (CalculationEngineTests).
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Tests.Core;

public class LunarCalendarTests
{
    [Fact]
    public void LeapMonthStartsOnTheNewMoonAfterItsNamesake()
    {
        Assert.Equal(new LunarDate(1993, 3, 30, false), LunarCalendar.ToLunar(new DateOnly(1993, 4, 21)));
        Assert.Equal(new LunarDate(1993, 3, 1, true), LunarCalendar.ToLunar(new DateOnly(1993, 4, 22)));
        Assert.Equal(new DateOnly(1993, 5, 21), LunarCalendar.MonthStartDate(1993, 4, isLeapMonth: false));
    }

    /// <summary>leapMonth 0: the year has no leap month. 2033 is the 2033 problem (閏11月).</summary>
    [Theory]
    [InlineData(1900, 8, "1900-01-31")]
    [InlineData(1990, 5, "1990-01-27")]
    [InlineData(2023, 2, "2023-01-22")]
    [InlineData(2024, 0, "2024-02-10")]
    [InlineData(2025, 6, "2025-01-29")]
    [InlineData(2026, 0, "2026-02-17")]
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

    [Fact]
    public void RangeEndsConvertAndYearsBeyondHaveNoNewYear()
    {
        Assert.Equal(new LunarDate(1899, 12, 1, false), LunarCalendar.ToLunar(LunarCalendar.MinDate));
        Assert.Equal(new LunarDate(2100, 12, 1, false), LunarCalendar.ToLunar(LunarCalendar.MaxDate));
        Assert.Null(LunarCalendar.LunarNewYearDate(1899));
        Assert.Null(LunarCalendar.LunarNewYearDate(2101));
    }
}
