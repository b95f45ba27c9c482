/*
 * A keyed database file in a temporary folder for the data tests, with the repositories the app
 * registers over it; the folder goes when the test ends.
 */
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace SukuyoPro.Tests.Data;

internal sealed class TempDatabase : IDisposable
{
    public TempDatabase()
    {
        Folder = Path.Combine(Path.GetTempPath(), "sukuyo-data-" + Guid.NewGuid().ToString("N"));
        Options = new SqliteDataOptions(Path.Combine(Folder, "Data", "sukuyo-pro.db"), "key-" + Guid.NewGuid().ToString("N"));
        var factory = new SqliteConnectionFactory(Options);
        Customers = new SqliteCustomerRepository(factory);
        Practice = new SqlitePracticeRepository(factory);
    }

    public string Folder { get; }

    public SqliteDataOptions Options { get; }

    public SqliteCustomerRepository Customers { get; }

    public SqlitePracticeRepository Practice { get; }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, recursive: true);
    }
}
