/*
 * The restore's refusals that the shell test (a truncated file) does not reach: a backup with one
 * byte changed inside the database entry, and another application's backup; each leaves the
 * database as it was. And the key: the file is encrypted, and opening it with another key fails.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using FortuneKit.Security;

namespace SukuyoPro.Tests.Data;

public sealed class BackupAndKeyTests : IDisposable
{
    private static readonly BackupFormatOptions Format = new("SUKUYO_BACKUP_V1", "SukuyoProBackup", "sukuyo-pro");

    private readonly TempDatabase _db = new();
    private readonly EncryptedBackupService _service;

    public BackupAndKeyTests()
    {
        _service = new EncryptedBackupService(_db.Options.DatabasePath, Format, null);
        new InitializeCustomerStoreUseCase(_db.Customers).ExecuteAsync().GetAwaiter().GetResult();
    }

    public void Dispose() => _db.Dispose();

    private string BackupPath => Path.Combine(_db.Folder, "Backups", "backup.sukuyo");

    private Task Register(string name) => new CreateCustomerUseCase(_db.Customers)
        .ExecuteAsync(new CreateCustomerRequest(name, "", new DateOnly(1985, 7, 7), null, Gender.Male, "", ""));

    private async Task<string[]> Names() => (await new SearchCustomersUseCase(_db.Customers)
        .ExecuteAsync(new CustomerSearchQuery("", 100, 0))).Select(c => c.DisplayName).Order().ToArray();

    [Theory]
    [InlineData("damaged")]
    [InlineData("other-magic")]
    public async Task A_damaged_or_foreign_file_is_refused_and_the_database_is_kept(string kind)
    {
        await Register("山田花子");
        await new CreateBackupUseCase(_service).ExecuteAsync(BackupPath);
        await Register("佐藤一郎");
        var before = File.ReadAllBytes(_db.Options.DatabasePath);

        switch (kind)
        {
            case "damaged":
                // One byte inside the stored database entry is changed.
                var bytes = File.ReadAllBytes(BackupPath);
                bytes[bytes.Length / 3] ^= 0x5A;
                File.WriteAllBytes(BackupPath, bytes);
                break;
            case "other-magic":
                var other = new EncryptedBackupService(_db.Options.DatabasePath, Format with { Magic = "OTHER_APP_V1" }, null);
                await other.CreateBackupAsync(BackupPath);
                break;
        }

        await Assert.ThrowsAsync<InvalidDataException>(() => new RestoreBackupUseCase(_service).ExecuteAsync(BackupPath));
        Assert.Equal(before, File.ReadAllBytes(_db.Options.DatabasePath));
        Assert.Equal(new[] { "佐藤一郎", "山田花子" }, await Names());
    }

    [Fact]
    public async Task The_database_opened_with_another_key_is_refused()
    {
        await Register("山田花子");
        // The file holds no readable customer name: it is encrypted.
        Assert.Equal(-1, File.ReadAllBytes(_db.Options.DatabasePath).AsSpan().IndexOf("山田花子"u8));

        var wrongKey = new SqliteCustomerRepository(new SqliteConnectionFactory(_db.Options with { DatabaseKey = "another-key" }));
        await Assert.ThrowsAsync<Microsoft.Data.Sqlite.SqliteException>(() => new InitializeCustomerStoreUseCase(wrongKey).ExecuteAsync());
        Assert.Equal(new[] { "山田花子" }, await Names());
    }
}
