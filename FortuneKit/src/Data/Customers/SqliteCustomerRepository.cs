/*
 * The customer store on the encrypted SQLite file: a customers table and a reading_sessions table
 * whose rows are deleted with their customer (foreign key, ON DELETE CASCADE). Dates are kept as
 * invariant text (birth date yyyy-MM-dd, birth time HH:mm:ss, timestamps in round-trip form, UTC),
 * and the gender by its enum name. Every value goes in as a parameter.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Readings;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

public sealed class SqliteCustomerRepository : ICustomerRepository
{
    private const string CustomerColumns =
        "customer_id, display_name, kana, birth_date, birth_time, gender, contact, memo, created_at";

    private readonly ISqliteConnectionFactory _factory;

    public SqliteCustomerRepository(ISqliteConnectionFactory factory) => _factory = factory;

    public async Task InitializeAsync()
    {
        await using var connection = await _factory.OpenAsync();
        await ExecuteAsync(connection, """
            CREATE TABLE IF NOT EXISTS customers (
                customer_id  TEXT PRIMARY KEY,
                display_name TEXT NOT NULL,
                kana         TEXT NOT NULL,
                birth_date   TEXT NOT NULL,
                birth_time   TEXT NULL,
                gender       TEXT NOT NULL,
                contact      TEXT NOT NULL,
                memo         TEXT NOT NULL,
                created_at   TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS reading_sessions (
                session_id  TEXT PRIMARY KEY,
                customer_id TEXT NOT NULL REFERENCES customers(customer_id) ON DELETE CASCADE,
                rule_set_id TEXT NOT NULL,
                theme       TEXT NOT NULL,
                created_at  TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer ON reading_sessions(customer_id, created_at);
            """);
    }

    public async Task<IReadOnlyList<CustomerSummaryDto>> SearchAsync(CustomerSearchQuery query)
    {
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = $"""
            SELECT {CustomerColumns},
                   (SELECT s.theme FROM reading_sessions s WHERE s.customer_id = c.customer_id
                    ORDER BY s.created_at DESC, s.rowid DESC LIMIT 1) AS last_theme
            FROM customers c
            WHERE $keyword = '' OR instr(c.display_name, $keyword) > 0 OR instr(c.kana, $keyword) > 0
            ORDER BY c.created_at DESC, c.rowid DESC
            LIMIT $limit OFFSET $offset
            """;
        var pageSize = Math.Max(query.PageSize, 0);
        command.Parameters.AddWithValue("$keyword", (query.Keyword ?? "").Trim());
        command.Parameters.AddWithValue("$limit", pageSize);
        command.Parameters.AddWithValue("$offset", (long)Math.Max(query.PageIndex, 0) * pageSize);

        var items = new List<CustomerSummaryDto>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var c = ReadCustomer(reader);
            items.Add(new CustomerSummaryDto(c.CustomerId, c.DisplayName, c.Kana, c.BirthDate, c.BirthTime, c.Gender,
                reader.IsDBNull(9) ? null : reader.GetString(9)));
        }
        return items;
    }

    public async Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request)
    {
        var customer = new CustomerDetailDto(Guid.NewGuid().ToString("N"), request.DisplayName.Trim(), request.Kana ?? "",
            request.BirthDate, request.BirthTime, request.Gender, request.Contact ?? "", request.Memo ?? "", DateTimeOffset.UtcNow);
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = $"""
            INSERT INTO customers ({CustomerColumns})
            VALUES ($id, $name, $kana, $birthDate, $birthTime, $gender, $contact, $memo, $createdAt)
            """;
        AddCustomerParameters(command, customer);
        command.Parameters.AddWithValue("$createdAt", customer.CreatedAt.ToString("O", CultureInfo.InvariantCulture));
        await command.ExecuteNonQueryAsync();
        return customer;
    }

    public async Task<CustomerDetailDto> UpdateAsync(UpdateCustomerRequest request)
    {
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = $"""
            UPDATE customers SET display_name = $name, kana = $kana, birth_date = $birthDate, birth_time = $birthTime,
                gender = $gender, contact = $contact, memo = $memo
            WHERE customer_id = $id
            RETURNING {CustomerColumns}
            """;
        AddCustomerParameters(command, new CustomerDetailDto(request.CustomerId, request.DisplayName.Trim(), request.Kana ?? "",
            request.BirthDate, request.BirthTime, request.Gender, request.Contact ?? "", request.Memo ?? "", default));
        await using var reader = await command.ExecuteReaderAsync();
        return await reader.ReadAsync()
            ? ReadCustomer(reader)
            : throw new KeyNotFoundException("顧客が見つかりません: " + request.CustomerId);
    }

    public async Task DeleteAsync(string customerId)
    {
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM customers WHERE customer_id = $id";
        command.Parameters.AddWithValue("$id", customerId);
        await command.ExecuteNonQueryAsync();
    }

    public async Task<ReadingSessionDto> AddReadingSessionAsync(CreateReadingSessionRequest request)
    {
        var session = new ReadingSessionDto(Guid.NewGuid().ToString("N"), request.CustomerId, request.RuleSetId,
            request.Theme?.Trim() ?? "", DateTimeOffset.UtcNow);
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO reading_sessions (session_id, customer_id, rule_set_id, theme, created_at)
            VALUES ($id, $customerId, $ruleSetId, $theme, $createdAt)
            """;
        command.Parameters.AddWithValue("$id", session.SessionId);
        command.Parameters.AddWithValue("$customerId", session.CustomerId);
        command.Parameters.AddWithValue("$ruleSetId", session.RuleSetId);
        command.Parameters.AddWithValue("$theme", session.Theme);
        command.Parameters.AddWithValue("$createdAt", session.CreatedAt.ToString("O", CultureInfo.InvariantCulture));
        await command.ExecuteNonQueryAsync();
        return session;
    }

    public async Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit)
    {
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT session_id, customer_id, rule_set_id, theme, created_at FROM reading_sessions
            WHERE customer_id = $customerId
            ORDER BY created_at DESC, rowid DESC
            LIMIT $limit
            """;
        command.Parameters.AddWithValue("$customerId", customerId);
        command.Parameters.AddWithValue("$limit", Math.Max(limit, 0));

        var sessions = new List<ReadingSessionDto>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            sessions.Add(new ReadingSessionDto(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3),
                DateTimeOffset.Parse(reader.GetString(4), CultureInfo.InvariantCulture)));
        }
        return sessions;
    }

    private static async Task ExecuteAsync(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync();
    }

    private static void AddCustomerParameters(SqliteCommand command, CustomerDetailDto c)
    {
        command.Parameters.AddWithValue("$id", c.CustomerId);
        command.Parameters.AddWithValue("$name", c.DisplayName);
        command.Parameters.AddWithValue("$kana", c.Kana);
        command.Parameters.AddWithValue("$birthDate", c.BirthDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$birthTime",
            c.BirthTime is { } t ? t.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : DBNull.Value);
        command.Parameters.AddWithValue("$gender", c.Gender.ToString());
        command.Parameters.AddWithValue("$contact", c.Contact);
        command.Parameters.AddWithValue("$memo", c.Memo);
    }

    /// <summary>Reads the nine columns of <see cref="CustomerColumns"/>, in that order.</summary>
    private static CustomerDetailDto ReadCustomer(SqliteDataReader r) => new(
        r.GetString(0),
        r.GetString(1),
        r.GetString(2),
        DateOnly.ParseExact(r.GetString(3), "yyyy-MM-dd", CultureInfo.InvariantCulture),
        r.IsDBNull(4) ? null : TimeOnly.ParseExact(r.GetString(4), "HH:mm:ss", CultureInfo.InvariantCulture),
        Enum.TryParse<Gender>(r.GetString(5), out var gender) ? gender : Gender.Unknown,
        r.GetString(6),
        r.GetString(7),
        DateTimeOffset.Parse(r.GetString(8), CultureInfo.InvariantCulture));
}
