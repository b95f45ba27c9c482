/*
 * The customer records passed between the screens and the customer store: the search query and
 * its list items, the create and update requests, and the full customer returned after a save.
 * BirthDate default (0001-01-01) means the birth date is not known.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>Keyword が空なら全件。氏名またはかなの部分一致。PageIndex は 0 始まり。</summary>
public sealed record CustomerSearchQuery(string Keyword, int PageSize, int PageIndex);

/// <summary>顧客一覧の1行。LastReadingTheme は最新の鑑定記録のテーマ（記録が無ければ null）。</summary>
public sealed record CustomerSummaryDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string? LastReadingTheme);

public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

public sealed record UpdateCustomerRequest(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

public sealed record CustomerDetailDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo,
    DateTimeOffset CreatedAt);
