/*
 * Customers and their reading history on a real keyed database file, through the use cases the
 * shell calls: register, search by name page by page, delete with the history, and the
 * history listed newest first with the newest theme shown in the search.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Readings;
using FortuneKit.Domain;

namespace SukuyoPro.Tests.Data;

/// <summary>
/// Each test gets a fresh keyed database file; the constructor cannot await, so it blocks until the
/// customer store is initialized, before any test step runs.
/// </summary>
public sealed class CustomerStoreTests : IDisposable
{
    private readonly TempDatabase _db = new();

    public CustomerStoreTests() => new InitializeCustomerStoreUseCase(_db.Customers).ExecuteAsync().GetAwaiter().GetResult();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// Birth date, time and gender are fixed, so searches tell customers apart only by name and
    /// kana.
    /// </summary>
    private Task<CustomerDetailDto> Register(string name, string kana = "") => new CreateCustomerUseCase(_db.Customers)
        .ExecuteAsync(new CreateCustomerRequest(name, kana, new DateOnly(1990, 4, 12), new TimeOnly(9, 30), Gender.Female, "", ""));

    /// <summary>
    /// The page index counts from zero; with a size of 1, each page holds at most one customer.
    /// </summary>
    private Task<IReadOnlyList<CustomerSummaryDto>> Search(string keyword, int size = 100, int page = 0)
        => new SearchCustomersUseCase(_db.Customers).ExecuteAsync(new CustomerSearchQuery(keyword, size, page));

    [Fact]
    public async Task Customers_are_registered_and_found_by_name_or_kana_page_by_page()
    {
        await Register("山田花子", "やまだはなこ");
        await Register("佐藤一郎", "さとういちろう");
        await Register("山田太郎", "やまだたろう");
        // A name made only of spaces is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => Register("  "));

        // Two names contain "山田": with one per page, page 0 holds 山田太郎, the last registered, page
        // 1 holds 山田花子, and page 2 is empty.
        var page0 = await Search("山田", size: 1, page: 0);
        var page1 = await Search("山田", size: 1, page: 1);
        Assert.Equal("山田太郎", Assert.Single(page0).DisplayName); // newest first
        Assert.Equal("山田花子", Assert.Single(page1).DisplayName);
        Assert.Empty(await Search("山田", size: 1, page: 2));
        // The kana alone finds the customer.
        Assert.Equal("佐藤一郎", Assert.Single(await Search("さとう")).DisplayName);
        // An empty keyword matches all three customers.
        Assert.Equal(3, (await Search("")).Count);

        var found = page1[0];
        Assert.Equal((new DateOnly(1990, 4, 12), new TimeOnly(9, 30), Gender.Female), (found.BirthDate, found.BirthTime, found.Gender));
        // With no reading recorded, the summary has no last theme.
        Assert.Null(found.LastReadingTheme);
    }

    [Fact]
    public async Task Readings_are_listed_newest_first_and_the_search_shows_the_newest_theme()
    {
        var hanako = await Register("山田花子");
        var taro = await Register("山田太郎");
        var record = new CreateReadingSessionUseCase(_db.Customers);
        await record.ExecuteAsync(new(hanako.CustomerId, "SUKUYO_STANDARD", "仕事運"));
        await record.ExecuteAsync(new(hanako.CustomerId, "USER_DEFINED", "恋愛運"));
        // 太郎's reading has no theme and must not show in 花子's history.
        await record.ExecuteAsync(new(taro.CustomerId, "SUKUYO_STANDARD", null));

        var history = await new ListReadingSessionsUseCase(_db.Customers).ExecuteAsync(hanako.CustomerId, 50);

        // The 恋愛運 session, recorded second, comes first; a limit of 1 returns just that one.
        Assert.Equal(new[] { ("恋愛運", "USER_DEFINED"), ("仕事運", "SUKUYO_STANDARD") }, history.Select(s => (s.Theme, s.RuleSetId)));
        Assert.Single(await new ListReadingSessionsUseCase(_db.Customers).ExecuteAsync(hanako.CustomerId, 1));
        Assert.Equal("恋愛運", (await Search("")).Single(c => c.CustomerId == hanako.CustomerId).LastReadingTheme);
        // A reading for a customer who is not stored is refused rather than left without an owner.
        await Assert.ThrowsAnyAsync<Exception>(() => record.ExecuteAsync(new("C-123456789", "SUKUYO_STANDARD", "x")));
    }

    [Fact]
    public async Task Deleting_a_customer_takes_the_reading_history_with_it()
    {
        var hanako = await Register("山田花子");
        var taro = await Register("山田太郎");
        var record = new CreateReadingSessionUseCase(_db.Customers);
        await record.ExecuteAsync(new(hanako.CustomerId, "SUKUYO_STANDARD", "仕事運"));
        await record.ExecuteAsync(new(taro.CustomerId, "SUKUYO_STANDARD", "金運"));

        // Deleting 花子 removes her sessions too; 太郎 and his one session stay.
        await new DeleteCustomerUseCase(_db.Customers).ExecuteAsync(hanako.CustomerId);

        var list = new ListReadingSessionsUseCase(_db.Customers);
        Assert.Equal(taro.CustomerId, Assert.Single(await Search("")).CustomerId);
        Assert.Empty(await list.ExecuteAsync(hanako.CustomerId, 50));
        Assert.Single(await list.ExecuteAsync(taro.CustomerId, 50));
    }
}
