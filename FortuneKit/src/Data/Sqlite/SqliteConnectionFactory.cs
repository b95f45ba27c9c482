/*
 * Opens connections to the encrypted database file: the folder is created when missing, the key
 * is applied on open, and foreign keys are enforced.
 */
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

public interface ISqliteConnectionFactory
{
    /// <summary>開いた接続を返す（呼び出し側が破棄する）。</summary>
    Task<SqliteConnection> OpenAsync();
}

public sealed class SqliteConnectionFactory : ISqliteConnectionFactory
{
    private readonly string _databasePath;
    private readonly string _connectionString;

    public SqliteConnectionFactory(SqliteDataOptions options)
    {
        _databasePath = Path.GetFullPath(options.DatabasePath);
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = _databasePath,
            Password = options.DatabaseKey,
            Mode = SqliteOpenMode.ReadWriteCreate,
            // Reading sessions go with their customer (ON DELETE CASCADE).
            ForeignKeys = true,
        }.ToString();
    }

    public async Task<SqliteConnection> OpenAsync()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_databasePath)!);
        var connection = new SqliteConnection(_connectionString);
        try
        {
            // Opening applies the key, and the cipher reads the first page with it straight away.
            await connection.OpenAsync();
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }
}
