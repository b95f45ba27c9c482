/*
 * The appointment store on the encrypted SQLite file. The appointment time is kept twice: as
 * round-trip text with its own offset (shown back as entered) and as UTC ticks for ordering and
 * for the fee totals. Every value goes in as a parameter.
 */
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary>
/// Each method opens its own connection from the factory and disposes it before returning, so no
/// connection is held between calls. InitializeAsync has to run before the other methods, because
/// they all read or write the appointments table it creates.
/// </summary>
public sealed class SqlitePracticeRepository : IPracticeRepository
{
    private readonly ISqliteConnectionFactory _factory;

    public SqlitePracticeRepository(ISqliteConnectionFactory factory) => _factory = factory;

    /// <summary>
    /// Both statements use IF NOT EXISTS, so calling this on every start leaves existing rows and
    /// the index alone. The index on scheduled_utc serves the ordering in ListAsync and the range
    /// filter in SumFeesAsync.
    /// </summary>
    public async Task InitializeAsync()
    {
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS appointments (
                appointment_id TEXT PRIMARY KEY,
                customer_name  TEXT NOT NULL,
                scheduled_at   TEXT NOT NULL,
                scheduled_utc  INTEGER NOT NULL,
                fee            INTEGER NOT NULL,
                theme          TEXT NOT NULL,
                status         TEXT NOT NULL,
                memo           TEXT NOT NULL,
                created_at     TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_appointments_scheduled ON appointments(scheduled_utc);
            """;
        await command.ExecuteNonQueryAsync();
    }

    public async Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request)
    {
        // The id is a new GUID in "N" form: 32 hex digits, no hyphens. The name is trimmed. A null
        // theme, status or memo becomes an empty string so the NOT NULL columns accept it. The
        // object built here is what gets returned, so the caller sees exactly what was inserted.
        var appointment = new AppointmentDto(Guid.NewGuid().ToString("N"), request.CustomerName.Trim(), request.ScheduledAt,
            request.Fee, request.Theme ?? "", request.Status ?? "", request.Memo ?? "");
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO appointments (appointment_id, customer_name, scheduled_at, scheduled_utc, fee, theme, status, memo, created_at)
            VALUES ($id, $name, $scheduledAt, $scheduledUtc, $fee, $theme, $status, $memo, $createdAt)
            """;
        command.Parameters.AddWithValue("$id", appointment.AppointmentId);
        command.Parameters.AddWithValue("$name", appointment.CustomerName);
        // With "O", a time entered at +09:00 keeps +09:00 in the text. UtcTicks converts the same
        // instant to UTC, so two entries made with different offsets still sort and sum by their
        // real instant.
        command.Parameters.AddWithValue("$scheduledAt", appointment.ScheduledAt.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$scheduledUtc", appointment.ScheduledAt.UtcTicks);
        command.Parameters.AddWithValue("$fee", appointment.Fee);
        command.Parameters.AddWithValue("$theme", appointment.Theme);
        command.Parameters.AddWithValue("$status", appointment.Status);
        command.Parameters.AddWithValue("$memo", appointment.Memo);
        // created_at is stored as UTC round-trip text, and the queries in this class never read it
        // back.
        command.Parameters.AddWithValue("$createdAt", DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        await command.ExecuteNonQueryAsync();
        return appointment;
    }

    public async Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit)
    {
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        // Rows come back newest scheduled time first. rowid DESC breaks ties between equal times,
        // putting the later-inserted row first.
        command.CommandText = """
            SELECT appointment_id, customer_name, scheduled_at, fee, theme, status, memo FROM appointments
            ORDER BY scheduled_utc DESC, rowid DESC
            LIMIT $limit
            """;
        // SQLite treats a negative LIMIT as no limit. Clamping to 0 makes a negative argument
        // return no rows instead of the whole table.
        command.Parameters.AddWithValue("$limit", Math.Max(limit, 0));

        var items = new List<AppointmentDto>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // The column indexes follow the SELECT order. The time is rebuilt from the text
            // column, not from the ticks, so it comes back with the offset it was entered with.
            items.Add(new AppointmentDto(reader.GetString(0), reader.GetString(1),
                DateTimeOffset.Parse(reader.GetString(2), CultureInfo.InvariantCulture),
                reader.GetInt32(3), reader.GetString(4), reader.GetString(5), reader.GetString(6)));
        }
        return items;
    }

    /// <summary>
    /// The range is half-open: from is included and to is excluded. Totals for one month and the
    /// next, split at the same instant, therefore never count an appointment twice. Both bounds are
    /// compared as UTC ticks, so the offsets of the arguments don't change the result.
    /// </summary>
    public async Task<(int Count, long Revenue)> SumFeesAsync(DateTimeOffset from, DateTimeOffset to)
    {
        await using var connection = await _factory.OpenAsync();
        using var command = connection.CreateCommand();
        // An aggregate with no GROUP BY returns one row even when nothing matches, giving count 0.
        // coalesce turns the empty sum from NULL into 0 so GetInt64 can read it.
        command.CommandText = """
            SELECT count(*), coalesce(sum(fee), 0) FROM appointments
            WHERE scheduled_utc >= $from AND scheduled_utc < $to
            """;
        command.Parameters.AddWithValue("$from", from.UtcTicks);
        command.Parameters.AddWithValue("$to", to.UtcTicks);
        await using var reader = await command.ExecuteReaderAsync();
        // The result of ReadAsync isn't checked, since the aggregate above produces its one row in
        // every case.
        await reader.ReadAsync();
        return (reader.GetInt32(0), reader.GetInt64(1));
    }
}
