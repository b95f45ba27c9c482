/*
 * Where the app's database file lives and the key that encrypts it (SQLite3 Multiple Ciphers).
 */
namespace FortuneKit.Data.Sqlite;

public sealed record SqliteDataOptions(string DatabasePath, string DatabaseKey);
