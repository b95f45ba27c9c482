/*
 * The customer store: customers and their reading sessions, kept together so that deleting a
 * customer takes the reading history with it.
 */
using FortuneKit.Application.Readings;

namespace FortuneKit.Application.Customers;

public interface ICustomerRepository
{
    /// <summary>テーブルを用意する（何度呼んでもよい）。</summary>
    Task InitializeAsync();

    /// <summary>新しく登録した顧客から順に1ページ分を返す。</summary>
    Task<IReadOnlyList<CustomerSummaryDto>> SearchAsync(CustomerSearchQuery query);

    Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request);

    /// <summary>該当する顧客がいなければ KeyNotFoundException。</summary>
    Task<CustomerDetailDto> UpdateAsync(UpdateCustomerRequest request);

    /// <summary>顧客とその鑑定記録をまとめて削除する。</summary>
    Task DeleteAsync(string customerId);

    Task<ReadingSessionDto> AddReadingSessionAsync(CreateReadingSessionRequest request);

    /// <summary>新しい記録から順に最大 limit 件。</summary>
    Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit);
}
